using controls;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using view;
using view.player;
using Xunit;

namespace Tests.Client.Match
{
	public class InGameUITests : MatchTestBase
	{
		static void Click(Transform button)
		{
			button.GetComponent<Button>().onClick.Invoke();
		}

		// A bot match at the local player's first move
		GameClientSide MatchAtLocalTurn()
		{
			GameClientSide game = BuildMatch(BotMatch(Arena(4, 60), 3));
			Assert.True(RunUntil(() => game.State == GameClientState.WaitingPlayerInput, 1200), "no local turn");
			return game;
		}

		[Fact]
		public void TheSettingsButtonOpensTheInGameSettingsWhoseLeaveConcedesTheMatch()
		{
			GameClientSide game = MatchAtLocalTurn();
			Transform settings = GameBuilder.SettingsPopup.transform;

			Click(GameUI.Elements.TopPanel.transform.Find("ButtonSettings"));
			Assert.True(settings.gameObject.activeSelf);
			Click(settings.Find("Settings/ButtonLeave"));
			Click(settings.Find("ExitConfirmation/ButtonYES"));

			Assert.False(settings.gameObject.activeSelf);
			Assert.True(RunUntil(() => game.State == GameClientState.ConcedeGame, 60));
		}

		[Fact]
		public void TheInGameSettingsTurnTheMusicOffAndOn()
		{
			MatchAtLocalTurn();
			Transform settings = GameBuilder.SettingsPopup.transform;
			Click(GameUI.Elements.TopPanel.transform.Find("ButtonSettings"));
			Click(settings.Find("Settings/Music/Button"));
			Assert.Equal(0f, MasterAudio.PlaylistMasterVolume);
			Click(settings.Find("Settings/Music/ButtonOff"));
			Assert.Equal(1f, MasterAudio.PlaylistMasterVolume);
		}

		[Fact]
		public void TheEmotesPopupLetsTheUsersCharacterShowAnEmote()
		{
			MatchAtLocalTurn();
			Transform character = GameUI.PlayerLeft.Character.transform;
			Transform panel = GameBuilder.EmotesPopup.Find("EmotesPanel");

			Click(character.Find("OpenEmotesButton"));
			PlayerLoop.RunFrames(30);
			Assert.Equal(Vector3.one, panel.localScale);
			Click(panel.Find("EmoteButtons/ScrollView/Viewport/Content/" + EmoteModel.Sad));
			PlayerLoop.RunFrames(30);

			Assert.Equal(CharacterControl.ANIMATION_SAD, character.GetComponent<CharacterControl>().Character.state.GetCurrent(0).Animation.Name);
			Assert.Equal(Vector3.zero, panel.localScale);
		}
	}
}
