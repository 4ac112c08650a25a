// Part of the Unity stand-in (no Unity counterpart; the host's handle): drives frames with a fixed simulated
// time step, running FixedUpdate, OnMouseDown, Start, Update, Invokes, coroutines, LateUpdate and end-of-frame Destroys.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		// Simulated length of a frame, in seconds.
		public static float FrameTime = 1f / 60f;
		// Folder that Resources.Load reads text assets from.
		public static string ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
		// Called with each prefab that Resources.Load makes (path, blank prefab): the host adds what the prefab would hold.
		public static Action<string, GameObject> PrefabLoaded;
		// Scripts that no scene or prefab object holds (the host names them): a placeholder grows no blank one, so
		// GetComponent answers null for them as Unity does.
		public static readonly HashSet<Type> NotOnPlaceholders = new HashSet<Type>();

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
		static float fixedAccumulator;
		internal static bool inFrame;

		internal static void Register(GameObject go) { objects.Add(go); }
		internal static void Unregister(GameObject go) { objects.Remove(go); }
		internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(g => !g.destroyed).ToArray(); }

		// A blank scene object standing in for one the scene would hold: its Find paths and components are created on demand.
		public static GameObject Placeholder(string name) { return GameObject.CreatePlaceholder(name, null); }

		public static void RunFrame()
		{
			inFrame = true;
			try
			{
				float dt = FrameTime * Time.timeScale;
				Time.frameCount++;
				Time.unscaledDeltaTime = FrameTime;
				Time.unscaledTime += FrameTime;
				Time.realtimeSinceStartup += FrameTime;

				if (Time.fixedDeltaTime > 0f)
				{
					fixedAccumulator += dt;
					while (fixedAccumulator >= Time.fixedDeltaTime)
					{
						fixedAccumulator -= Time.fixedDeltaTime;
						Time.fixedTime += Time.fixedDeltaTime;
						Time.deltaTime = Time.fixedDeltaTime;
						Broadcast("FixedUpdate", true);
					}
				}
				Time.deltaTime = dt;
				Time.time += dt;

				// the pointer went down on an object's collider: its scripts get OnMouseDown before Update, as in Unity
				GameObject pressed = Input.pressed;
				if (Input.GetMouseButtonDown(0) && pressed != null && !pressed.destroyed && pressed.activeInHierarchy && pressed.components.Any(c => c is Collider2D collider && collider.enabled))
					foreach (MonoBehaviour mb in pressed.components.OfType<MonoBehaviour>().ToArray())
						Lifecycle.Send(mb, "OnMouseDown");

				foreach (MonoBehaviour mb in Snapshot())
					if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled)
					{
						mb.started = true;
						Lifecycle.Send(mb, "Start");
					}
				Broadcast("Update", true);
				Scheduler.RunInvokes();
				AsyncOperation.PollAll();
				Scheduler.RunCoroutines(false);
				Broadcast("LateUpdate", true);
				Scheduler.RunCoroutines(true);
				RunDestroys();
			}
			finally
			{
				inFrame = false;
			}
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++)
				RunFrame();
		}

		// Runs frames until done() holds (checked before each frame); false if maxFrames ran out first.
		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done())
					return true;
				RunFrame();
			}
			return done();
		}

		// Destroys every object, forgets loaded assets and the host's prefab hook, clears PlayerPrefs and sets the clock back to 0.
		public static void Reset()
		{
			// (again, while OnDestroy calls made new objects, such as DOTween's driver for a tween started then)
			while (objects.Any(go => !go.destroyed && go.transform.parent == null))
				foreach (GameObject go in objects.ToArray())
					if (!go.destroyed && go.transform.parent == null)
						DestroyNow(go);
			objects.Clear();
			behaviours.Clear();
			pendingDestroy.Clear();
			Scheduler.Clear();
			AsyncOperation.Clear();
			Application.QuitRequested = false;
			Input.Reset();
			Resources.Clear();
			PrefabLoaded = null;
			PlayerPrefs.DeleteAll();
			SceneManagement.SceneManager.Clear();
			fixedAccumulator = 0f;
			Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = Time.fixedTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Time.fixedDeltaTime = 0.02f;
		}

		static MonoBehaviour[] Snapshot()
		{
			behaviours.RemoveAll(b => b.destroyed);
			return behaviours.ToArray();
		}

		static void Broadcast(string message, bool startedOnly)
		{
			foreach (MonoBehaviour mb in Snapshot())
				if (!mb.destroyed && (mb.started || !startedOnly) && mb.isActiveAndEnabled)
					Lifecycle.Send(mb, message);
		}

		// Sends a message (such as OnApplicationPause or OnApplicationQuit) to every active script.
		public static void SendToAll(string message, params object[] args)
		{
			foreach (MonoBehaviour mb in Snapshot())
				if (!mb.destroyed && mb.isActiveAndEnabled)
					Lifecycle.Send(mb, message, args);
		}

		internal static void ScheduleDestroy(Object obj, float delay) { pendingDestroy.Add((obj, Time.time + delay)); }

		static void RunDestroys()
		{
			var due = pendingDestroy.Where(p => p.time <= Time.time).ToList();
			pendingDestroy.RemoveAll(p => p.time <= Time.time);
			foreach (var p in due)
				DestroyNow(p.obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj))
				return;
			if (obj is GameObject go)
				Lifecycle.DestroyGameObject(go);
			else if (obj is Component c)
				Lifecycle.DestroyComponent(c);
			else
				obj.destroyed = true;
		}
	}
}
