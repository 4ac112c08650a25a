// Stand-in for UnityEngine.SceneManagement.Scene: the loaded scene; its roots are the live root objects.
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly string sceneName;
		readonly int index;

		internal Scene(string name, int buildIndex)
		{
			sceneName = name;
			index = buildIndex;
		}

		public string name { get { return sceneName; } }
		public int buildIndex { get { return index; } }
		public bool isLoaded { get { return sceneName != null; } }
		public bool IsValid() { return sceneName != null; }
		public int rootCount { get { return GetRootGameObjects().Length; } }

		public GameObject[] GetRootGameObjects()
		{
			return PlayerLoop.SceneObjects().Where(g => g.transform.parent == null && !g.dontDestroy).ToArray();
		}
	}
}
