/*
 * Plays the coinflip, dice, mines and scratch-ticket scenes end to end through a Session. Each
 * test opens a game with Playing, takes that scene's script from Script and drives it with text
 * commands passed to Run: call a handler, type into the bet field, or move a slider. It then
 * checks both the scene's UI and the server balance. Results that arrive later are awaited with
 * Until, and Game.Wait moves game time forward between clicks. The server-side State exposes
 * hidden data such as mine layouts and ticket numbers, so tests can pick tiles and predict
 * payouts.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using GameServerStandIn;
using static Tests.Session;

namespace Tests
{
    public class TurnGameTests
    {
        [Fact]
        public void CoinflipSpinsToTheDrawnSideAndSettles()
        {
            // The session is disposed at the end of the block; the balance arithmetic below
            // assumes a starting balance of 10000.
            using (var s = Playing("Coinflip", "Bridget"))
            {
                var flip = Script<CoinflipScript>();
                // Choosing the TT side marks its button green and resets the CT button to white,
                // so a win below means the coin landed on TT.
                s.Run("call TT_Button_Click");
                Assert.Equal(Color.green, flip.TT_Button.GetComponent<Button>().image.color);
                Assert.Equal(Color.white, flip.CT_Button.GetComponent<Button>().image.color);
                // An over-limit bet is rejected with an inform message; a zero bet is then
                // accepted by the click but leaves the server balance at 10000.
                s.Run("type textboxpoints 20000");
                s.Run("call PlayButton_Click");
                Assert.Equal("Max bet is 10000", s.Inform(flip.InformText, flip.InformPanel));
                s.Game.Wait(3.1);
                s.Run("type textboxpoints 0");
                s.Run("call PlayButton_Click");
                s.Game.Wait(3.1);
                Assert.Equal(10000, s.ServerPoints);

                // Wall-clock start time, used to check that settlement arrives at least 2 seconds
                // after the click.
                var started = System.DateTime.UtcNow;
                s.Run("type textboxpoints 1000");
                s.Run("call PlayButton_Click");
                s.Until(() => flip.WinnerText.text.Length > 0, 10);
                Assert.True((System.DateTime.UtcNow - started).TotalSeconds >= 2);
                // The result branches on the winner text. A win is green, shows the TT image and
                // adds the stake (10000 + 1000 = 11000). A loss is red, shows CT and subtracts it
                // (9000). The hash text is 64 characters in both cases.
                bool won = flip.WinnerText.text == "You won!";
                Assert.Equal(won ? Color.green : Color.red, flip.WinnerText.color);
                Assert.Equal(won, flip.TT_image.enabled);
                Assert.Equal(!won, flip.CT_image.enabled);
                Assert.Equal(64, flip.HashText.text.Length);
                Assert.Equal((won ? 11000 : 9000).ToString(), flip.points.text);
                Assert.Equal(won ? 11000 : 9000, s.ServerPoints);
                // Replays a 1000 bet up to 12 times until a win appears, so the win message can be
                // asserted without depending on one draw.
                for (int i = 0; i < 12 && flip.WinnerText.text != "You won!"; i++)
                {
                    s.Game.Wait(3.1);
                    s.Run("call PlayButton_Click");
                    s.Until(() => flip.WinnerText.text.Length > 0, 10);
                }
                Assert.Equal("You won!", flip.WinnerText.text);
                // The client user name is the name passed to Playing, a space, then the session
                // id.
                Assert.Equal("Bridget " + s.Id, User.name);

                // The client balance is lowered below the 1000 still typed in the field, so the
                // next click fails the client-side balance check.
                User.points = 500;
                s.Game.Wait(3.1);
                s.Run("call PlayButton_Click");
                Assert.Equal("You don't have enough points!", s.Inform(flip.InformText, flip.InformPanel));
            }
        }

        [Fact]
        public void DiceSetsTheBetRollsTheWheelsAndSettles()
        {
            using (var s = Playing("Dice"))
            {
                var dice = Script<DiceScript>();
                var field = dice.textboxpoints;
                // A slider value of 0.25 gives a multiplier of 1 / 0.25 = 4.00, a 25.00% win
                // chance and the threshold 25.00. A 1000 stake then shows 1000 * 4 - 1000 = 3000
                // profit.
                s.Run("slide Slider 0.25");
                Assert.Equal("4.00", dice.MultiplerText.text);
                Assert.Equal("25.00%", dice.WinChanceText.text);
                Assert.Equal("Roll under 25.00 to win", dice.InfoRollText.text);
                s.Run("type textboxpoints 1000");
                Assert.Equal("3000", dice.ProfitText.text);
                // Switching to over mirrors the threshold to 100 - 25 = 75.00.
                s.Run("call ButtonClick over");
                Assert.Equal("Roll over 75.00 to win", dice.InfoRollText.text);
                Assert.Equal(Color.green, dice.over_button.GetComponent<Button>().image.color);
                // The quick buttons double and halve the field's value and set it to the 100
                // minimum or 10000 maximum.
                s.Run("call ButtonClick x2");
                Assert.Equal("2000", field.text);
                s.Run("call ButtonClick 1/2");
                Assert.Equal("1000", field.text);
                s.Run("call ButtonClick min");
                Assert.Equal("100", field.text);
                s.Run("call ButtonClick max");
                Assert.Equal("10000", field.text);
                s.Run("call ButtonClick under");
                // At 0.5 and under, the multiplier is 2, so a 1000 bet moves the balance by
                // exactly 1000 either way.
                s.Run("slide Slider 0.5");

                s.Run("type textboxpoints 50");
                s.Run("call ButtonClick bet");
                Assert.Equal("Min bet is 100", s.Inform(dice.InformText, dice.InformPanel));
                s.Game.Wait(3.1);
                s.Run("type textboxpoints 20000");
                s.Run("call ButtonClick bet");
                Assert.Equal("Max bet is 10000", s.Inform(dice.InformText, dice.InformPanel));
                s.Game.Wait(3.1);

                s.Run("type textboxpoints 1000");
                s.Run("call ButtonClick bet");
                s.Until(() => dice.Roll.text.Length > 0, 12);
                // The rolled value follows the fixed prefix and is parsed with the current
                // culture, matching how the scene formats it.
                var roll = double.Parse(dice.Roll.text.Substring("You've rolled ".Length), CultureInfo.CurrentCulture);
                bool won = roll < 50;
                Assert.Equal(won ? Color.green : Color.red, dice.Roll.color);
                Assert.Equal(won ? 11000 : 9000, s.ServerPoints);
                Assert.Equal((won ? 11000 : 9000).ToString(), dice.points.text);
                // Each of the four digits of the two-decimal roll sets one wheel's height to 55 -
                // 30 * digit. For example, 37.42 gives digits 3, 7, 4, 2 and heights -35, -155,
                // -65, -5.
                var digits = roll.ToString("00.00", CultureInfo.InvariantCulture).Replace(".", "").Select(c => c - '0').ToArray();
                var wheels = new[] { dice.dice_first_numbers_panel, dice.dice_second_numbers_panel, dice.dice_third_numbers_panel, dice.dice_fourth_numbers_panel };
                for (int i = 0; i < 4; i++) Assert.Equal(55 - 30 * digits[i], wheels[i].transform.localPosition.y);

                User.points = 150;
                s.Game.Wait(3.1);
                s.Run("call ButtonClick bet");
                Assert.Equal("You don't have enough points!", s.Inform(dice.InformText, dice.InformPanel));
                // TestClick rolls the wheels to the fixed digits 5, 9, 3, 2, which gives target
                // heights -95, -215, -35, -5.
                s.Run("call TestClick");
                var test = new[] { 5, 9, 3, 2 }.Select(d => 55f - 30 * d).ToArray();
                s.Until(() => wheels.Select(w => w.transform.localPosition.y).SequenceEqual(test), 12);
            }
        }

        [Fact]
        public void MinesOpensSafeTilesCashesOutAndLosesOnABomb()
        {
            using (var s = Playing("Mines"))
            {
                var mines = Script<MineScript>();
                var state = s.State;
                s.Run("type textboxpoints 99");
                s.Run("call PlayButtonClick");
                // The minimum check comes first; an over-limit bet is reported as a balance
                // shortfall, not as a maximum-bet message.
                Assert.Equal("You must min. 100 points", s.Inform(mines.InformText, mines.InformPanel));
                s.Run("type textboxpoints 20000");
                s.Run("call PlayButtonClick");
                Assert.Equal("You don't have enough points!", s.Inform(mines.InformText, mines.InformPanel));

                // The 3x option highlights its button green and clears the 1x highlight.
                s.Run("call Button3xClick");
                Assert.Equal(Color.green, mines.Button3x.GetComponent<Button>().image.color);
                Assert.Equal(Color.white, mines.Button1x.GetComponent<Button>().image.color);
                s.Run("type textboxpoints 1000");
                s.Run("call PlayButtonClick");
                // The game is ready once the server has created a round and the cashout button
                // shows the 1000 stake.
                s.Until(() => state.Mines != null && mines.CashoutButtonText.text == "CASHOUT(1000)");
                Assert.True(mines.Button7.GetComponent<Button>().interactable);
                // The server's bomb layout picks the first safe tile among the 25.
                int safe = Enumerable.Range(0, 25).First(i => !state.MineBombs[i]);
                s.Run("call MineButtonClick " + safe);
                s.Until(() => mines.CashoutButtonText.text != "CASHOUT(1000)");
                // After a safe tile is opened, the cashout label shows the round's current value
                // and that tile turns green.
                Assert.Equal("CASHOUT(" + state.Mines.points + ")", mines.CashoutButtonText.text);
                // Tiles are the fields Button0 to Button24, so they are read by reflection.
                var tile = (GameObject)typeof(MineScript).GetField("Button" + safe).GetValue(mines);
                Assert.Equal(Color.green, tile.GetComponent<Button>().image.color);
                int payout = state.Mines.points;
                // Cashing out credits the payout on top of the 9000 left after the stake and
                // resets every opened tile to white and disabled.
                s.Run("call CashoutButtonClick");
                s.Until(() => mines.CashoutButtonText.text == "CASHOUT");
                Assert.Equal((9000 + payout).ToString(), mines.points.text);
                Assert.Equal(Color.white, tile.GetComponent<Button>().image.color);
                Assert.False(tile.GetComponent<Button>().interactable);
                // The play button becomes usable again after the waits; the rejected 20000 bet in
                // between does not block it.
                s.Game.Wait(8.1);
                s.Run("type textboxpoints 20000");
                s.Run("call PlayButtonClick");
                Assert.Equal("You don't have enough points!", s.Inform(mines.InformText, mines.InformPanel));
                s.Game.Wait(10.1);
                Assert.True(mines.PlayButton.GetComponent<Button>().interactable);
                s.Run("type textboxpoints 1000");

                s.Run("call PlayButtonClick");
                s.Until(() => state.Mines != null && mines.CashoutButtonText.text == "CASHOUT(1000)");
                // The layout is copied before the losing click so it can still be compared after
                // the round ends.
                var bombs = state.MineBombs.ToArray();
                int bomb = System.Array.IndexOf(bombs, true);
                s.Run("call MineButtonClick " + bomb);
                s.Until(() => mines.PlayButton.GetComponent<Button>().interactable && mines.CashoutButtonText.text == "CASHOUT" && !mines.CashoutButton.GetComponent<Button>().interactable);
                var fields = Enumerable.Range(0, 25).Select(i => ((GameObject)typeof(MineScript).GetField("Button" + i).GetValue(mines)).GetComponent<Button>());
                // After a loss, every bomb tile is disabled and every safe tile stays enabled.
                Assert.Equal(bombs.Select(b => !b), fields.Select(b => b.interactable));
                // Index 0 is clicked unless it was the bomb just hit, in which case index 1 is
                // clicked.
                s.Run("call MineButtonClick " + (bomb == 0 ? 1 : 0));
                Assert.Equal("You lost, create new game!", s.Inform(mines.InformText, mines.InformPanel));
                s.Run("call CashoutButtonClick");
                Assert.Equal("You lost this round.", s.Inform(mines.InformText, mines.InformPanel));
                // Two 1000 stakes and one payout leave 10000 - 2000 + payout on the server.
                Assert.Equal(8000 + payout, s.ServerPoints);
            }
        }

        [Fact]
        public void ScratchTicketEndsAfterThreeCellsWithTheWholeTicketShown()
        {
            using (var s = Playing("Scratch"))
            {
                var scratch = Script<ScratchScript>();
                var state = s.State;
                // Scratching before buying a ticket is refused, and a 400 balance is too little
                // for a ticket that costs 500 (10000 falls to 9500).
                s.Run("call ButtonClick 3");
                Assert.Equal("You must buy ticket!", s.Inform(scratch.InformText, scratch.InformPanel));
                User.points = 400;
                s.Run("call PlayButtonClick");
                Assert.Equal("You don't have enough points!", s.Inform(scratch.InformText, scratch.InformPanel));
                User.points = 10000;

                s.Run("call PlayButtonClick");
                s.Until(() => scratch.points.text == "9500" && state.Ticket != null);
                // The ticket numbers are copied from server state so that each revealed cell can
                // be checked against them.
                var ticket = state.Ticket.ToArray();
                s.Run("call ButtonClick 0");
                // A scratched cell shows its number on a green panel, while unscratched cells stay
                // empty.
                s.Until(() => scratch.texts[0].text == ticket[0].ToString());
                Assert.Equal(Color.green, scratch.panels[0].GetComponent<Image>().color);
                Assert.Equal("", scratch.texts[1].text);
                s.Run("call ButtonClick 4");
                s.Run("call ButtonClick 8");
                s.Until(() => scratch.won_text.text.Length > 0);
                // The round ends after cells 0, 4 and 8 are scratched, and it wins only if all
                // three numbers are equal.
                bool won = ticket[0] == ticket[4] && ticket[4] == ticket[8];
                Assert.Equal(won ? "You won!" : "You lost!", scratch.won_text.text);
                // When the round ends, the whole ticket is revealed and every scratch button
                // becomes fully transparent.
                Assert.Equal(ticket.Select(n => n.ToString()), scratch.texts.Select(t => t.text));
                Assert.All(scratch.buttons, b => Assert.Equal(0f, b.image.color.a));
                // A win pays the matched number times Scratch.Times, so three 7s give 9500 + 7 *
                // Scratch.Times. A loss leaves 9500.
                int expected = 9500 + (won ? ticket[0] * Scratch.Times : 0);
                Assert.Equal(expected, s.ServerPoints);
                s.Until(() => scratch.points.text == expected.ToString());
            }
        }
    }
}
