using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Session;

namespace Tests
{
    public class RoundGameTests
    {
        /// <summary>
        /// Waiting for the table to close and then reopen means the window has only just started,
        /// so bets placed after this land in the same round; the extra 0.3 seconds lets the
        /// client's timer and state catch up.
        /// </summary>
        static void UntilBettingOpens(Session s, string type)
        {
            s.Until(() => !Server.Table(type).Open, 20);
            s.Until(() => Server.Table(type).Open, 20);
            s.Game.Wait(0.3);
        }

        [Fact]
        public void CrashTakesABetAndPaysWhenTheCurvePassesTheMultiplier()
        {
            using (var s = Playing("Crash"))
            {
                var crash = Script<CrashScript>();
                UntilBettingOpens(s, "Crash");
                Assert.Matches("^Next round in [0-9]+s$", crash.TextInfoTimer.text);
                // The first three bets fail one check each: multiplier 1 is not above 1.00, 5
                // points is under the minimum of 10, and 20000 is more than the 10000 balance.
                s.Run("type textboxpoints 100");
                s.Run("type textboxmultipler 1");
                s.Run("call BetButton_Click");
                Assert.Equal("You must set more than 1.00", s.Inform(crash.InformText, crash.InformPanel));
                s.Run("type textboxmultipler 1.01");
                s.Run("type textboxpoints 5");
                s.Run("call BetButton_Click");
                Assert.Equal("You must set more than 10 points!", s.Inform(crash.InformText, crash.InformPanel));
                s.Run("type textboxpoints 20000");
                s.Run("call BetButton_Click");
                Assert.Equal("You don't have enough points!", s.Inform(crash.InformText, crash.InformPanel));

                s.Run("type textboxpoints 100");
                s.Run("call BetButton_Click");
                // The bet is echoed once the server accepts it; the to-win figure is stake times
                // multiplier, 100 × 1.01 = 101.
                s.Until(() => crash.TextYourBet.text == "100");
                Assert.Equal("1.01x", crash.TextYourMultipler.text);
                Assert.Equal("101", crash.TextToWin.text);

                // A non-empty hash marks the round as running, and from then on the timer reads
                // Wait for next round.
                s.Until(() => !string.IsNullOrEmpty(crash.HashText.text), 12);
                s.Game.Wait(0.05);
                Assert.Equal("Wait for next round", crash.TextInfoTimer.text);
                s.Until(() => crash.CrashPanel.activeSelf, 25);
                // The crash point is the text after '@' with its trailing x removed, parsed in the
                // current culture so the decimal separator matches the label.
                var at = double.Parse(crash.CrashText.text.Split('@')[1].TrimEnd('x'), CultureInfo.CurrentCulture);
                // Crash points under 2 are shown in red and all others in green; the graph must
                // hold a label with the same value.
                Assert.Equal(at < 2 ? Color.red : Color.green, crash.CrashText.color);
                Assert.Contains(crash.graphGO.GetComponentsInChildren<Text>(false), t => t.text == ((float)at).ToString("0.##x"));
                Assert.Equal(64, crash.HashText.text.Length);
                // At 1.01 or higher the 1.01 cashout is reached, so 10000 − 100 + 101 = 10001;
                // otherwise the stake is lost and 9900 remains.
                int expected = at >= 1.01 ? 10001 : 9900;
                Assert.Equal(expected.ToString(), crash.points.text);
                Assert.Equal(expected, s.ServerPoints);

                // With the Crash service removed, closing the socket makes the script's reconnects
                // fail, and the inform panel must stay hidden meanwhile; once the service is back,
                // the socket must reopen on its own.
                WithoutService("Crash", () =>
                {
                    Socket(crash).Close();
                    s.Game.Wait(1.5);
                    Assert.False(crash.InformPanel.activeSelf);
                });
                s.Until(() => Socket(crash).ReadyState == WebSocketSharp.WebSocketState.Open, 8);
                // Leaving by the profile button closes this script's socket, so a later test
                // receives no Crash messages.
                s.LeaveForProfile(crash);
            }
        }

        [Fact]
        public void RouletteSetsStakesTakesBetsAndPaysTheDrawnColour()
        {
            using (var s = Playing("Roulette"))
            {
                var wheel = Script<RouletteScript>();
                UntilBettingOpens(s, "Roulette");
                var field = wheel.textboxpoints;
                // Each step is button:expected text, and each acts on the previous value: clear
                // empties the box, 100, then +10 = 110, x2 = 220, 1/2 = 110, max = the 10000
                // balance, and x2 = 20000.
                foreach (var step in new[] { "clear:", "100:100", "10:110", "x2:220", "1/2:110", "max:10000", "x2:20000" })
                {
                    s.Run("call ButtonClick " + step.Split(':')[0]);
                    Assert.Equal(step.Split(':')[1], field.text);
                }
                // 20000 is more than the balance, and 200000 goes over the 100k cap.
                s.Run("call ButtonClick redbet");
                Assert.Equal("You don't have enough points!", s.Inform(wheel.InformText, wheel.InformPanel));
                s.Run("type textboxpoints 200000");
                s.Run("call ButtonClick blackbet");
                Assert.Equal("Max bet is 100k", s.Inform(wheel.InformText, wheel.InformPanel));

                // The bar fill and history count are taken before betting: a smaller fill shows
                // the window counting down, and one more history entry shows the round has ended.
                float bar = wheel.LoadingBar.GetComponent<Image>().fillAmount;
                int earlier = wheel.history_panel.transform.childCount;
                s.Run("type textboxpoints 100");
                s.Run("call ButtonClick redbet");
                s.Run("call ButtonClick blackbet");
                s.Until(() => wheel.YourBetRed.text == "100" && wheel.YourBetBlack.text == "100" && wheel.TotalBetBlack.text == "Total bet: 100");
                Assert.Equal("Total bet: 100", wheel.TotalBetRed.text);
                Assert.True(wheel.LoadingBar.GetComponent<Image>().fillAmount < bar);

                s.Until(() => wheel.history_panel.transform.childCount == earlier + 1, 25);
                int number = int.Parse(wheel.history_panel.transform.GetChild(earlier).GetChild(0).GetComponent<Text>().text);
                // The wheel's x must lie in a 60-wide band set by the drawn number's index in this
                // wheel order; for example, 0 is index 7, so x must be between 140 − 420 = −280
                // and 200 − 420 = −220.
                Assert.InRange(wheel.roulette_numbers_panel.transform.localPosition.x, 140 - 60 * System.Array.IndexOf(new[] { 1, 14, 2, 13, 3, 12, 4, 0, 11, 5, 10, 6, 9, 7, 8 }, number), 200 - 60 * System.Array.IndexOf(new[] { 1, 14, 2, 13, 3, 12, 4, 0, 11, 5, 10, 6, 9, 7, 8 }, number));
                // With 100 on both red and black, any coloured number pays one side double: 10000
                // − 200 + 200 = 10000; a 0 pays neither, leaving 9800.
                int expected = number == 0 ? 9800 : 10000;
                s.Until(() => wheel.points.text == expected.ToString());
                Assert.Equal(expected, s.ServerPoints);
                Assert.Equal("0", wheel.YourBetRed.text);
            }
        }

        [Fact]
        public void JackpotPotGoesToTheDrawnWinner()
        {
            // The name given here becomes the account name, which must come back framed as the
            // winner.
            using (var s = Playing("Jackpot", "Bridget"))
            {
                var pot = Script<JackpotScript>();
                UntilBettingOpens(s, "Jackpot");
                s.Run("type textboxpoints 20000");
                s.Run("call Button_click");
                Assert.Equal("You don't have enough points!", s.Inform(pot.InformText, pot.InformPanel));

                float bar = pot.LoadingBar.GetComponent<Image>().fillAmount;
                s.Run("type textboxpoints 700");
                s.Run("call Button_click");
                // A lone player holds the whole pot: 700 staked, a 100.00% chance, 1 player and
                // 9300 left.
                s.Until(() => pot.inputyourbet.text == "700" && pot.TextPoints.text == "700");
                Assert.Equal("100.00%", pot.inputchance.text);
                Assert.Equal("1", pot.inputplayers.text);
                Assert.Equal("9300", pot.points.text);
                Assert.True(pot.LoadingBar.GetComponent<Image>().fillAmount > bar);

                // The sole player wins the pot of 700: 9300 + 700 = 10000, on screen and on the
                // server.
                s.Until(() => pot.inputwinner.text.Length > 0, 25);
                Assert.True(pot.panelwinner.activeSelf);
                Assert.Equal("✪ " + User.name + " ✪", pot.inputwinner.text);
                Assert.Matches(@"^Ticket: [0-9.,]+\([0-9.,]+%\)$", pot.inputticket.text);
                Assert.Equal(60, pot.panelavatars.transform.childCount);
                Assert.Equal("10000", pot.points.text);
                Assert.Equal(10000, s.ServerPoints);
                s.LeaveForProfile(pot);
            }
        }
    }
}
