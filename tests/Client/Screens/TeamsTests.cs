using System.Collections.Generic;
using System.Linq;
using controls;
using Match3Engine.Models;
using services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using view.teams;
using Xunit;

namespace Tests.Client.Screens
{
	public class TeamsTests : ScreensTestBase
	{
		// An open team that the named user founds on the server
		string FoundTeam(Dictionary<string, string> founder)
		{
			Server.Game.Handle("teams/create", new Dictionary<string, string>(founder)
			{
				["name"] = "Testers", ["description"] = "", ["icon"] = "star", ["trophiesRequired"] = "0", ["isOpen"] = "true"
			});
			return Server.Game.Teams.Last().teamId;
		}

		[Fact]
		public void TeamSharedByLinkIsJoinedFromItsInfoPopup()
		{
			string teamId = FoundTeam(SignUp("founder-device"));
			BootToHome();

			bool fetched = false;
			PopupTeamInfo.FetchPendingTeam(teamId, null, () => fetched = true);
			Assert.True(RunUntil(() => fetched, 600));
			PopupTeamInfo.ShowPendingTeam();
			AppManager.Flow.Popup.GetComponent<PopupTeamInfo>().content.Find("JoinButton").GetComponent<Button>().onClick.Invoke();

			Assert.True(RunUntil(() => AppManager.Flow.CurrentPlace == AppPlace.Teams, 600));
			Assert.Equal(teamId, MainUser.Instance.GetUserState().team.teamId);
			Assert.Equal(EntryRoles.Member, MainUser.Instance.GetUserState().teamEntry.role);
			Assert.Equal(2, Server.Game.Teams.Single().memberCount);
		}

		[Fact]
		public void TeamCreatedFromTheCreateTabIsJoinedByAnotherDevice()
		{
			BootToHome();
			Transform screen = AppManager.Flow.GoToPlace(AppPlace.Teams).transform;
			screen.Find("Tabs/CreateTeamPanel").GetComponent<Button>().onClick.Invoke();
			Transform window = screen.Find("Panels/CreateTeamPanel/EditTeamWindow");
			window.Find("Name/Input").GetComponent<TMP_InputField>().text = "Testers";
			window.Find("SaveButton").GetComponent<Button>().onClick.Invoke();
			Assert.True(RunUntil(() => MainUser.Instance.GetUserState().team != null, 600));

			string teamId = MainUser.Instance.GetUserState().team.teamId;
			Server.Game.Handle("teams/join", new Dictionary<string, string>(SignUp("joiner-device")) { ["teamId"] = teamId });
			TeamModel team = Server.Game.Teams.Single();
			Assert.Equal(new object[] { "Testers", "star", 2 }, new object[] { team.name, team.icon, team.memberCount });
			Assert.Equal(EntryRoles.Owner, MainUser.Instance.GetUserState().teamEntry.role);
		}

		[Fact]
		public void ChatMessageSentAndRequestsArriveInTheChat()
		{
			string teamId = FoundTeam(Me);
			var teammate = SignUp("teammate-device");
			Server.Game.Handle("teams/join", new Dictionary<string, string>(teammate) { ["teamId"] = teamId });
			BootToHome();
			Transform chat = AppManager.Flow.GoToPlace(AppPlace.Teams).transform.Find("Panels/TeamChatPanel");
			Assert.True(RunUntil(() => !AppManager.Flow.IsAnimating, 600));

			chat.Find("Bottom/NewMessageButton").GetComponent<Button>().onClick.Invoke();
			chat.Find("WriteMessage/Message").GetComponent<InputField>().text = "hello team";
			chat.Find("WriteMessage/Message/SendButton").GetComponent<Button>().onClick.Invoke();
			// the user asks for one of the boosters the popup offers; the teammate asks on the server
			chat.Find("Bottom/TeamRequestButton").GetComponent<Button>().onClick.Invoke();
			AppManager.Flow.Popup.transform.Find("Content/Cards/Slot1/Button").GetComponent<Button>().onClick.Invoke();
			Server.Game.Handle("teams/request", new Dictionary<string, string>(teammate) { ["itemType"] = "Coins", ["itemName"] = "Coins" });

			Transform messages = chat.Find("ScrollView/Viewport/Content");
			Assert.True(RunUntil(() => messages.GetComponentsInChildren<TeamRequestMessage>().Length == 2, 600));
			Assert.Equal("hello team", messages.GetComponentInChildren<UserMessage>().transform.Find("My/Content").GetComponent<MMText>().text);
			TeamRequestMessage[] requests = messages.GetComponentsInChildren<TeamRequestMessage>();
			Assert.Equal(new[] { "Coins", "SmallBoom" }, requests.Select(m => m.transform.Find("ItemText").GetComponent<TMP_Text>().text).OrderBy(text => text));
			// only the teammate's request takes help
			requests.Select(m => m.transform.Find("HelpButton")).Single(help => help.gameObject.activeSelf).GetComponent<Button>().onClick.Invoke();
			Assert.True(RunUntil(() => Server.Game.Teams.Single().teamEntries.Single(e => e.userId == teammate["userId"]).teamRequest.current == 1, 600));
		}

		[Fact]
		public void TooShortTeamNameIsRejectedBeforeAskingTheServer()
		{
			FoundTeam(Me);
			BootToHome();
			AppManager.Flow.GoToPlace(AppPlace.PopupTeamInfo).GetComponent<PopupTeamInfo>().Init(MainUser.Instance.GetUserState().team);
			AppManager.Flow.Popup.GetComponent<PopupTeamInfo>().content.Find("EditButton").GetComponent<Button>().onClick.Invoke();

			Transform window = AppManager.Flow.Popup.GetComponent<PopupEditTeam>().content.Find("EditTeamWindow");
			window.Find("Name/Input").GetComponent<TMP_InputField>().text = "ab";
			window.Find("SaveButton").GetComponent<Button>().onClick.Invoke();
			UnityPlayer.Player.RunFrames(120);

			Assert.Equal("Testers", Server.Game.Teams.Single().name);
			Assert.Equal(EditTeamWindow.ERROR_COLOR, window.Find("Name/Label").GetComponent<TMP_Text>().color);
		}
	}
}
