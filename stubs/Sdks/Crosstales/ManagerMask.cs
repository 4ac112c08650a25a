// Stand-in for Crosstales.BWF.Model.ManagerMask (Bad Word Filter asset): which filters a check runs.
namespace Crosstales.BWF.Model
{
	[System.Flags]
	public enum ManagerMask
	{
		None = 0,
		BadWord = 1,
		All = BadWord
	}
}
