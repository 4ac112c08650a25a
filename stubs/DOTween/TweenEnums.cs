// Stand-in for DOTween's small enums: LoopType, RotateMode, PathType, PathMode and UpdateType.
namespace DG.Tweening
{
	public enum LoopType { Restart, Yoyo, Incremental }

	public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

	public enum PathType { Linear, CatmullRom }

	public enum PathMode { Full3D }

	public enum UpdateType { Normal, Fixed }
}
