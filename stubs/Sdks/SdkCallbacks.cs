// Part of the SDK stand-ins (no real counterpart): SDKs answer their callers asynchronously on the player loop's
// thread; this hidden MonoBehaviour runs the queued answers in its next Update, like the real SDKs' dispatchers.
using System;
using System.Collections.Concurrent;
using UnityEngine;

internal sealed class SdkCallbacks : MonoBehaviour
{
	static readonly ConcurrentQueue<Action> queued = new ConcurrentQueue<Action>();
	static SdkCallbacks instance;

	public static void Next(Action callback)
	{
		if (instance == null)
		{
			var go = new GameObject("SDK Callbacks");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<SdkCallbacks>();
		}
		queued.Enqueue(callback);
	}

	void Update()
	{
		for (int count = queued.Count; count > 0; count--)
		{
			Action callback;
			if (!queued.TryDequeue(out callback))
				break;
			try
			{
				callback();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
