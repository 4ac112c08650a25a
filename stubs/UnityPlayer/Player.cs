// Stand-in for the Unity player (the engine's part of a game run): starts the meta server stand-in and points the
// client at it (the "serverAddress" setting), creates the boot scene's object with the real controls.BootManager,
// and runs the player loop. Typed lines take the place of the input devices:
//   frames N      runs N frames (the network threads get a millisecond of real time per frame)
//   click PATH    clicks the Button at a scene path, e.g. BootManager/BootUI/Connection/ProceedAsGuessButton
//   tap PATH      presses and releases the pointer on the object at a scene path (a frame each): scripts reading
//                 Input see the press, and the object's scripts get OnMouseDown when it has a collider
//   tap C R       the same on the board tile (Cell) at column C and row R of the match's board (0 0 is top left)
//   drag C R DIR  drags the board tile at column C, row R left, right, up or down (a frame each: press, move, release)
//   type PATH TEXT  types TEXT into the input field at a scene path (replacing its text) and presses Return
//   tree [PATH]   prints the active objects under a path (or every root) with their components, a board tile's
//                 column and row, and an object's text
//   background N  sends the app to the background for N seconds of real time and back: as Unity does, every script
//                 gets OnApplicationFocus(false) and OnApplicationPause(true), no frame runs, then
//                 OnApplicationPause(false) and OnApplicationFocus(true)
//   quit          ends the run
// What the clicked, tapped or typed-into code throws is logged (Debug.LogException) and the run goes on.
// Scenes are not shipped: when the boot loads the main scene, the objects it would hold are created blank;
// prefabs get the content the client's code needs where it differs from blank (OnPrefabLoaded).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using controls;
using Match3Engine.Data;
using MetaServer;
using TMPro;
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
			// the grey overlays, which the home screen clears away on return from a game, are none of the scene's objects
			PlayerLoop.NotOnPlaceholders.Add(typeof(view.effects.GreyControl));
			// the booster select adds the card's script to its card prefab itself
			PlayerLoop.NotOnPlaceholders.Add(typeof(BoosterSelectCard));
		}

		// Prefabs whose script is named otherwise than the prefab.
		static readonly Dictionary<string, Type> Scripts = new Dictionary<string, Type>
		{
			["Prefabs/UI/PopupLeaderboard"] = typeof(ui.screens.PopupLeaderboards),
			["Prefabs/UI/PopupDailyTournamentLeaderboard"] = typeof(ui.screens.PopupDailyTournamentLeaderboards),
			["Prefabs/Chest/PopupChestOpen"] = typeof(view.chests.ChestOpenView),
			["Prefabs/UI/ScreenFriends"] = typeof(ui.friends.FriendsView),
			["Prefabs/Teams/PopupRemovedFromTeam"] = typeof(view.teams.PopupJoinTeam),
		};

		// What prefabs hold beyond the script named like them, where the client's code needs it (PlayerLoop.PrefabLoaded).
		public static void OnPrefabLoaded(string path, GameObject prefab)
		{
			if (Scripts.TryGetValue(path, out Type script))
			{
				prefab.AddComponent(script);
			}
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
			else if (path == "Prefabs/UI/PopupBoosterSelect")
			{
				// the booster list's scroll view and the diamond offer button
				var scroll = prefab.transform.Find("Content/ScrollView").GetComponent<ScrollRect>();
				scroll.content = (RectTransform)scroll.transform.Find("Viewport/Content");
				prefab.transform.Find("Content/TopMenu/DiamondOfferButton").gameObject.AddComponent<DiamondBoosterSpecialOfferButton>();
			}
			else if (path == "Prefabs/Composition/GameUI")
			{
				// each player's move lights, one per move of a turn
				foreach (string side in new[] { "PlayerLeft", "PlayerRight" })
				{
					prefab.transform.Find(side + "/Moves/Move0");
					prefab.transform.Find(side + "/Moves/Move1");
				}
				// the countdown number's timing (seconds): it fades in white and grows, shrinks back, fades out
				var steps = new (string name, float start, float value)[] { ("fade in", 0f, 1f), ("scale 1", 0f, 1.5f), ("scale 2", 0.3f, 1f), ("fade out", 0.6f, 0f) };
				prefab.transform.Find("TopPanel/Timer/TimeUp").GetComponent<UIEffectTimeUp>().animationParamsPrefab.animationParams =
					steps.Select(s => new TweenParams { name = s.name, start = s.start, duration = 0.3f, floatValue = s.value, vector3Value = Vector3.one }).ToArray();
			}
			else if (path == "Prefabs/Composition/Darkness")
			{
				// the board's flying text label (its script hides it on Awake)
				prefab.transform.Find("FlyingText").gameObject.AddComponent<FlyingTextEffect>();
			}
			else if (path == "Prefabs/Slots/Cell")
			{
				// a gem: its board is the one that places it (SlotView.SetSlot), the prefab holds none
				var slot = prefab.AddComponent<SlotView>();
				UnityEngine.Object.DestroyImmediate(slot.boardView.gameObject);
				slot.boardView = null;
			}
			else if (path == "Prefabs/MasterLeague/MasterLeagueRankLogos")
			{
				// a logo per arena
				foreach (ArenaTrophiesConfig arena in Configurations.general.trophiesForArena)
				{
					prefab.transform.Find(arena.arenaId);
				}
			}
			else if (path == "Prefabs/UI/PopupFacebookLike" || path == "Prefabs/UI/PopupFacebookConnect")
			{
				// the popup's button: like the game's page, or connect, for coins
				prefab.transform.Find("Content/ButtonFacebook").gameObject.AddComponent<ui.arenaSelect.FBMenuButton>().type =
					path.EndsWith("Like") ? ui.arenaSelect.FBMenuButton.FBButtonType.Like : ui.arenaSelect.FBMenuButton.FBButtonType.Connect;
			}
			else if (path == "Prefabs/UI/ScreenArenaSelect")
			{
				// the layouts: the masters league's progress in its place of the studio, in the masters league only
				prefab.GetComponent<MultiLayoutSelector>().groupDefinitions = new[] { "Normal", "Academy", "ML", "MLLastArena" }.Select(name => new LayoutGroup
				{
					groupName = name,
					definitions = new[] { "MastersLeagueProgress", "StudioItem" }.Select(item => new ObjectLayoutDefinition
					{
						objectId = item, objectTransform = prefab.transform.Find(item), controlIsActive = true,
						isActive = name.StartsWith("ML") == (item == "MastersLeagueProgress"), controlPosition = false, controlScale = false
					}).ToList()
				}).ToList();
			}
			else if (path == "Prefabs/UI/ScreenStore")
			{
				// a coin pack per configured pack and a chest per chest tier on sale
				Transform content = prefab.transform.Find("Scroll View/Viewport/Content");
				AddCoinPacks(content.Find("Coins"));
				for (int i = 0; i < Configurations.general.chestTiers.Count(tier => tier.purchasableInStore); i++)
				{
					content.Find("Chests/Chest" + i).gameObject.AddComponent<view.store.StorePiggyItem>();
				}
				// the special offer's price and discount texts
				Transform offer = content.Find("SpecialOfferContainer/SpecialOfferDynamicTemplate");
				offer.gameObject.AddComponent<ui.screens.SpecialOfferDynamicTemplate>();
				foreach (string text in new[] { "NewPriceText", "OldPriceText", "DiscountText" })
				{
					offer.Find(text).gameObject.AddComponent<TextMeshProUGUI>();
				}
			}
			else if (path == "Prefabs/UI/PopupCoinShop")
			{
				// a coin pack per configured pack
				Transform coins = prefab.transform.Find("Content/Coins");
				coins.gameObject.AddComponent<view.store.CoinItemsSection>();
				AddCoinPacks(coins);
			}
			else if (path == "Prefabs/Chest/PopupChestOpen")
			{
				// the opening sequence: the chest's shadow and a card slot per prize
				Transform sequence = prefab.transform.Find("OpeningSequence");
				sequence.gameObject.AddComponent<view.chests.ChestOpeningSequence>();
				sequence.Find("Shadow").gameObject.AddComponent<SpriteRenderer>();
				for (int i = 0; i < 3; i++)
				{
					sequence.Find("Slot" + i).gameObject.AddComponent<CardSlot>().slotIndex = i;
				}
			}
			else if (path == "Prefabs/UI/PopupCardRaffle" || path == "Prefabs/Teams/PopupPickItemToRequest")
			{
				// a three by three grid of card slots (a row of three for the items to ask the team for), each a button
				for (int i = 0; i < (path.EndsWith("Raffle") ? 9 : 3); i++)
				{
					Transform slot = prefab.transform.Find("Content/Cards/Slot" + i);
					slot.gameObject.AddComponent<CardSlot>().slotIndex = i;
					slot.Find("Button").gameObject.AddComponent<Button>();
				}
			}
			else if (path == "Prefabs/MasterLeague/PopupMasterLeagueExplanation" || path == "Prefabs/UI/PopupOldUsersTransition")
			{
				// three pages to scroll through, a dot for each
				for (int i = 0; i < 3; i++)
				{
					GameObject page = prefab.transform.Find("Content/ScrollView/Viewport/Content/Page" + i).gameObject;
					page.AddComponent<TextMeshProUGUI>();
					if (path.EndsWith("Transition"))
					{
						page.AddComponent<PopupOldUsersPanel>();
					}
					prefab.transform.Find("Content/Dots/Dot" + i).gameObject.AddComponent<Image>();
				}
			}
			else if (path == "Prefabs/UI/PopupChestDetails" || path == "Prefabs/Wheel/WheelPopup")
			{
				// the coin balance with its own button to the coin shop
				prefab.transform.Find("Content/CoinBalance").gameObject.AddComponent<ui.screens.CoinBalanceView>();
			}
			else if (path == "Prefabs/UI/PopupFreeStuff")
			{
				// the wheel's button
				prefab.transform.Find("Content/Top/SpinButton").gameObject.AddComponent<ui.arenaSelect.SpinButton>();
			}
			else if (path == "Prefabs/UI/PopupInviteFriends")
			{
				// the reward of a friend that joins (the popup puts the configured coins in place of XXX)
				prefab.transform.Find("Content/Text").gameObject.AddComponent<TextMeshProUGUI>().text = "XXX coins for every friend that joins!";
			}
			else if (path == "Prefabs/UI/ScreenTeams")
			{
				// the team chat's message templates, one per message type that this version posts
				Transform messages = prefab.transform.Find("Panels/TeamChatPanel/ScrollView/Viewport/Content");
				messages.Find("UserMessage").gameObject.AddComponent<view.teams.UserMessage>();
				messages.Find("RequestMessage").gameObject.AddComponent<view.teams.TeamRequestMessage>();
			}
			else if (path == "Prefabs/Tournaments/TournamentTree")
			{
				// the bracket: a node per match under its round's tier (the final first), each linked to the two it follows
				Transform bracket = prefab.transform.Find("Content/Scroll View/Viewport/Content");
				string[] tiers = { "Final", "SemiFinals", "QuarterFinals", "RoundOf16", "RoundOf32" };
				var round = new TournamentTreeNode[0];
				for (int depth = 0; depth < tiers.Length; depth++)
				{
					// plain objects, so that the links left empty stay empty
					TournamentTreeNode[] nodes = Enumerable.Range(0, 1 << depth).Select(i =>
					{
						var node = new GameObject("Match" + i);
						node.transform.SetParent(bracket.Find(tiers[depth]), false);
						return node.AddComponent<TournamentTreeNode>();
					}).ToArray();
					for (int i = 0; i < nodes.Length; i++)
					{
						nodes[i].depth = depth;
						if (depth > 0)
						{
							nodes[i].child = round[i / 2];
							if (i % 2 == 0)
							{
								round[i / 2].leftParent = nodes[i];
							}
							else
							{
								round[i / 2].rightParent = nodes[i];
							}
						}
					}
					round = nodes;
				}
			}
			else if (path == "Prefabs/UI/PopupMultiplayerUnlocked")
			{
				// the unlock animation's steps: start (seconds), length and the scale they grow to
				prefab.AddComponent<AnimationSequenceParams>().animationParams = new[] { "TitleScale", "CircleScale", "AvatarPopup", "SpotsPopup" }
					.Select((name, i) => new TweenParams { name = name, start = 0.3f * i, duration = 0.4f, floatValue = 1f }).ToArray();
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

		// a StoreItem on each configured coin pack under the store's or the coin shop's coins
		private static void AddCoinPacks(Transform coins)
		{
			for (int i = 0; i < Configurations.general.store.coins.Length; i++)
			{
				coins.Find("CoinPack" + i).gameObject.AddComponent<view.store.StoreItem>();
			}
		}

		// The main scene's objects: the scrolled menus, the root with the AppManager and the connection overlay.
		private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			if (scene.name == "MainGame3d")
			{
				PlayerLoop.Placeholder("Scaffold");
				// the bars and popups are drawn by canvases on the main camera's screen
				PlayerLoop.Placeholder("CameraUI").AddComponent<Canvas>().worldCamera = Camera.main;
				PlayerLoop.Placeholder("CameraPopupsUI").AddComponent<Canvas>().worldCamera = Camera.main;
				PlayerLoop.Placeholder("AppManager").AddComponent<AppManager>();
				PlayerLoop.Placeholder("DisconnectionHandler").AddComponent<ui.notifications.DisconnectionHandler>();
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
						case "background":
							Background(int.Parse(argument));
							break;
						case "tap":
							Tap(argument, output);
							break;
						case "drag":
							Drag(argument, output);
							break;
						case "type":
							Type(argument, output);
							break;
						case "tree":
							if (argument == null)
							{
								foreach (Transform root in Roots())
								{
									Tree(root, "", output, Tiles());
								}
							}
							else if (Find(argument) != null)
							{
								Tree(Find(argument), "", output, Tiles());
							}
							else
							{
								output.WriteLine("no active object at " + argument);
							}
							break;
						default:
							output.WriteLine("unknown command: " + line + " (frames N, click PATH, tap PATH|C R, drag C R left|right|up|down, type PATH TEXT, background N, tree [PATH], quit)");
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

		// The app goes to the background for some seconds and comes back (the network threads go on meanwhile).
		public static void Background(int seconds)
		{
			PlayerLoop.SendToAll("OnApplicationFocus", false);
			PlayerLoop.SendToAll("OnApplicationPause", true);
			Thread.Sleep(seconds * 1000);
			PlayerLoop.SendToAll("OnApplicationPause", false);
			PlayerLoop.SendToAll("OnApplicationFocus", true);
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
			try
			{
				button.OnPointerClick(new PointerEventData());
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		// The match's board tiles (Cell objects) by column and row.
		private static GameObject[,] Tiles()
		{
			return UnityEngine.Object.FindObjectsOfType<view.BoardView>().FirstOrDefault(b => b.items != null)?.items;
		}

		// The board tile at "C R", or the active object at a path.
		private static GameObject Target(string argument)
		{
			string[] words = argument?.Split(' ') ?? new string[0];
			GameObject[,] tiles = Tiles();
			if (words.Length == 2 && int.TryParse(words[0], out int column) && int.TryParse(words[1], out int row))
			{
				return tiles != null && column >= 0 && row >= 0 && column < tiles.GetLength(0) && row < tiles.GetLength(1) && tiles[column, row] != null ? tiles[column, row] : null;
			}
			return argument == null ? null : Find(argument)?.gameObject;
		}

		// Where the main camera shows an object on the screen.
		private static Vector3 ScreenPoint(GameObject target)
		{
			Camera camera = UnityEngine.Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera");
			return camera != null ? camera.WorldToScreenPoint(target.transform.position) : new Vector3(Screen.width / 2f, Screen.height / 2f);
		}

		private static void Tap(string argument, TextWriter output)
		{
			GameObject target = Target(argument);
			if (target == null)
			{
				output.WriteLine("no active object or board tile at " + argument);
				return;
			}
			output.WriteLine("tap " + argument);
			Input.PointerDown(ScreenPoint(target), target);
			RunFrames(1);
			Input.PointerUp();
			RunFrames(1);
		}

		private static void Drag(string argument, TextWriter output)
		{
			string[] words = argument?.Split(' ') ?? new string[0];
			var directions = new[] { ("left", Vector3.left), ("right", Vector3.right), ("up", Vector3.up), ("down", Vector3.down) };
			GameObject target = words.Length == 3 ? Target(words[0] + " " + words[1]) : null;
			Vector3 direction = directions.FirstOrDefault(d => words.Length == 3 && d.Item1 == words[2]).Item2;
			if (target == null || direction == Vector3.zero)
			{
				output.WriteLine("no board tile to drag at " + argument + " (drag C R left|right|up|down)");
				return;
			}
			output.WriteLine("drag " + argument);
			Vector3 start = ScreenPoint(target);
			Input.PointerDown(start, target);
			RunFrames(1);
			Input.PointerMove(start + direction * 100f);
			RunFrames(1);
			Input.PointerUp();
			RunFrames(1);
		}

		// Types into a text entry as its keyboard would: each character through the validation and onValueChanged, then
		// Return ends the edit (TMP: onSubmit and onEndEdit; uGUI: onEndEdit).
		private static void Type(string argument, TextWriter output)
		{
			int split = argument == null ? -1 : Enumerable.Range(1, argument.Length - 1).Reverse()
				.FirstOrDefault(i => argument[i] == ' ' && Find(argument.Substring(0, i)) is Transform t && (t.GetComponents<TMP_InputField>().Any() || t.GetComponents<InputField>().Any()), -1);
			if (split < 0)
			{
				output.WriteLine("no active input field at " + argument + " (type PATH TEXT)");
				return;
			}
			Transform field = Find(argument.Substring(0, split));
			TMP_InputField tmp = field.GetComponents<TMP_InputField>().FirstOrDefault();
			InputField legacy = field.GetComponents<InputField>().FirstOrDefault();
			output.WriteLine("type " + argument);
			try
			{
				string text = "";
				foreach (char key in argument.Substring(split + 1))
				{
					char added = tmp?.onValidateInput != null ? tmp.onValidateInput(text, text.Length, key) : key;
					if (added == '\0')
					{
						continue;
					}
					text += added;
					if (tmp != null)
					{
						tmp.text = text;
						tmp.onValueChanged.Invoke(text);
					}
					else
					{
						legacy.text = text;
						legacy.onValueChanged.Invoke(text);
					}
				}
				Input.Typed("\n");
				if (tmp != null)
				{
					tmp.onSubmit.Invoke(text);
					tmp.onEndEdit.Invoke(text);
				}
				else
				{
					legacy.onEndEdit.Invoke(text);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		private static void Tree(Transform transform, string indent, TextWriter output, GameObject[,] tiles)
		{
			string cell = "";
			for (int column = 0; tiles != null && column < tiles.GetLength(0); column++)
			{
				for (int row = 0; row < tiles.GetLength(1); row++)
				{
					cell = tiles[column, row] == transform.gameObject ? " (" + column + " " + row + ")" : cell;
				}
			}
			string text = transform.GetComponents<TMP_Text>().Select(t => t.text).Concat(transform.GetComponents<Text>().Select(t => t.text))
				.Concat(transform.GetComponents<TMP_InputField>().Select(t => t.text)).Concat(transform.GetComponents<InputField>().Select(t => t.text))
				.FirstOrDefault(t => !string.IsNullOrEmpty(t))?.Replace('\n', ' ');
			text = text == null ? "" : " \"" + (text.Length > 40 ? text.Substring(0, 37) + "..." : text) + "\"";
			output.WriteLine(indent + transform.name + cell + " [" + string.Join(", ", transform.GetComponents<Component>().Select(c => c.GetType().Name)) + "]" + text);
			foreach (Transform child in transform)
			{
				if (child.gameObject.activeSelf)
				{
					Tree(child, indent + "  ", output, tiles);
				}
			}
		}
	}
}
