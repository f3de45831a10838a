// The start: does Unity's part for the game's scripts. It builds each scene on load, runs the
// frames in real time, takes the player's commands on standard input and prints what the screen
// would show. Usage: Player.exe [--server ADDRESS] [--data FOLDER] [--version VERSION]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Keeps no state of its own: each command acts on the static EngineLoop and finds the loaded
    /// scene's scripts and fields by reflection. So a command always sees whatever scene is loaded
    /// at that moment.
    /// </summary>
    public class Game
    {
        /// <summary>
        /// The order matters here. Scenes.Fill copies ServerAddress into server_ip fields when a
        /// scene is built, so the address must be set before LoadNow. The folder is created before
        /// GetFullPath, so persistentDataPath names a folder that already exists when the login
        /// scene loads.
        /// </summary>
        public Game(string server, string data)
        {
            Scenes.ServerAddress = server;
            Directory.CreateDirectory(data);
            Application.persistentDataPath = Path.GetFullPath(data);
            Scenes.Register();
            EngineLoop.LoadNow("LoginScene");
        }

        /// <summary>Runs the frames in real time for that many seconds.</summary>
        public void Wait(double seconds)
        {
            // A do-while, so at least one frame runs even for zero or negative seconds; Main
            // relies on this with 0.001. The 15 ms sleep caps the rate at about 66 frames a
            // second.
            var until = DateTime.UtcNow.AddSeconds(seconds);
            do { EngineLoop.Frame(); Thread.Sleep(15); }
            while (DateTime.UtcNow < until && !EngineLoop.QuitRequested);
        }

        static bool IsScript(MonoBehaviour mb) { return mb.GetType().Assembly == typeof(LoginScript).Assembly; }

        /// <summary>The components of the active objects of the scene.</summary>
        static IEnumerable<T> Active<T>()
        {
            // Passing false skips inactive objects and everything under them. Scripts and buttons
            // on hidden panels stay out of reach until a script activates them.
            return EngineLoop.Roots().SelectMany(r => r.GetComponentsInChildren<T>(false));
        }

        static MonoBehaviour[] Scripts() { return Active<MonoBehaviour>().Where(IsScript).ToArray(); }

        /// <summary>Runs one command line; false when it ends the player.</summary>
        public bool Execute(string line)
        {
            // The line splits at its first space into verb and rest, then rest splits again into a
            // first word and the remainder. So "type nameInput Ann Lee" gives field nameInput and
            // text "Ann Lee", spaces kept; click takes the whole rest as its label.
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var verb = parts[0];
            var rest = parts.Length > 1 ? parts[1] : "";
            var words = rest.Split(new[] { ' ' }, 2);
            switch (verb)
            {
                case "": return true;
                case "call": Call(words[0], words.Length > 1 ? words[1] : null); return true;
                case "click": Click(rest); return true;
                case "type": Field<InputField>(words[0], f => f.text = words.Length > 1 ? words[1] : ""); return true;
                case "slide": Field<Slider>(words[0], s => s.value = float.Parse(words[1], CultureInfo.InvariantCulture)); return true;
                case "escape": EngineLoop.PressKey(KeyCode.Escape); Wait(0.05); return true;
                case "wait": Wait(double.Parse(rest, CultureInfo.InvariantCulture)); return true;
                case "show": Show(); return true;
                case "quit": return false;
                default: EngineLoop.Log("unknown command: " + verb); return true;
            }
        }

        /// <summary>
        /// Only the first script, in the order Scripts yields them, with a public instance method
        /// of that name and arity is called. With no argument a zero-parameter method is wanted;
        /// with one, a one-parameter method whose text goes through Convert.ChangeType, so "call
        /// Bet 25" passes 25 to an int parameter.
        /// </summary>
        void Call(string method, string arg)
        {
            foreach (var script in Scripts())
            {
                var m = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (arg == null ? 0 : 1));
                if (m == null) continue;
                var args = arg == null ? null : new[] { Convert.ChangeType(arg, m.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
                EngineLoop.Guard(() => m.Invoke(script, args));
                return;
            }
            EngineLoop.Log("no method " + method + " in this scene");
        }

        /// <summary>
        /// Picks the first active, interactable button with any Text among its descendants,
        /// inactive ones included, that equals the label exactly. onClick runs at once without a
        /// frame, so anything the listeners leave to later frames shows only after the next wait.
        /// </summary>
        void Click(string label)
        {
            var button = Active<Button>()
                .FirstOrDefault(b => b.interactable
                    && b.gameObject.GetComponentsInChildren<Component>(true).OfType<Text>().Any(t => t.text == label));
            if (button == null) EngineLoop.Log("no button reads " + label);
            else button.onClick.Invoke();
        }

        /// <summary>
        /// A field, public or private, is looked up by name on each script in turn. It may hold the
        /// T itself or a GameObject carrying a T, as Scenes fills fields with objects; a script
        /// whose field holds neither is passed over.
        /// </summary>
        void Field<T>(string name, Action<T> set) where T : Component
        {
            foreach (var script in Scripts())
            {
                var f = script.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f == null) continue;
                var v = f.GetValue(script);
                var target = v as T ?? (v as GameObject)?.GetComponent<T>();
                if (target != null) { EngineLoop.Guard(() => set(target)); return; }
            }
            EngineLoop.Log("no field " + name + " in this scene");
        }

        /// <summary>Prints every active object that shows something.</summary>
        public static void Show()
        {
            EngineLoop.Log("--- " + EngineLoop.ActiveScene);
            foreach (var root in EngineLoop.Roots()) Show(root.transform, "");
            EngineLoop.Log("---");
        }

        static void Show(Transform t, string path)
        {
            var go = t.gameObject;
            if (!go.activeInHierarchy) return;
            path = path.Length == 0 ? go.name : path + "/" + go.name;
            string Colour(Color c) { return c == Color.white ? "" : " (" + c + ")"; }
            // Every object has a Transform, so one component means an empty panel, which would
            // otherwise print no line at all.
            if (go.name.ToLowerInvariant().Contains("panel") && go.GetComponents<Component>().Length == 1) EngineLoop.Log(path + ": [panel]");
            foreach (var c in go.GetComponents<Component>())
            {
                if (c is Text text && !string.IsNullOrEmpty(text.text)) EngineLoop.Log(path + ": \"" + text.text + "\"" + Colour(text.color));
                else if (c is Button b) EngineLoop.Log(path + ": [button" + (b.interactable ? "" : ", not interactable") + "]" + (b.image != null ? Colour(b.image.color) + (b.image.sprite != null ? " " + b.image.sprite.name : "") : ""));
                else if (c is InputField input) EngineLoop.Log(path + ": [input] \"" + input.text + "\"");
                else if (c is Slider slider) EngineLoop.Log(path + ": [slider] " + slider.value.ToString("0.00", CultureInfo.InvariantCulture));
                else if (c is Image img && go.GetComponent<Button>() == null && (img.sprite != null || img.fillAmount < 1f || img.color != Color.white || !img.enabled))
                    EngineLoop.Log(path + ": [image" + (img.enabled ? "" : ", hidden") + "]" + (img.sprite != null ? " " + img.sprite.name : "")
                        + (img.fillAmount < 1f ? " fill " + img.fillAmount.ToString("0.00", CultureInfo.InvariantCulture) : "") + Colour(img.color));
            }
            var children = Enumerable.Range(0, t.childCount).Select(t.GetChild).ToList();
            // More than eight children, each with children or an Image and none a Button, print as
            // one list line. The line gives the child count, then the first non-empty text of each
            // active child, or "-" where there is none. With 10 children, 2 of them inactive, it
            // reads "10 items:" followed by 8 words.
            if (children.Count > 8 && children.All(c => c.childCount > 0 || c.gameObject.GetComponent<Image>() != null) && !children.Any(c => c.gameObject.GetComponent<Button>() != null))
            {
                var texts = children.Where(c => c.gameObject.activeInHierarchy).Select(c => c.gameObject.GetComponentsInChildren<Text>(false).FirstOrDefault(x => !string.IsNullOrEmpty(x.text))?.text ?? "-");
                var at = t.localPosition;
                EngineLoop.Log(path + "/" + children.Count + " items: " + string.Join(" ", texts)
                    + (at.x != 0 || at.y != 0 ? " (at " + at + ")" : ""));
            }
            else foreach (var child in children) Show(child, path);
        }

        static int Main(string[] args)
        {
            string server = "127.0.0.1", data = "data";
            // Options come in pairs. An unknown option is skipped along with its value, and a last
            // option with no value is ignored.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--server") server = args[i + 1];
                else if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--version") Application.version = args[i + 1];
            }
            var lines = new BlockingCollection<string>();
            // Console.ReadLine blocks, so a background thread reads input while the main thread
            // keeps running frames. When input ends it queues quit, so piped commands end the
            // player.
            new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.Add("quit"); }) { IsBackground = true }.Start();
            var game = new Game(server, data);
            // Each turn runs one frame, then takes at most one command, so lines that arrive
            // together run a frame apart. Each line is echoed with "> " so the log shows which
            // command led to which output.
            while (!EngineLoop.QuitRequested)
            {
                game.Wait(0.001);
                string line;
                if (lines.TryTake(out line))
                {
                    EngineLoop.Log("> " + line);
                    if (!game.Execute(line)) break;
                }
            }
            // Output is flushed before Environment.Exit so the last lines reach standard output;
            // Exit also ends the process even if other foreground threads are still running.
            Console.Out.Flush();
            Environment.Exit(0);
            return 0;
        }
    }
}
