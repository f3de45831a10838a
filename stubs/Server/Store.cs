using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace GameServerStandIn
{
    /// <summary>Free coins: a reward once every 600 seconds.</summary>
    public class Free : Service
    {
        public const int Reward = 500, Seconds = 600;
        public Free(GameServer s) : base(s) { }

        protected override void Handle(UserData msg, UserData account)
        {
            if (msg.prefix != "free") { Send("failed"); return; }
            if (GameServer.Now() - account.last_time < Seconds) { Send("failed-time"); return; }
            account.points += Reward;
            account.last_time = GameServer.Now();
            SendUser(account);
        }
    }

    /// <summary>Redeem codes from codes.json, once per account, and the avatar choice.</summary>
    class Codes : Service
    {
        public Codes(GameServer s) : base(s) { }

        protected override void Handle(UserData msg, UserData account)
        {
            if (msg.prefix == "bltcode")
            {
                int points;
                var used = server.State(account).UsedCodes;
                if (!server.CodeFile().TryGetValue(msg.bltcode ?? "", out points)) Send("This code doesn't exist.");
                else if (used.Contains(msg.bltcode)) Send("You have already used this code.");
                else
                {
                    used.Add(msg.bltcode);
                    account.points += points;
                    SendUser(account);
                }
            }
            else if (msg.prefix == "change_avatar")
            {
                var names = GameServer.AvatarNames();
                if (msg.click < 0 || msg.click >= names.Length) { Send("failed"); return; }
                account.avatar_url = names[msg.click] + "=s96";
                account.click = msg.click;
                SendUser(account);
            }
            else Send("failed");
        }
    }

    /// <summary>Referral codes: one own code an account, one used code an account.</summary>
    class Reflinks : Service
    {
        public const int Bonus = 500;
        public Reflinks(GameServer s) : base(s) { }

        void SendInfo(Reflink code)
        {
            if (code != null) Send(GameServer.Json(new Reflink { prefix = "inforef", refcode = code.refcode, points = code.points, users = code.users }));
        }

        protected override void Handle(UserData msg, UserData account)
        {
            var own = server.RefCodes.Values.FirstOrDefault(r => r.google_id == account.google_id);
            var code = msg.refcode ?? "";
            switch (msg.prefix)
            {
                case "getinfo":
                    SendUser(account);
                    SendInfo(own);
                    break;
                case "createref":
                    if (own != null) Send("You already have a code.");
                    else if (code.Length < 4 || code.Length > 8 || !code.All(char.IsLetter)) Send("Your code needs to be 4-8 letters");
                    else if (server.RefCodes.ContainsKey(code.ToLowerInvariant()) || GameServer.HasProtocolWord(code)) Send("This code is taken, choose another one.");
                    else
                    {
                        own = new Reflink { refcode = code, google_id = account.google_id };
                        server.RefCodes[code.ToLowerInvariant()] = own;
                        SendInfo(own);
                    }
                    break;
                case "usecode":
                    Reflink used;
                    if (!string.IsNullOrEmpty(account.refcode)) Send("You have already used a code.");
                    else if (!server.RefCodes.TryGetValue(code.ToLowerInvariant(), out used)) Send("No such code.");
                    else if (used == own) Send("You can't use your code");
                    else
                    {
                        account.refcode = used.refcode;
                        account.points += Bonus;
                        used.points += Bonus;
                        used.users++;
                        SendUser(account);
                    }
                    break;
                case "collect":
                    if (own == null) { Send("failed"); return; }
                    account.points += own.points;
                    own.points = 0;
                    SendUser(account);
                    SendInfo(own);
                    break;
                default: Send("failed"); break;
            }
        }
    }

    /// <summary>The shop: items of stock.json, bought with points and play-points once a day. It opens at
    /// 19:00 UTC (8pm GMT+1); time_to_open counts the hours to then.</summary>
    class Shop : Service
    {
        public Shop(GameServer s) : base(s) { }

        protected override void OnOpen()
        {
            lock (server.Sync)
                Send(GameServer.Json(new Items { prefix = "update_items", items = server.Stock(), status = server.ShopStatus, time_to_open = (43 - DateTime.UtcNow.Hour) % 24 }));
        }

        protected override void Handle(UserData msg, UserData account)
        {
            var item = server.Stock().FirstOrDefault(i => i.assetid == msg.assetid);
            if (msg.prefix != "buy_new" || item == null) { Send("failed"); return; }
            if (item.sold) { Send("sold"); return; }
            if (account.points < item.value || account.play_points < item.value || GameServer.Now() - account.last_buy < 86400) { Send("failed"); return; }
            item.sold = true;
            account.points -= item.value;
            account.play_points = 0;
            account.last_buy = GameServer.Now();
            server.State(account).Inventory.Add(new InventoryItem
            {
                skin = item.skin, classid = item.classid, assetid = item.assetid, time = GameServer.Now(),
                hashcode = GameServer.Hash(item.skin).Substring(0, 12)
            });
            Send("successcode");
            SendUser(account);
        }
    }

    /// <summary>The bought items, and trade requests for them.</summary>
    class Inventory : Service
    {
        public Inventory(GameServer s) : base(s) { }

        protected override void Handle(UserData msg, UserData account)
        {
            var items = server.State(account).Inventory;
            if (msg.prefix == "get_inv") Send(GameServer.Json(new InventoryItems { prefix = "items", items = items }));
            else if (msg.prefix != "tradelink") Send("failed");
            else if (items.Any(i => i.hashcode == msg.code))
            {
                account.trade_url = msg.trade_url;
                Send("Trade offer sent to your trade link.");
            }
            else Send("No item has this code.");
        }
    }
}
