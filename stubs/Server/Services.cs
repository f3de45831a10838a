using System;
using System.Collections.Generic;

namespace GameServerStandIn
{
    static class Services
    {
        public static Service Create(string type, GameServer s)
        {
            switch (type)
            {
                case "Coinflip": return new Coinflip(s);
                case "Dice": return new Dice(s);
                case "Mines": return new Mines(s);
                case "Scratch": return new Scratch(s);
                case "Shop": return new Shop(s);
                case "Inventory": return new Inventory(s);
                case "Free": return new Free(s);
                case "Codes": return new Codes(s);
                case "Reflinks": return new Reflinks(s);
                default: return new TableService(s, s.Table(type));
            }
        }
    }
}
