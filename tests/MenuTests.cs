using System;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Session;

namespace Tests
{
    public class MenuTests
    {
        [Fact]
        public void MenuShowsPointsCountdownUpdatePanelAndOpensEachScene()
        {
            // The update-panel assert below depends on 2.0 being set before login; finally puts
            // back 1.0 for later tests on the same server.
            Server.Version = "2.0";
            try
            {
                using (var s = new Session().LoggedIn())
                {
                    var menu = Script<MenuScript>();
                    s.Game.Wait(0.1);
                    Assert.Equal("10000", menu.points.text);
                    Assert.Equal("Free coins", menu.coins_button_text.text);
                    Assert.True(menu.coins_button.GetComponent<Button>().interactable);
                    Assert.True(menu.InformPanelUpdate.activeSelf);

                    // Backdating last_time by 70 seconds leaves 10:00 − 1:10 of the free-coin
                    // wait, so the label reads 8:50 and the button is disabled.
                    User.last_time = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 70;
                    s.Game.Wait(0.1);
                    Assert.Equal("8:50", menu.coins_button_text.text);
                    Assert.False(menu.coins_button.GetComponent<Button>().interactable);

                    // Each pass clicks back to MenuScene and waits for it, so every scene is
                    // opened from a fresh menu and then left by escape.
                    foreach (var scene in new[] { "GamesMenuScene", "ProfileScene", "FreeScene", "CodesScene", "ReflinksScene", "ShopScene", "InventoryScene" })
                    {
                        s.Run("call ButtonClick MenuScene");
                        s.Until(() => EngineLoop.ActiveScene == "MenuScene");
                        s.Open(scene);
                        s.Back();
                    }
                    // The URL is not opened; the engine writes an [OpenURL] line to the session
                    // output, which the assert searches.
                    s.Run("call ButtonFacebookClick");
                    Assert.Contains("[OpenURL] https://www.facebook.com/bulletshotapp/", s.Output.ToString());
                    s.Run("call ButtonUpdateClick");
                    Assert.True(EngineLoop.QuitRequested);
                }
            }
            finally { Server.Version = "1.0"; }
        }

        [Fact]
        public void GamesListHasOneButtonPerGameAndOpensTheGameAtItsAddress()
        {
            using (var s = new Session().LoggedIn())
            {
                s.Open("GamesMenuScene");
                // Passing false skips inactive objects, so only the buttons on show are counted,
                // in their order under the parent.
                var labels = UnityEngine.Object.FindObjectOfType<GamesMenuScript>().GameBtn.transform.parent.gameObject
                    .GetComponentsInChildren<GameButton>(false).Select(b => b.ButtonText.text).ToArray();
                Assert.Equal(new[] { "Coinflip", "Crash", "Dice", "Jackpot", "Mines", "Roulette", "Scratch" }, labels);
                s.Run("click Dice");
                s.Until(() => EngineLoop.ActiveScene == "DiceScene");
                Assert.Equal("ws://" + Address + ":9999/Dice", GlobalControl.Instance.current_server_ip);
                s.Back("GamesMenuScene");
                // The profile button also works from the games list, and escape from the profile
                // goes back to MenuScene.
                s.Run("call ProfilClick");
                s.Until(() => EngineLoop.ActiveScene == "ProfileScene");
                s.Back();
                s.Open("GamesMenuScene");
                s.Back();
            }
        }

        [Fact]
        public void ChangedAvatarShowsInTheProfile()
        {
            using (var s = new Session().LoggedIn())
            {
                s.Open("ProfileScene");
                var profile = Script<ProfileScript>();
                Assert.Equal(User.name, profile.username.text);
                Assert.Equal("tester@example.com", profile.email.text);
                // A new account has no avatar sprite; after avatar 5 is picked, the sprite name
                // must match AvatarNames()[5].
                Assert.Null(profile.avatar.GetComponent<Button>().image.sprite);
                s.Run("call InfoButton");
                Assert.Contains("[OpenURL] http://game-site.example/tutorial.png", s.Output.ToString());

                s.Run("call AvatarClick AvatarScene");
                s.Until(() => EngineLoop.ActiveScene == "AvatarScene");
                // The half-second pause gives AvatarScene time to settle before avatar 5 is
                // clicked.
                s.Game.Wait(0.5);
                s.Run("call AvatarClick 5");
                var picker = Script<AvatarScript>();
                s.Until(() => picker.InformPanel.activeSelf);
                Assert.Equal("Successfully changed avatar", picker.InformText.text);
                Assert.Equal(GameServer.AvatarNames()[5], picker.avatar.sprite.name);

                s.Back();
                // A freshly opened profile must show the new avatar too, not only the picker that
                // set it.
                s.Open("ProfileScene");
                s.Game.Wait(0.1);
                Assert.Equal(GameServer.AvatarNames()[5], Script<ProfileScript>().avatar.GetComponent<Button>().image.sprite.name);
                s.Back();
            }
        }

        [Fact]
        public void FreeCoinsOnceInTenMinutes()
        {
            using (var s = new Session().LoggedIn())
            {
                s.Open("FreeScene");
                // While free coins are due, FreeScene grants Free.Reward and returns to the menu
                // by itself, so the wait is for MenuScene.
                s.Until(() => EngineLoop.ActiveScene == "MenuScene");
                Assert.Equal(10000 + Free.Reward, User.points);
                s.Game.Wait(0.1);
                Assert.False(Script<MenuScript>().coins_button.GetComponent<Button>().interactable);

                // A second visit inside the ten minutes stays in FreeScene and shows its panel;
                // ButtonClick leads back and the points stay unchanged.
                s.Open("FreeScene");
                var free = Script<FreeScript>();
                s.Until(() => free.InformPanel.activeSelf);
                Assert.Equal("FreeScene", EngineLoop.ActiveScene);
                s.Run("call ButtonClick");
                s.Until(() => EngineLoop.ActiveScene == "MenuScene");
                Assert.Equal(10000 + Free.Reward, User.points);
            }
        }
    }
}
