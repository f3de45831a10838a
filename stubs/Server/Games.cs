// The turn games of the server stand-in. Scratch's rule: a ticket costs 500 and holds nine
// numbers, each 100, 200, 500 or 1000 drawn at random. The player uncovers three cells; when the
// three numbers match, the ticket wins ten times that number, else it is lost.
using System;
using System.Linq;

namespace GameServerStandIn
{
    class Coinflip : Service
    {
        public Coinflip(GameServer s) : base(s) { }

        protected override void Handle(UserData msg, UserData account)
        {
            if (msg.prefix != "bet" || (msg.color != "ct" && msg.color != "tt")) { Send("failed"); return; }
            if (!TakeStake(account, msg.points)) return;
            var side = GameServer.Draw(2) == 0 ? "ct" : "tt";
            bool won = side == msg.color;
            if (won) account.points += 2 * msg.points;
            Send(GameServer.Json(new Round { prefix = "end", win_color = side, winner_name = won ? account.name : null, points = won ? 2 * msg.points : 0, hash = GameServer.Hash(side) }));
        }
    }

    class Dice : Service
    {
        public Dice(GameServer s) : base(s) { }

        protected override void Handle(UserData msg, UserData account)
        {
            double chance = msg.multipler;
            if (msg.prefix != "bet" || (msg.color != "under" && msg.color != "over") || chance <= 0 || chance >= 100) { Send("failed"); return; }
            if (!TakeStake(account, msg.points)) return;
            double roll = GameServer.Draw(10000) / 100.0;
            bool won = msg.color == "under" ? roll < chance : roll > 100 - chance;
            int payout = won ? (int)(msg.points * 100 / chance) : 0;
            account.points += payout;
            Send(GameServer.Json(new Round { prefix = "end", won = won, points = payout, crash = roll, hash = GameServer.Hash(roll.ToString()) }));
        }
    }

    class Mines : Service
    {
        public Mines(GameServer s) : base(s) { }

        protected override void Handle(UserData msg, UserData account)
        {
            var state = server.State(account);
            var round = state.Mines;
            if (msg.prefix == "create")
            {
                if (msg.bombs < 1 || msg.bombs > 24) { Send("failed"); return; }
                if (!TakeStake(account, msg.points)) return;
                state.MineBombs = new bool[25];
                foreach (var i in Enumerable.Range(0, 25).OrderBy(i => GameServer.Draw(1000000)).Take(msg.bombs)) state.MineBombs[i] = true;
                state.Mines = new MineRound { prefix = "update", points = msg.points, bombs = msg.bombs, map = Enumerable.Repeat(1, 25).ToArray(), end_bombs = new int[0], hash = GameServer.Hash("mines") };
                Send(GameServer.Json(state.Mines));
            }
            else if (round == null || (msg.prefix == "click" && (msg.click < 0 || msg.click > 24))) Send("failed");
            else if (msg.prefix == "click")
            {
                var bombs = state.MineBombs.Select(b => b ? 1 : 0).ToArray();
                if (state.MineBombs[msg.click])
                {
                    state.Mines = null;
                    Send(GameServer.Json(new MineRound { prefix = "end", lost = true, points = 0, bombs = round.bombs, map = round.map, end_bombs = bombs, hash = round.hash }));
                    return;
                }
                if (round.map[msg.click] == 1)
                {
                    int closed = round.map.Count(m => m == 1);
                    round.points = (int)(round.points * (double)closed / (closed - round.bombs));
                    round.map[msg.click] = 0;
                }
                if (round.map.Count(m => m == 1) > round.bombs) { Send(GameServer.Json(round)); return; }
                state.Mines = null;
                account.points += round.points;
                SendUser(account);
                Send(GameServer.Json(new MineRound { prefix = "end", won = true, points = round.points, bombs = round.bombs, map = round.map, end_bombs = bombs, hash = round.hash }));
            }
            else if (msg.prefix == "cashout")
            {
                state.Mines = null;
                account.points += round.points;
                SendUser(account);
                Send("cashout");
            }
            else Send("failed");
        }
    }

    public class Scratch : Service
    {
        public const int Price = 500, Picks = 3, Times = 10;
        static readonly int[] numbers = { 100, 200, 500, 1000 };
        public Scratch(GameServer s) : base(s) { }

        protected override void Handle(UserData msg, UserData account)
        {
            var state = server.State(account);
            if (msg.prefix == "create")
            {
                if (msg.points != Price) { Send("failed"); return; }
                if (!TakeStake(account, Price)) return;
                state.Ticket = Enumerable.Range(0, 9).Select(i => numbers[GameServer.Draw(numbers.Length)]).ToArray();
                state.Scratch = new ScratchRound { prefix = "update", show_map = new int[9], click_map = new int[9], hash = GameServer.Hash(string.Join(",", state.Ticket)) };
                Send(GameServer.Json(state.Scratch));
                return;
            }
            var round = state.Scratch;
            if (msg.prefix != "click" || round == null || msg.click < 0 || msg.click > 8) { Send("failed"); return; }
            round.click_map[msg.click] = 1;
            round.show_map[msg.click] = state.Ticket[msg.click];
            var picked = Enumerable.Range(0, 9).Where(i => round.click_map[i] == 1).Select(i => state.Ticket[i]).ToList();
            if (picked.Count < Picks) { Send(GameServer.Json(round)); return; }
            state.Scratch = null;
            round.prefix = "end";
            round.show_map = state.Ticket;
            round.won = picked.Distinct().Count() == 1;
            round.lost = !round.won;
            round.won_points = round.won ? picked[0] * Times : 0;
            account.points += round.won_points;
            Send(GameServer.Json(round));
        }
    }
}
