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
                default: return new Unavailable(s);
            }
        }
    }

    class Unavailable : Service
    {
        public Unavailable(GameServer s) : base(s) { }
        protected override void Handle(UserData msg, UserData account) { Send("failed"); }
    }

    static class Tables
    {
        public static IEnumerable<IDisposable> Create(GameServer s) { yield break; }
    }
}
