using System;
using System.IO;
using System.Linq;
using System.Threading;
using GameServerStandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>One player against the server stand-in on 127.0.0.2, with its own account and data folder.</summary>
    public sealed class Session : IDisposable
    {
        public const string Address = "127.0.0.2";
        static GameServer server;
        public static GameServer Server
        {
            get
            {
                if (server == null) { server = new GameServer(Address) { BetSeconds = 4, PauseSeconds = 6 }; server.Start(); }
                return server;
            }
        }

        public readonly string Data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        public readonly string Id = "g-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly StringWriter Output = new StringWriter();
        public Player.Game Game;

        public Session(bool signedIn = true, string email = "tester@example.com")
        {
            Server.ToString();
            Environment.SetEnvironmentVariable("PLAY_GAMES_ID", signedIn ? Id : null);
            Environment.SetEnvironmentVariable("PLAY_GAMES_NAME", "Tester " + Id);
            Environment.SetEnvironmentVariable("PLAY_GAMES_EMAIL", email);
            Environment.SetEnvironmentVariable("PLAY_GAMES_AVATAR_URL", "http://lh3.googleusercontent.com/photo" + Id + "=s96");
        }

        /// <summary>Starts the player at LoginScene, as the program does.</summary>
        public Session Start()
        {
            EngineLoop.Reset();
            GlobalControl.Instance = null;
            GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
            EngineLoop.Output = Output;
            Game = new Player.Game(Address, Data);
            Game.Wait(0.05);
            return this;
        }

        /// <summary>Starts and logs in through LoginScript, ending on MenuScene.</summary>
        public Session LoggedIn()
        {
            Start();
            Run("call ButtonClick");
            Until(() => EngineLoop.ActiveScene == "MenuScene", 12);
            return this;
        }

        public void Run(string command) { Assert.True(Game.Execute(command)); }

        /// <summary>Runs frames until the condition holds; fails after the timeout.</summary>
        public void Until(Func<bool> condition, double seconds = 8)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out; the player printed:\n" + Output);
                Game.Wait(0.02);
            }
        }

        public static T Script<T>() where T : MonoBehaviour { return UnityEngine.Object.FindObjectOfType<T>(); }
        public static UserData User { get { return GlobalControl.Instance.User; } }

        public void Dispose()
        {
            EngineLoop.Reset();
            EngineLoop.Output = Console.Out;
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
