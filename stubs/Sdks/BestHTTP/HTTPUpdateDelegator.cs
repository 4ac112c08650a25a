// Stand-in for BestHTTP.HTTPUpdateDelegator (Best HTTP asset): a hidden MonoBehaviour whose Update
// hands finished requests to their callbacks on the player loop's thread. Each request is answered through the
// updater it was sent under: when that one is destroyed (a player reset), answers still on their way go with it.
using System.Collections.Concurrent;
using UnityEngine;

namespace BestHTTP
{
	public sealed class HTTPUpdateDelegator : MonoBehaviour
	{
		readonly ConcurrentQueue<HTTPRequest> finished = new ConcurrentQueue<HTTPRequest>();
		static HTTPUpdateDelegator instance;

		internal static HTTPUpdateDelegator CheckInstance()
		{
			if (instance == null)
			{
				var go = new GameObject("HTTP Update Delegator");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<HTTPUpdateDelegator>();
			}
			return instance;
		}

		internal void Enqueue(HTTPRequest request)
		{
			finished.Enqueue(request);
		}

		void Update()
		{
			HTTPRequest request;
			while (finished.TryDequeue(out request))
			{
				try
				{
					request.Finish();
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
