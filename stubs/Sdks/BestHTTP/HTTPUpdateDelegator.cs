// Stand-in for BestHTTP.HTTPUpdateDelegator (Best HTTP asset): a hidden MonoBehaviour whose Update
// hands finished requests to their callbacks on the player loop's thread.
using System.Collections.Concurrent;
using UnityEngine;

namespace BestHTTP
{
	public sealed class HTTPUpdateDelegator : MonoBehaviour
	{
		static readonly ConcurrentQueue<HTTPRequest> finished = new ConcurrentQueue<HTTPRequest>();
		static HTTPUpdateDelegator instance;

		internal static void CheckInstance()
		{
			if (instance == null)
			{
				var go = new GameObject("HTTP Update Delegator");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<HTTPUpdateDelegator>();
			}
		}

		internal static void Enqueue(HTTPRequest request)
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
