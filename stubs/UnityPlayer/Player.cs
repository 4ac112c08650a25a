// Stand-in for the Unity player (the engine's part of a game run): starts the meta server stand-in and points the
// client at it (the "serverAddress" setting), creates the boot scene's object with the real controls.BootManager,
// and runs the player loop. Typed lines take the place of the input devices:
//   frames N      runs N frames (the network threads get a millisecond of real time per frame)
//   click PATH    clicks the Button at a scene path, e.g. BootManager/BootUI/Connection/ProceedAsGuessButton
//   tree [PATH]   prints the active objects under a path (or every root) with their components
//   quit          ends the run
// Scenes are not shipped: when the boot loads the main scene, the objects it would hold are created blank;
// prefabs get the content the client's code needs where it differs from blank (OnPrefabLoaded).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using controls;
using Match3Engine.Data;
using MetaServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityPlayer
{
	public static class Player
	{
		// Name of the boot scene's object that holds the BootManager.
		public const string BootObjectName = "BootManager";

		static Player()
		{
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		// What prefabs hold beyond the script named like them, where the client's code needs it (PlayerLoop.PrefabLoaded).
		public static void OnPrefabLoaded(string path, GameObject prefab)
		{
			if (path.StartsWith("Prefabs/Studios/"))
			{
				prefab.AddComponent<StudioSetItem>();
			}
			else if (path == "Prefabs/UI/MenuNavigation")
			{
				// the selection background holds one tab name per button
				foreach (string tab in new[] { "Shop", "Teams", "Home", "Events", "Customize" })
				{
					prefab.transform.Find("Tabs/Background/" + tab).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
				}
				// the separators between the tabs are plain images, not buttons
				for (int i = 1; i <= 4; i++)
				{
					new GameObject("Separator" + i).transform.SetParent(prefab.transform.Find("Tabs/Separators"), false);
				}
			}
			else if (path == "Prefabs/Composition/BackgroundUnder")
			{
				// the board's checkers: two rows of two cells a unit apart, which the game repeats to the board's size
				for (int row = 0; row < 2; row++)
				{
					for (int column = 0; column < 2; column++)
					{
						Transform cell = prefab.transform.Find("Checkers/" + (row == 0 ? "Row" : "RowAlternate") + "/Cell" + column);
						cell.localPosition = new Vector3(column, 0, 0);
						cell.gameObject.AddComponent<view.CellView>();
					}
					prefab.transform.Find("Checkers").GetChild(row).localPosition = new Vector3(0, -row, 0);
				}
			}
			else if (path.StartsWith("Prefabs/SequenceParams/RoundStart_"))
			{
				// the round start banner's timing (seconds into its sequence) and the spread of the move markers
				var steps = new (string name, float value)[]
				{
					("back PS start", 0.2f), ("back PS stop", 1f), ("move refill show", 0.4f), ("move refill show interval", 0.1f),
					("move refill move", 0.8f), ("move refill move interval", 0.1f), ("move positions offset ratio", 1f),
					("wait for turn start", 1.5f), ("cleanup", 2.5f)
				};
				prefab.AddComponent<AnimationSequenceParams>().animationParams =
					steps.Select(s => new TweenParams { name = s.name, start = s.value, floatValue = s.value }).ToArray();
			}
			else if (path == "Prefabs/UI/ScreenOutfits")
			{
				// the daily outfit's card is a part of the screen, hidden once every daily outfit is owned
				prefab.transform.Find("DailyOutfitItem").gameObject.AddComponent<DailyOutfitItem>();
			}
			else if (path == "Prefabs/Composition/EmotesPopup")
			{
				// a button for each emote the character animates; the configured emotes are added as copies of the last
				foreach (EmoteType emote in new[] { EmoteType.Thumbs, EmoteType.Sad, EmoteType.Angry, EmoteType.Laugh })
				{
					prefab.transform.Find("EmotesPanel/EmoteButtons/ScrollView/Viewport/Content/" + emote).gameObject.AddComponent<Button>();
				}
			}
		}

		// The main scene's objects: the scrolled menus and the root with the AppManager.
		private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			if (scene.name == "MainGame3d")
			{
				GameObject scaffold = PlayerLoop.Placeholder("Scaffold");
				scaffold.GetComponentInChildren<ScrollRect>().content = (RectTransform)scaffold.transform.Find("Viewport/Content");
				PlayerLoop.Placeholder("AppManager").AddComponent<AppManager>();
			}
		}

		public static void Run(TextReader input, TextWriter output)
		{
			TextWriter console = Console.Out;
			Console.SetOut(output);
			var server = new MetaGameServer();
			try
			{
				server.Start();
				PlayerLoop.Reset();
				PlayerLoop.PrefabLoaded = OnPrefabLoaded;
				PlayerPrefs.SetString("serverAddress", server.Address);
				PlayerLoop.Placeholder(BootObjectName).AddComponent<BootManager>();

				string line;
				while ((line = input.ReadLine()) != null && line.Trim() != "quit")
				{
					string[] words = line.Trim().Split(' ', 2);
					string argument = words.Length > 1 ? words[1].Trim() : null;
					switch (words[0])
					{
						case "":
							break;
						case "frames":
							RunFrames(int.Parse(argument));
							break;
						case "click":
							Click(argument, output);
							break;
						case "tree":
							if (argument == null)
							{
								foreach (Transform root in Roots())
								{
									Tree(root, "", output);
								}
							}
							else if (Find(argument) != null)
							{
								Tree(Find(argument), "", output);
							}
							else
							{
								output.WriteLine("no active object at " + argument);
							}
							break;
						default:
							output.WriteLine("unknown command: " + line + " (frames N, click PATH, tree [PATH], quit)");
							break;
					}
				}
			}
			finally
			{
				server.Stop();
				Console.SetOut(console);
			}
		}

		// Runs frames, each followed by a millisecond of real time for the network threads (HTTP answers arrive in real time).
		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				PlayerLoop.RunFrame();
				Thread.Sleep(1);
			}
		}

		private static Transform[] Roots()
		{
			return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).ToArray();
		}

		// The active object at a path "root/child/...", looked up without creating anything.
		private static Transform Find(string path)
		{
			string[] names = path.Trim('/').Split('/');
			Transform found = Roots().FirstOrDefault(t => t.name == names[0]);
			foreach (string name in names.Skip(1))
			{
				found = found?.Cast<Transform>().FirstOrDefault(t => t.name == name && t.gameObject.activeSelf);
			}
			return found;
		}

		private static void Click(string path, TextWriter output)
		{
			Button button = path == null ? null : Find(path)?.GetComponent<Button>();
			if (button == null)
			{
				output.WriteLine("no active button at " + path);
				return;
			}
			output.WriteLine("click " + path);
			button.OnPointerClick(new PointerEventData());
		}

		private static void Tree(Transform transform, string indent, TextWriter output)
		{
			output.WriteLine(indent + transform.name + " [" + string.Join(", ", transform.GetComponents<Component>().Select(c => c.GetType().Name)) + "]");
			foreach (Transform child in transform)
			{
				if (child.gameObject.activeSelf)
				{
					Tree(child, indent + "  ", output);
				}
			}
		}
	}
}
