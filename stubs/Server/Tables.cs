// The round games of the server stand-in: Crash, Roulette and Jackpot run rounds for everyone on a
// timer: a betting window opened by `start`, then `end`, then a pause for the animation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GameServerStandIn
{
    public abstract class Table : IDisposable
    {
        protected readonly GameServer server;
        readonly string type;
        readonly Thread thread;
        volatile bool stopped;
        DateTime closes = DateTime.MinValue;
        protected readonly List<Tuple<UserData, UserData>> bets = new List<Tuple<UserData, UserData>>();

        protected Table(GameServer server, string type)
        {
            this.server = server;
            this.type = type;
            thread = new Thread(Run) { IsBackground = true, Name = type };
            thread.Start();
        }

        public bool Open { get { return DateTime.UtcNow < closes; } }
        protected int SecondsLeft { get { return Math.Max(0, (int)Math.Ceiling((closes - DateTime.UtcNow).TotalSeconds)); } }

        void Run()
        {
            while (!stopped)
            {
                lock (server.Sync)
                {
                    bets.Clear();
                    closes = DateTime.UtcNow.AddSeconds(server.BetSeconds);
                    Broadcast(StartRound());
                }
                Sleep(server.BetSeconds);
                lock (server.Sync)
                {
                    closes = DateTime.MinValue;
                    var end = EndRound();
                    if (end != null) Broadcast(end);
                }
                Sleep(server.PauseSeconds);
            }
        }

        void Sleep(int seconds) { for (int i = 0; i < seconds * 10 && !stopped; i++) Thread.Sleep(100); }

        protected void Broadcast(Round round)
        {
            try { server.Sessions(type).Broadcast(GameServer.Json(round)); }
            catch (Exception e) when (e is InvalidOperationException || e is ArgumentException) { }
        }

        /// <summary>The `start` message, for everyone at the opening and for a client that joins while betting is open.</summary>
        public virtual Round StartRound() { return new Round { prefix = "start", seconds = SecondsLeft, max_seconds = server.BetSeconds }; }

        /// <summary>Takes a bet while betting is open: the stake, then `confirm`; false when the table refuses it.</summary>
        internal bool Bet(TableService service, UserData msg, UserData account)
        {
            if (!Accepts(msg, account)) return false;
            if (!service.Stake(account, msg.points)) return true;
            bets.Add(Tuple.Create(account, msg));
            service.Reply(GameServer.Json(Confirm(msg)));
            BetTaken();
            return true;
        }

        protected virtual bool Accepts(UserData msg, UserData account) { return true; }
        protected abstract Confirm Confirm(UserData msg);
        /// <summary>What everyone is told after a bet.</summary>
        protected virtual void BetTaken() { }
        protected abstract Round EndRound();

        public void Dispose() { stopped = true; }
    }

    /// <summary>The service of a round game: sends `start` on joining while betting is open, and takes bets.</summary>
    class TableService : Service
    {
        readonly Table table;
        public TableService(GameServer s, Table table) : base(s) { this.table = table; }

        protected override void OnOpen()
        {
            lock (server.Sync) if (table.Open) Send(GameServer.Json(table.StartRound()));
        }

        protected override void Handle(UserData msg, UserData account)
        {
            if (msg.prefix != "bet" || !table.Open || !table.Bet(this, msg, account)) Send("failed");
        }

        public void Reply(string text) { Send(text); }
        public bool Stake(UserData account, int points) { return TakeStake(account, points); }
    }

    class CrashTable : Table
    {
        public CrashTable(GameServer s) : base(s, "Crash") { }

        protected override bool Accepts(UserData msg, UserData account) { return msg.multipler > 1 && !bets.Any(b => b.Item1 == account); }
        protected override Confirm Confirm(UserData msg) { return new Confirm { prefix = "confirm", points = msg.points, multipler = msg.multipler }; }

        protected override Round EndRound()
        {
            // 1% of rounds crash at 1.00x; otherwise the crash point falls as 0.99 / (1 - u).
            double u = GameServer.Draw(1000000) / 1000000.0;
            double crash = Math.Max(1.0, Math.Floor(99.0 / (1 - u)) / 100.0);
            foreach (var b in bets.Where(b => b.Item2.multipler <= crash)) b.Item1.points += (int)(b.Item2.points * b.Item2.multipler);
            return new Round { prefix = "end", crash = crash, hash = GameServer.Hash(crash.ToString()) };
        }
    }

    class RouletteTable : Table
    {
        public RouletteTable(GameServer s) : base(s, "Roulette") { }

        int Total(string color) { return bets.Where(b => b.Item2.color == color).Sum(b => b.Item2.points); }

        protected override bool Accepts(UserData msg, UserData account) { return msg.color == "red" || msg.color == "green" || msg.color == "black"; }
        protected override Confirm Confirm(UserData msg) { return new Confirm { prefix = "confirm", color = msg.color, points = msg.points }; }
        protected override void BetTaken() { Broadcast(new Round { prefix = "update", points_red = Total("red"), points_green = Total("green"), points_black = Total("black") }); }

        protected override Round EndRound()
        {
            int number = GameServer.Draw(15);
            string color = number == 0 ? "green" : number <= 7 ? "red" : "black";
            foreach (var b in bets.Where(b => b.Item2.color == color)) b.Item1.points += b.Item2.points * (color == "green" ? 14 : 2);
            return new Round { prefix = "end", win_number = number, win_color = color, hash = GameServer.Hash(number.ToString()) };
        }
    }

    class JackpotTable : Table
    {
        public JackpotTable(GameServer s) : base(s, "Jackpot") { }

        int Pot { get { return bets.Sum(b => b.Item2.points); } }
        int Players { get { return bets.Select(b => b.Item1).Distinct().Count(); } }

        public override Round StartRound()
        {
            var round = base.StartRound();
            round.points = Pot;
            round.players = Players;
            return round;
        }

        protected override Confirm Confirm(UserData msg) { return new Confirm { prefix = "confirm", points = msg.points }; }
        protected override void BetTaken() { Broadcast(new Round { prefix = "update", points = Pot, players = Players }); }

        /// <summary>The winner is drawn in proportion to stakes; a round with no bet has no end.</summary>
        protected override Round EndRound()
        {
            int pot = Pot;
            if (pot == 0) return null;
            double ticket = GameServer.Draw(pot * 100) / 100.0;
            var stakes = bets.GroupBy(b => b.Item1).Select(g => Tuple.Create(g.Key, g.Sum(b => b.Item2.points))).ToList();
            double from = 0;
            var winner = stakes.Last().Item1;
            foreach (var st in stakes)
            {
                if (ticket < from + st.Item2) { winner = st.Item1; break; }
                from += st.Item2;
            }
            winner.points += pot;
            var avatars = stakes.Select(st => new Avatar { url = st.Item1.avatar_url, nums = Math.Max(1, st.Item2 * 10 / pot) }).ToList();
            avatars.Add(new Avatar { url = winner.avatar_url, nums = 1 });
            return new Round
            {
                prefix = "end", points = pot, players = stakes.Count, winner_name = winner.name, winner_device_id = winner.device_id,
                ticket = ticket, avatars = avatars, hash = GameServer.Hash(ticket.ToString())
            };
        }
    }
}
