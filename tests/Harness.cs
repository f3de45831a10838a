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
                if (server == null) { server = new GameServer(Address) { BetSeconds = 4, PauseSeconds = 7 }; server.Start(); }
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

        /// <summary>Opens a scene from the menu, as its button does.</summary>
        public void Open(string scene)
        {
            Run("call ButtonClick " + scene);
            Until(() => EngineLoop.ActiveScene == scene);
        }

        /// <summary>Escape, back to the scene named.</summary>
        public void Back(string scene = "MenuScene")
        {
            Run("escape");
            Until(() => EngineLoop.ActiveScene == scene);
        }

        /// <summary>Logs in and opens a game from the games list.</summary>
        public static Session Playing(string game, string name = "Tester")
        {
            var s = new Session();
            Environment.SetEnvironmentVariable("PLAY_GAMES_NAME", name + " " + s.Id);
            s.LoggedIn();
            s.Open("GamesMenuScene");
            s.Run("click " + game);
            s.Until(() => EngineLoop.ActiveScene.StartsWith(game));
            s.Game.Wait(0.5);
            return s;
        }

        /// <summary>Waits for the inform panel, reads it and closes it.</summary>
        public string Inform(UnityEngine.UI.Text text, GameObject panel)
        {
            Until(() => panel.activeSelf);
            var said = text.text;
            Run("call InformButton");
            Game.Wait(0.05);
            return said;
        }

        public int ServerPoints { get { lock (Server.Sync) return Server.Find(Id).points; } }
        public GameServer.AccountState State { get { lock (Server.Sync) return Server.State(Server.Find(Id)); } }

        /// <summary>Runs frames until the condition holds; fails after the timeout.</summary>
        public void Until(Func<bool> condition, double seconds = 8)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out at " + Environment.StackTrace.Split('\n').Skip(2).FirstOrDefault() + "; the player printed:\n" + Output);
                Game.Wait(0.02);
            }
        }

        public static T Script<T>() where T : MonoBehaviour { return UnityEngine.Object.FindObjectOfType<T>(); }
        public static UserData User { get { return GlobalControl.Instance.User; } }
        /// <summary>Takes a service off the server stand-in while the action runs, so that its connects fail.</summary>
        public static void WithoutService(string type, Action action)
        {
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            var host = (WebSocketSharp.Server.WebSocketServer)typeof(GameServer).GetField("ws", flags).GetValue(Server);
            host.RemoveWebSocketService("/" + type);
            try { action(); }
            finally
            {
                var create = typeof(GameServer).Assembly.GetType("GameServerStandIn.Services").GetMethod("Create");
                host.AddWebSocketService("/" + type, () => (Service)create.Invoke(null, new object[] { type, Server }));
            }
        }

        /// <summary>Leaves the scene by its profile button and waits for the script's socket to close.
        /// The second of frames first: under Mono the asynchronous close sometimes starts late when frames
        /// run at once after the click.</summary>
        public void LeaveForProfile(MonoBehaviour script)
        {
            Run("call ProfilClick");
            Game.Wait(1);
            Until(() => Socket(script).ReadyState == WebSocketSharp.WebSocketState.Closed);
        }

        public static WebSocketSharp.WebSocket Socket(MonoBehaviour script)
        {
            return (WebSocketSharp.WebSocket)script.GetType().GetField("ws", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(script);
        }

        /// <summary>Closes the sockets that the scene's scripts left open, so that a later test gets none of their messages.</summary>
        public void Dispose()
        {
            foreach (var root in EngineLoop.Roots())
                foreach (var script in root.GetComponentsInChildren<MonoBehaviour>(true))
                    foreach (var f in script.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                        if (f.GetValue(script) is WebSocketSharp.WebSocket ws) ws.Close();
            EngineLoop.Reset();
            EngineLoop.Output = Console.Out;
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
