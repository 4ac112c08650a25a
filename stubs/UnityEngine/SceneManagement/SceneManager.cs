// Stand-in for UnityEngine.SceneManagement.SceneManager: loading a scene (no scene content here) destroys every
// object not kept with DontDestroyOnLoad and fires sceneLoaded, on the frame after the call.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		static Scene active = new Scene("Boot", 0);

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;

		public static int sceneCount { get { return 1; } }

		internal static void Clear() { active = new Scene("Boot", 0); }

		public static Scene GetActiveScene() { return active; }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(int sceneBuildIndex) { LoadScene("Scene" + sceneBuildIndex, LoadSceneMode.Single); }
		// Like Unity, the load happens on the next frame, not inside the call.
		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync("Scene" + sceneBuildIndex, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			op.onActivate = () => Load(sceneName, mode);
			return op;
		}

		static void Load(string sceneName, LoadSceneMode mode)
		{
			Scene old = active;
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in PlayerLoop.SceneObjects().Where(g => g.transform.parent == null && !g.dontDestroy).ToArray())
					PlayerLoop.DestroyNow(go);
				sceneUnloaded?.Invoke(old);
				active = new Scene(sceneName, old.buildIndex + 1);
			}
			Debug.Log("Scene loaded: " + sceneName);
			sceneLoaded?.Invoke(active, mode);
			if (mode == LoadSceneMode.Single)
				activeSceneChanged?.Invoke(old, active);
		}
	}
}
