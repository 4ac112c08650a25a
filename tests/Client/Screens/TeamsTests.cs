using controls;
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
		[Fact]
		public void TeamIsCreatedThenJoinedByAnotherUser()
		{
			BootToHome();
			AppManager.Flow.GoToPlace(AppPlace.Teams);
			PlayerLoop.RunFrames(60);

			var window = AppManager.Flow.Section.transform.Find("Panels/CreateTeamPanel/EditTeamWindow").GetComponent<EditTeamWindow>();
			window.transform.Find("Name/Input").GetComponent<TMP_InputField>().text = "Testers";
			window.transform.Find("SaveButton").GetComponent<Button>().onClick.Invoke();
			Assert.True(RunUntil(() => MainUser.Instance.GetUserState().team != null, 600));
			string teamId = MainUser.Instance.GetUserState().team.teamId;
			Assert.Equal("Testers", MainUser.Instance.GetUserState().team.name);
			Assert.Equal(EntryRoles.Owner, MainUser.Instance.GetUserState().teamEntry.role);

			// a second device signs in and joins through the team's link
			PlayerPrefs.DeleteKey("userToken");
			MainUser.Instance.deviceID = "second-device";
			bool signedIn = false;
			network.MetaGameServerManager.Instance.Authenticate("second-device", null, r => signedIn = r.isSuccessful);
			Assert.True(RunUntil(() => signedIn, 600));
			bool fetched = false;
			PopupTeamInfo.FetchPendingTeam(teamId, null, () => fetched = true);
			Assert.True(RunUntil(() => fetched, 600));
			PopupTeamInfo.JoinPendingTeam();
			Assert.True(RunUntil(() => MainUser.Instance.GetUserState().team != null && MainUser.Instance.GetUserState().team.teamId == teamId, 600));
			Assert.Equal(EntryRoles.Member, MainUser.Instance.GetUserState().teamEntry.role);
		}

		[Fact]
		public void TooShortTeamNameIsRejectedBeforeAskingTheServer()
		{
			BootToHome();
			var window = PlayerLoop.Placeholder("EditTeamWindow").AddComponent<EditTeamWindow>();
			window.Init(null);
			window.transform.Find("Name/Input").GetComponent<TMP_InputField>().text = "ab";
			window.transform.Find("SaveButton").GetComponent<Button>().onClick.Invoke();
			PlayerLoop.RunFrames(120);

			Assert.Null(MainUser.Instance.GetUserState().team);
			Assert.Equal(EditTeamWindow.ERROR_COLOR, window.transform.Find("Name/Label").GetComponent<TMP_Text>().color);
		}
	}
}
