/*
 * Captures the camera into a rolling in-memory buffer of JPEG frames, each tagged with estimated
 * server time. It saves that buffer to disk when the app pauses and packs stored and in-memory
 * frames into an uncompressed zip on request. LateUpdate schedules RecordFrame at the configured
 * rate, OnApplicationPause calls WriteFramesToFiles, and ZipFrames first pulls files back in
 * through CheckLocalFiles. Every method that changes frames or frameTimes changes both, so they
 * stay index-aligned.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using network;
using UnityEngine;

public class CameraRecorder : MonoBehaviour
{
	public static CameraRecorder Instance;
	
	private bool recording;
	
	private bool recordAllowed;
	
	private float lastFrameRecordTime;
	
	private int frameRate;
	
	/// <summary>
	/// Entry i here and entry i of frameTimes describe the same frame.
	/// </summary>
	private List<byte[]> frames;
	
	private List<int> frameTimes;
	
	private int framesToRecord;
	
	private Camera camera;
	
	[SerializeField]
	private RenderTexture renderTexture;

	private void Awake()
	{
		Instance = this;
		lastFrameRecordTime = 0;
		frameRate = controls.Configurations.general.recordScreenFrameRate;
		framesToRecord = controls.Configurations.general.framesToRecord;
		recordAllowed = controls.Configurations.general.recordScreen;
		frames = new List<byte[]>();
		frameTimes = new List<int>();
		camera = GetComponent<Camera>();
		recording = true;
	}
	
	private bool paused = false;
	private void Update()
	{
		// Q toggles a manual pause that runs the same save path as a real application pause.
		if (Input.GetKeyDown(KeyCode.Q))
		{
			paused = !paused;
			OnApplicationPause(paused);
		}
	}
	
	private void LateUpdate()
	{
		// With frameRate 10, a frame is queued only once at least 0.1 s of Time.time has passed
		// since the last one.
		if (recordAllowed && recording && Time.time - lastFrameRecordTime >= 1f / frameRate)
		{
			lastFrameRecordTime = Time.time;	
			StartCoroutine(RecordFrame());
		}
	}
	
	private IEnumerator<WaitForEndOfFrame> RecordFrame()
	{
		// Waits until rendering for the frame has finished before rendering into renderTexture and
		// reading pixels back.
		yield return new WaitForEndOfFrame();
		if (MetaGameServerManager.Instance != null)
		{
			// The camera target and the active render texture are saved here and restored
			// afterwards, so normal rendering continues as before.
			var oldRT = camera.targetTexture;
			var oldActive = RenderTexture.active;
			
			camera.targetTexture = renderTexture;
			camera.Render();
			RenderTexture.active = renderTexture;
			
			
			var texture = new Texture2D(RenderTexture.active.width, RenderTexture.active.height, TextureFormat.RGB24, false);
			texture.ReadPixels(new Rect(0, 0, RenderTexture.active.width, RenderTexture.active.height), 0, 0);
			frames.Add(texture.EncodeToJPG(controls.Configurations.general.recordScreenQuality));
			frameTimes.Add(MetaGameServerManager.Instance.EstimatedServerTime);
			Destroy(texture);
			
			RenderTexture.active = oldActive;
			camera.targetTexture = oldRT;
		
			// Each call adds one frame, so dropping the single oldest frame and its time keeps the
			// buffer at framesToRecord.
			if (frames.Count > framesToRecord)
			{
				frames.RemoveAt(0);
				frameTimes.RemoveAt(0);
			}
		}
	}
	
	private void OnApplicationPause(bool isPaused)
	{
		if (isPaused)
		{
			WriteFramesToFiles();
		}
	}

	private void WriteFramesToFiles()
	{
		Debug.Log("------ WriteFramesToFiles ------");
		
		try
		{
			var dir = DirPath();
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}

			var oldFrames = Directory.GetFiles(dir, "fr_*.cand").ToList();
			// Sort the alphebetically => oldest frames should be first
			oldFrames.Sort();

			if (oldFrames.Count + frames.Count > framesToRecord)
			{
				// Deletes just enough of the oldest files for the remaining files plus the buffer
				// to fit the cap: with 8 files, 5 buffered frames and a cap of 10, 8 - (10 - 5) =
				// 3 files go.
				int framesToDelete = oldFrames.Count - (framesToRecord - frames.Count);
				Debug.LogFormat("[WriteFramesToFiles] oldFrames.Count = {0}, frames.Count = {1}, framesToDelete = {2}",
					oldFrames.Count, frames.Count, framesToDelete);
				
				for (var i = 0; i < framesToDelete; i++)
				{
					if (oldFrames.Count > i)
					{
						File.Delete(oldFrames[i]);
					}
				}
			}

			for (int i = 0; i < frames.Count; i++)
			{
				var path = FramePath(i);
				File.WriteAllBytes(path, frames[i]);
			}

			// Reached only when every write succeeded; an exception leaves the buffer intact.
			frames.Clear();
			frameTimes.Clear();
		}
		catch (System.Exception ex)
		{
			Debug.LogError("Exception on WriteFramesToFile: " + ex);
		}
	}
	
	private void CheckLocalFiles()
	{
		var dir = DirPath();
		if (!Directory.Exists(dir))
		{
			return;
		}

		var oldFrames = Directory.GetFiles(dir, "fr_*.cand").ToList();

		// Sort the alphebetically => oldest frames should be first
		oldFrames.Sort();
		// Reverse the order => most recent frames should be first
		oldFrames.Reverse();

		// Newest files are read first and each is inserted at index 0, so loaded frames end up
		// oldest-first ahead of the in-memory ones. Files found after the buffer is full are
		// deleted without being loaded.
		foreach (var path in oldFrames)
		{
			if (frames.Count < framesToRecord)
			{
				int frameTime = 0;
				var nameParts = path.Split(new string[]{"/"}, System.StringSplitOptions.None);
				if (nameParts.Length > 0)
				{
					// A name like fr_123_0001.cand splits into three parts; the middle one is the
					// frame time, and 0 is kept when parsing fails.
					nameParts = nameParts[nameParts.Length - 1].Split(new string[]{"_"}, System.StringSplitOptions.None);
					if (nameParts.Length == 3)
					{
						int.TryParse(nameParts[1], out frameTime);
					}
				}
				// Insert since we want to add the recent frames before the current frames
				frames.Insert(0, File.ReadAllBytes(path));
				frameTimes.Insert(0, frameTime);
			}

			// Every file is deleted whether loaded or not, so each zip consumes the disk copy.
			File.Delete(path);
		}
	}

	private string DirPath()
	{
		return string.Format("{0}/cr", Application.persistentDataPath);
	}
	
	private string FramePath(int index)
	{
		return string.Format("{0}/fr_{1}_{2}.cand", DirPath(), frameTimes.Count < index ? 0 : frameTimes[index], index.ToString("0000"));
	}
	
	public byte[] ZipFrames()
	{
		// Disk frames are merged into the buffer, which is not cleared here, so they stay for
		// later zips.
		CheckLocalFiles();

		if (frames.Count == 0)
		{
			return null;
		}

		byte[] result = null;
		
		using (MemoryStream stream = new MemoryStream())
		{
			using (ZipFile zip = new ZipFile())
			{
				// Entries are stored uncompressed and named index then time, for example
				// 0003_123.jpg.
				zip.CompressionMethod = CompressionMethod.None;
				for (var i = 0; i < frames.Count; i++)
				{
					var filename = i.ToString("0000");
					if (i < frameTimes.Count)
					{
						filename += "_" + frameTimes[i].ToString();
					}
					
					zip.AddEntry(filename + ".jpg", frames[i]);
				}
				
				zip.Save(stream);
				result = stream.ToArray();
			}
		}

		return result;
	}
}
