using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Session;

namespace Tests
{
    public class ShopTests
    {
        /// <summary>Play-points come from stakes; the test gives them to the account on both sides.</summary>
        static void GivePlayPoints(Session s, int points)
        {
            // The server copy is written under Sync, like every other change to server state here;
            // the client copy is set directly so the shop sees the same number.
            lock (Server.Sync) Server.Find(s.Id).play_points = points;
            User.play_points = points;
        }

        [Fact]
        public void ShopListsItemsAndBuysOnlyWhenEveryRulePasses()
        {
            using (var s = new Session().LoggedIn())
            {
                System.Collections.Generic.List<Item> stock;
                // The stock is copied and then emptied under the lock, and re-added in finally, so
                // the empty-shop case can be shown without losing items for the rest of the test.
                lock (Server.Sync) { stock = Server.Stock().ToList(); Server.Stock().Clear(); }
                try
                {
                    s.Open("ShopScene");
                    var none = Script<ShopScript>();
                    // An empty shop reports no items but still hides its loading panel and reads
                    // OPEN.
                    Assert.StartsWith("No items available.", s.Inform(none.InformText, none.InformPanel));
                    Assert.False(none.loadingpanel.activeSelf);
                    Assert.Equal("OPEN", none.counter.text);
                    s.Back();
                }
                finally { lock (Server.Sync) Server.Stock().AddRange(stock); }

                // A closed shop still lists its items, with the counter in red, but refuses the
                // purchase; finally reopens it.
                Server.ShopStatus = "closed";
                try
                {
                    s.Open("ShopScene");
                    var shop = Script<ShopScript>();
                    // More than one child under the template's parent means at least one item
                    // button has been built.
                    s.Until(() => shop.ShopBtn.transform.parent.childCount > 1);
                    s.Game.Wait(0.1);
                    Assert.Equal("CLOSED", shop.counter.text);
                    Assert.Equal(Color.red, shop.counter.color);
                    s.Run("click Glock-18 | Water Elemental");
                    Assert.True(shop.SkinPanel.activeSelf);
                    Assert.Equal("3000", shop.PointsTextBox.text);
                    s.Run("call GetButton");
                    Assert.StartsWith("Shop is currently closed.", s.Inform(shop.InformText, shop.InformPanel));
                    s.Back();
                }
                finally { Server.ShopStatus = "open"; }

                s.Open("ShopScene");
                var open = Script<ShopScript>();
                s.Until(() => open.ShopBtn.transform.parent.childCount > 1);
                var listed = open.ShopBtn.transform.parent.gameObject.GetComponentsInChildren<ShopButton>(false).Select(b => b.DownButtonText.text).ToArray();
                // Prices are listed highest first, and the Glock at 3000 comes last.
                Assert.Equal(new[] { "900000", "25000", "9000", "5000", "3000" }, listed);
                s.Game.Wait(0.1);
                Assert.Equal("OPEN", open.counter.text);
                // Closing the socket and waiting for the script to reconnect checks that the
                // reloaded list replaces the old one: there are still 5 buttons, not 10.
                Socket(open).Close();
                s.Until(() => Socket(open).ReadyState == WebSocketSharp.WebSocketState.Open);
                s.Game.Wait(0.5);
                Assert.Equal(5, open.ShopBtn.transform.parent.gameObject.GetComponentsInChildren<ShopButton>(false).Length);

                s.Run("click Glock-18 | Water Elemental");
                s.Run("call GetButton");
                // With no play-points the 3000 item is refused, and the message shows have/price.
                Assert.Equal("Your play-points must be higher than skin value(0/3000)", s.Inform(open.InformText, open.InformPanel));
                GivePlayPoints(s, 3000);
                s.Run("call GetButton");
                Assert.StartsWith("Successfully purchased item", s.Inform(open.InformText, open.InformPanel));
                Assert.Equal(Color.green, open.InformText.color);
                // The purchase takes 3000 from the balance: 10000 − 3000 = 7000.
                s.Until(() => open.points.text == "7000");

                // With enough play-points for the 900000 item, the remaining refusals come from
                // the other rules in order: the 24-hour wait after the Glock purchase, then the
                // 7000 balance against 900000, then the Glock already being sold.
                GivePlayPoints(s, 900000);
                s.Run("call CloseRoom");
                s.Run("click M4A4 | Howl");
                s.Game.Wait(1.1);
                s.Run("call GetButton");
                Assert.Equal("You have to wait 24 hours to buy next item", s.Inform(open.InformText, open.InformPanel));
                // Resetting last_buy on the client lets the next attempt get past the wait and
                // reach the points check.
                User.last_buy = 0;
                s.Game.Wait(0.1);
                s.Run("call GetButton");
                Assert.Equal("You don't have enough points", s.Inform(open.InformText, open.InformPanel));
                s.Run("click Glock-18 | Water Elemental");
                s.Run("call GetButton");
                Assert.Equal("This item is sold.", s.Inform(open.InformText, open.InformPanel));
                s.Back();
            }
        }

        [Fact]
        public void InventoryListsBoughtItemsAndSendsTradeRequests()
        {
            using (var s = new Session().LoggedIn())
            {
                s.Open("InventoryScene");
                var empty = Script<InventoryScript>();
                // An empty inventory is reported on opening the scene.
                Assert.Equal("No items in inventory, you need to buy something!", s.Inform(empty.InformText, empty.InformPanel));
                s.Back();

                // The item is placed straight into the account's inventory under the lock; its
                // hashcode is what clicking the item copies into skincode.
                lock (Server.Sync) s.State.Inventory.Add(new InventoryItem { skin = "Test Knife", classid = "1", assetid = 9, hashcode = "c0de42" });
                s.Open("InventoryScene");
                var inv = Script<InventoryScript>();
                s.Until(() => inv.ShopBtn.transform.parent.childCount > 1);
                s.Run("call InformButton");
                s.Run("call SendClick");
                Assert.Equal("You need to fill tradelink and skincode", s.Inform(inv.InformText, inv.InformPanel));
                s.Run("click Test Knife");
                Assert.Equal("c0de42\nThe code has been copied into the textbox", s.Inform(inv.InformText, inv.InformPanel));
                Assert.Equal("c0de42", inv.skincode.GetComponent<InputField>().text);
                s.Run("type tradelink https://trade.example/new");
                s.Run("call SendClick");
                // The tradelink is rejected until it contains both partner and token.
                Assert.Equal("Tradelink must contain partner&token", s.Inform(inv.InformText, inv.InformPanel));
                s.Run("type tradelink https://trade.example/new?partner=1&token=x");
                // With the Inventory service removed, the send must fail with No connection. and
                // leave the send button usable for another try.
                WithoutService("Inventory", () =>
                {
                    Socket(inv).Close();
                    s.Game.Wait(0.5);
                    s.Run("call SendClick");
                    s.Game.Wait(0.05);
                    Assert.Equal("No connection.", inv.InformText.text);
                    Assert.True(inv.button.GetComponent<Button>().interactable);
                    s.Run("call InformButton");
                });
                s.Back();
                // Reopening the scene makes a fresh script whose socket connects to the restored
                // service, so the send can succeed.
                s.Open("InventoryScene");
                inv = Script<InventoryScript>();
                s.Until(() => inv.ShopBtn.transform.parent.childCount > 1);
                s.Run("call InformButton");
                s.Run("click Test Knife");
                s.Run("call InformButton");
                s.Run("call SendClick");
                Assert.Equal("Trade offer sent to your trade link.", s.Inform(inv.InformText, inv.InformPanel));
                // A successful send saves tradelink.blt, and the next opening of the scene fills
                // the field from that file.
                Assert.True(File.Exists(Path.Combine(s.Data, "tradelink.blt")));
                s.Back();
                s.Open("InventoryScene");
                Assert.Equal("https://trade.example/new?partner=1&token=x", Script<InventoryScript>().tradelink.GetComponent<InputField>().text);
            }
        }

        [Fact]
        public void CodesAddPointsOnceAndReportTheRest()
        {
            using (var s = new Session().LoggedIn())
            {
                s.Open("CodesScene");
                var codes = Script<CodesScript>();
                s.Game.Wait(0.5);
                // Submitting an empty code does nothing: no panel appears within half a second.
                s.Run("call CodeButton_Click");
                s.Game.Wait(0.5);
                Assert.False(codes.InformPanel.activeSelf);
                s.Run("type textboxpoints WELCOME");
                s.Run("call CodeButton_Click");
                // WELCOME adds 1000 once: 10000 → 11000; using it again and using an unknown code
                // are both reported.
                s.Until(() => codes.points.text == "11000");
                s.Run("call CodeButton_Click");
                Assert.Equal("You have already used this code.", s.Inform(codes.InformText, codes.InformPanel));
                s.Run("type textboxpoints NOPE");
                s.Run("call CodeButton_Click");
                Assert.Equal("This code doesn't exist.", s.Inform(codes.InformText, codes.InformPanel));
            }
        }

        [Fact]
        public void ReferralCodesAreCreatedUsedAndCollected()
        {
            using (var s = new Session().LoggedIn())
            {
                // The foreign code comes from the session id, so each run gets its own. Digits 0
                // and 1 become x and y, other digits are dropped, and the result is padded with q
                // to 4 characters; for example, id g-0a1b2c3d gives 0a1b2 → oxayb2 → oxayb.
                var other = "o" + s.Id.Substring(2, 5).Replace("0", "x").Replace("1", "y");
                other = new string(other.Where(char.IsLetter).ToArray()).PadRight(4, 'q');
                // The code is stored under its lowercase key and owned by another google id, so it
                // is taken, and using it is allowed.
                lock (Server.Sync) Server.RefCodes[other.ToLowerInvariant()] = new Reflink { refcode = other, google_id = "someone-else" };
                s.Open("ReflinksScene");
                var refs = Script<ReflinksScript>();
                s.Game.Wait(1.5);
                s.Run("type textboxcreate abc");
                s.Run("call CreateButton_Click");
                // Three letters are under the 4-8 limit; the first four letters of the foreign
                // code plus mine make 8, which fits.
                Assert.Equal("Your code needs to be a length of 4-8", s.Inform(refs.InformText, refs.InformPanel));
                s.Run("type textboxcreate " + other);
                s.Run("call CreateButton_Click");
                Assert.Equal("This code is taken, choose another one.", s.Inform(refs.InformText, refs.InformPanel));
                var mine = other.Substring(0, 4) + "mine";
                s.Run("type textboxcreate " + mine);
                s.Run("call CreateButton_Click");
                s.Until(() => refs.refcodetext.text == mine);
                Assert.False(refs.CreatePanel.activeSelf);

                s.Run("type textboxuse " + mine);
                s.Run("call UseButton_Click");
                // Using your own code is refused; using the foreign one adds 500, 10000 → 10500,
                // and hides the use panel.
                Assert.Equal("You can't use your code", s.Inform(refs.InformText, refs.InformPanel));
                s.Run("type textboxuse " + other);
                s.Run("call UseButton_Click");
                s.Until(() => refs.points.text == "10500");
                Assert.False(refs.UsePanel.activeSelf);
                Assert.Equal(other, refs.usedrefcodetext.text);

                s.Run("call CollectButton_Click");
                Assert.Equal("No points", s.Inform(refs.InformText, refs.InformPanel));
                // The 300 referral points are set on the server under the code's lowercase key,
                // and the scene is reopened to load them.
                lock (Server.Sync) Server.RefCodes[mine.ToLowerInvariant()].points = 300;
                s.Back();
                s.Open("ReflinksScene");
                var again = Script<ReflinksScript>();
                s.Until(() => again.refpointstext.text == "300");
                Assert.Equal(other, again.usedrefcodetext.text);
                s.Run("call CollectButton_Click");
                s.Until(() => again.refpointstext.text == "0");
                // Collecting adds the 300: 10500 + 300 = 10800, and the shown referral points drop
                // to 0.
                Assert.Equal(10800, User.points);

                var gets = other.Substring(0, 4) + "gets";
                // The same Reflink object is stored under a new key and renamed, so the account's
                // code must show under the new name while the points stay at 10800.
                lock (Server.Sync) { Server.RefCodes[gets] = Server.RefCodes[mine.ToLowerInvariant()]; Server.RefCodes[gets].refcode = gets; }
                s.Back();
                s.Open("ReflinksScene");
                var renamed = Script<ReflinksScript>();
                s.Until(() => renamed.refcodetext.text == gets);
                Assert.Equal(10800, User.points);
                // Leaving by the profile button closes this script's socket before the session is
                // disposed.
                s.LeaveForProfile(renamed);
            }
        }
    }
}
