// Stand-in for UnityEngine.SceneManagement.LoadSceneMode: replace the scene or add to it.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }
}
