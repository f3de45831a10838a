using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TalroDor.Ads;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class AdsTests
    {
        /// <summary>
        /// LoadScene only stores the request, and LoadNow runs at the end of the next Frame, so
        /// frames must pass before the scene check; 0.2 s of waiting leaves room for that.
        /// </summary>
        static Session AdsScene()
        {
            var s = new Session().Start();
            SceneManager.LoadScene("AdsScene");
            s.Game.Wait(0.2);
            Assert.Equal("AdsScene", EngineLoop.ActiveScene);
            return s;
        }

        [Fact]
        public void DemoButtonsShowTheirLabelsAndCallTheAdStandIn()
        {
            using (var s = AdsScene())
            {
                // The parent of one ButtonBase is taken as the panel that holds the demo buttons,
                // and each active Button's child label is read in hierarchy order.
                var labels = UnityEngine.Object.FindObjectOfType<ButtonBase>().transform.parent.gameObject.GetComponentsInChildren<Button>(false)
                    .Select(b => b.GetComponentInChildren<Text>().text).ToArray();
                Assert.Equal(new[] { "Show Banner", "Hide Banner", "Destroy Banner", "Show Interstitial", "Show Rewarded Video", "Show Video Interstitial", "Reload Scene" }, labels);
                // Clicks the first six and leaves Reload Scene for later, because it tears down
                // this scene.
                foreach (var label in labels.Take(6)) s.Run("click " + label);
                var said = s.Output.ToString();
                foreach (var call in new[] { "ShowBanner", "HideBanner", "DestroyBanner", "ShowInterstitial", "ShowRewardedVideo", "ShowVideoAds" })
                    Assert.Contains("[ads] " + call, said);
                Assert.Contains("rewarded video success ? ===> False", said);
                s.Run("click Reload Scene");
                s.Game.Wait(0.1);
                // LoadNow prints one [scene] line per load, so two such lines mean the first load
                // plus the reload; Trim drops a trailing carriage return when lines end in CR LF.
                Assert.Equal(2, s.Output.ToString().Split('\n').Count(l => l.Trim() == "[scene] AdsScene"));
                // Seven buttons again, not fourteen, shows that the old scene's buttons were
                // destroyed on reload rather than kept beside the new ones.
                Assert.Equal(7, UnityEngine.Object.FindObjectOfType<ButtonBase>().transform.parent.gameObject.GetComponentsInChildren<ButtonBase>(false).Length);
            }
        }

        [Fact]
        public void LoadingTextCyclesEveryThreeTenthsOfASecond()
        {
            using (var s = AdsScene())
            {
                var text = UnityEngine.Object.FindObjectOfType<TextLoading>().GetComponent<Text>();
                // Records each change of the label with the time it was first seen, sampling about
                // every 10 ms for 2 s.
                var seen = new List<Tuple<string, DateTime>>();
                var end = DateTime.UtcNow.AddSeconds(2);
                while (DateTime.UtcNow < end)
                {
                    if (seen.Count == 0 || seen.Last().Item1 != text.text) seen.Add(Tuple.Create(text.text, DateTime.UtcNow));
                    s.Game.Wait(0.01);
                }
                var cycle = new[] { "Loading.", "Loading..", "Loading...", "Loading" };
                // The cycle may be entered anywhere; for example, if the first label is Loading..
                // (index 1), the third label seen must be cycle[3], Loading.
                int first = Array.IndexOf(cycle, seen[0].Item1);
                // At a 0.3 s period, 2 s gives about six changes plus the first label.
                Assert.True(seen.Count >= 6);
                for (int i = 0; i < seen.Count; i++) Assert.Equal(cycle[(first + i) % 4], seen[i].Item1);
                // Gaps are checked from the third entry on, because the first entry was stamped
                // when sampling began, not when the label changed; 0.25 to 0.45 s allows for frame
                // timing around 0.3 s.
                for (int i = 2; i < seen.Count; i++) Assert.InRange((seen[i].Item2 - seen[i - 1].Item2).TotalSeconds, 0.25, 0.45);
            }
        }

        static int Subscribers()
        {
            // Reads the private static delegate behind OnInterstitialClosed by reflection; a null
            // field, meaning no subscribers, counts as 0.
            var field = typeof(AdsManager).GetField("OnInterstitialClosed", BindingFlags.Static | BindingFlags.NonPublic);
            return ((Delegate)field.GetValue(null))?.GetInvocationList().Length ?? 0;
        }

        [Fact]
        public void MenuShowsTheBannerOtherScenesHideItAndGamesFindNoInterstitial()
        {
            using (var s = new Session().LoggedIn())
            {
                s.Game.Wait(0.1);
                Assert.Contains("[ads] ShowBanner", s.Output.ToString());
                Assert.True(GlobalControl.Instance.events);
                // Baseline count, so that the four scene round trips below must leave the number
                // of handlers unchanged.
                int subscribed = Subscribers();
                foreach (var scene in new[] { "ShopScene", "InventoryScene", "AvatarScene", "GamesMenuScene" })
                {
                    s.Run("call ButtonClick MenuScene");
                    s.Until(() => EngineLoop.ActiveScene == "MenuScene");
                    // Cleared after reaching the menu so that the HideBanner check sees only what
                    // the visited scene printed.
                    s.Output.GetStringBuilder().Clear();
                    s.Run("call ButtonClick " + scene);
                    s.Until(() => EngineLoop.ActiveScene == scene);
                    s.Game.Wait(0.1);
                    // GamesMenuScene is left out of the HideBanner check.
                    if (scene != "GamesMenuScene") Assert.Contains("[ads] HideBanner", s.Output.ToString());
                    s.Back();
                }
                Assert.Equal(subscribed, Subscribers());

                s.Open("GamesMenuScene");
                s.Output.GetStringBuilder().Clear();
                s.Run("click Coinflip");
                s.Until(() => EngineLoop.ActiveScene == "CoinflipScene");
                s.Game.Wait(0.1);
                // The coinflip scene asks whether an interstitial is ready, gets False, and must
                // not show one.
                Assert.Contains("[ads] IsReadyInterstitial: False", s.Output.ToString());
                Assert.DoesNotContain("[ads] ShowInterstitial", s.Output.ToString());
            }
        }
    }
}
