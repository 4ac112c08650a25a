// Stand-in for UnityEngine.NetworkReachability: whether the internet can be reached.
namespace UnityEngine
{
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
}
