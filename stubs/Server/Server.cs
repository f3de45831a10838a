// Stand-in for the game server: one WebSocket server on ADDRESS:9999 with the Auth service and
// one service per server-list entry, accounts in memory. Replies are JSON of the game's own
// payload classes (src/) or a plain sentence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace GameServerStandIn
{
    public class GameServer
    {
        public const int Port = 9999;
        public const int StartingPoints = 10000;
        public static readonly string[] Types = { "Coinflip", "Crash", "Dice", "Jackpot", "Mines", "Roulette", "Scratch", "Shop", "Inventory", "Free", "Codes", "Reflinks" };

        public readonly object Sync = new object();
        public readonly string Address;
        public string Version = "1.0";
        public string ShopStatus = "open";
        /// <summary>Seconds of the betting window and of the pause after a round's end.</summary>
        public int BetSeconds = 10, PauseSeconds = 8;
        public string DataFolder = AppDomain.CurrentDomain.BaseDirectory;
        readonly Dictionary<string, UserData> accounts = new Dictionary<string, UserData>();
        readonly WebSocketServer ws;
        readonly Dictionary<string, Table> tables = new Dictionary<string, Table>();
        public Table Table(string type) { return tables[type]; }

        public GameServer(string address)
        {
            Address = address;
            var ip = IPAddress.Parse(address);
            try { ws = new WebSocketServer(ip, Port); }
            catch (ArgumentException) when (IPAddress.IsLoopback(ip))
            {
                // websocket-sharp takes only 127.0.0.1 of the loopback addresses: it is given that
                // one, then its listener is pointed at the address asked for.
                ws = new WebSocketServer(IPAddress.Loopback, Port);
                var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                typeof(WebSocketServer).GetField("_address", flags).SetValue(ws, ip);
                typeof(WebSocketServer).GetField("_listener", flags).SetValue(ws, new System.Net.Sockets.TcpListener(ip, Port));
            }
            ws.Log.Output = (data, file) => { };
        }

        public void Start()
        {
            ws.AddWebSocketService("/Auth", () => new Auth(this));
            foreach (var type in Types)
                ws.AddWebSocketService("/" + type, () => Services.Create(type, this));
            ws.Start();
            tables["Crash"] = new CrashTable(this);
            tables["Roulette"] = new RouletteTable(this);
            tables["Jackpot"] = new JackpotTable(this);
        }

        public void Stop()
        {
            foreach (var t in tables.Values) t.Dispose();
            ws.Stop();
        }

        internal WebSocketSessionManager Sessions(string type) { return ws.WebSocketServices["/" + type].Sessions; }

        public static int Now() { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

        public UserData Find(string googleId)
        {
            UserData a;
            return googleId != null && accounts.TryGetValue(googleId, out a) ? a : null;
        }

        internal UserData Login(UserData msg)
        {
            var a = Find(msg.google_id);
            if (a == null)
            {
                a = new UserData
                {
                    id = accounts.Count + 1, google_id = msg.google_id, device_id = msg.device_id, name = msg.name,
                    email = msg.email, avatar_url = msg.avatar_url, points = StartingPoints
                };
                accounts[msg.google_id] = a;
            }
            return a;
        }

        /// <summary>What the server keeps of an account beside its UserData.</summary>
        public class AccountState
        {
            public readonly List<InventoryItem> Inventory = new List<InventoryItem>();
            public readonly HashSet<string> UsedCodes = new HashSet<string>();
            public MineRound Mines;
            public bool[] MineBombs;
            public ScratchRound Scratch;
            public int[] Ticket;
        }
        readonly Dictionary<string, AccountState> states = new Dictionary<string, AccountState>();
        public AccountState State(UserData account)
        {
            AccountState s;
            if (!states.TryGetValue(account.google_id, out s)) states[account.google_id] = s = new AccountState();
            return s;
        }

        public readonly Dictionary<string, Reflink> RefCodes = new Dictionary<string, Reflink>();
        List<Item> stock;
        Dictionary<string, int> codes;
        public List<Item> Stock() { return stock ?? (stock = JsonConvert.DeserializeObject<List<Item>>(File.ReadAllText(Path.Combine(DataFolder, "stock.json")))); }
        public Dictionary<string, int> CodeFile() { return codes ?? (codes = JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(Path.Combine(DataFolder, "codes.json")))); }

        /// <summary>The avatars' names, in the order of the game's avatar sprites.</summary>
        public static string[] AvatarNames()
        {
            return Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "avatars"))
                .Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        /// <summary>The words the game's scripts look for in a reply; no other value may hold one.</summary>
        static readonly string[] words = { "get", "update", "end", "start", "confirm", "items", "servers", "inforef", "cashout", "sold", "successcode", "failed" };
        public static bool HasProtocolWord(string text) { return words.Any(w => text.ToLowerInvariant().Contains(w)); }

        internal string ServerListJson()
        {
            var list = new ServerList
            {
                servers = Types.Select(t => new ServerData(t, t, Address + ":" + Port + "/" + t)).ToList(),
                version = Version, delay = 2
            };
            return JsonConvert.SerializeObject(list);
        }

        public static string Json(object o) { return JsonConvert.SerializeObject(o); }

        public static string UserJson(UserData a) { return Json(new UserData(a) { prefix = "get" }); }

        static readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();

        /// <summary>A number from 0 up to, not including, max.</summary>
        public static int Draw(int max)
        {
            var b = new byte[4];
            rng.GetBytes(b);
            return (int)(BitConverter.ToUInt32(b, 0) % (uint)max);
        }

        public static string Hash(string outcome)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(outcome + ":" + Draw(int.MaxValue)))).Replace("-", "").ToLowerInvariant();
        }
    }

    /// <summary>A service: reads each message as UserData, finds its account, and answers.</summary>
    public abstract class Service : WebSocketBehavior
    {
        protected readonly GameServer server;
        protected Service(GameServer server) { this.server = server; }

        protected override void OnMessage(MessageEventArgs e)
        {
            UserData msg = null;
            try { msg = JsonConvert.DeserializeObject<UserData>(e.Data); }
            catch (JsonException) { }
            lock (server.Sync)
            {
                if (msg == null || msg.prefix == null) { Send("failed"); return; }
                if (msg.prefix == "login") { Handle(msg, null); return; }
                var account = server.Find(msg.google_id);
                if (account == null) Send("failed");
                else Handle(msg, account);
            }
        }

        protected abstract void Handle(UserData msg, UserData account);

        protected void SendUser(UserData account) { Send(GameServer.UserJson(account)); }

        /// <summary>Takes an accepted stake from the balance into play_points and sends the account.</summary>
        protected bool TakeStake(UserData account, int stake)
        {
            if (stake <= 0 || stake > account.points) { Send("failed"); return false; }
            account.points -= stake;
            account.play_points += stake;
            SendUser(account);
            return true;
        }
    }

    class Auth : Service
    {
        public Auth(GameServer s) : base(s) { }

        protected override void Handle(UserData msg, UserData account)
        {
            if (msg.prefix != "login" || string.IsNullOrEmpty(msg.google_id)) { Send("failed"); return; }
            var a = server.Login(msg);
            Send(server.ServerListJson());
            SendUser(a);
        }
    }
}
