// The scenes: what Unity's scene files would hold. Each builder puts the scene's scripts on a root
// object and fills every field that they read with an object named after the field, carrying
// what the script looks up on it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TalroDor.Ads;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Builds scenes by reflection. Each script's serialized fields are filled with new objects,
    /// placed under the root or, per the parents table, under an object made earlier. Components
    /// are chosen by each field's type and name.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Read by Fill for any string field named server_ip, so it must be set before a scene
        /// loads.
        /// </summary>
        public static string ServerAddress = "127.0.0.1";

        /// <summary>Fields shown inside another field's object, as the scene lays them out.</summary>
        static readonly Dictionary<string, string> parents = new Dictionary<string, string>
        {
            { "InformText", "InformPanel" }, { "informtext", "informpanel" }, { "loadingbar", "loadingpanel" },
            { "coins_button_text", "coins_button" }, { "CashoutButtonText", "CashoutButton" },
            { "CrashText", "CrashPanel" }, { "SkinImage", "SkinPanel" }, { "PointsTextBox", "SkinPanel" },
            { "PlayPointsTextBox", "SkinPanel" }, { "inputwinner", "panelwinner" }, { "inputticket", "panelwinner" },
            { "panelavatars", "panelwinner" }, { "TextPoints", "panelcircle" }, { "inputyourbet", "panelcircle" },
            { "inputchance", "panelcircle" }, { "inputplayers", "panelcircle" }, { "LoadingBar", "panelcircle" },
        };
        /// <summary>
        /// Objects made for these names start inactive, so they and their contents stay out of Show
        /// and Click until a script activates them.
        /// </summary>
        static readonly HashSet<string> hidden = new HashSet<string> { "SkinPanel", "CrashPanel", "panelwinner" };

        /// <summary>
        /// Each scene name maps to a builder that runs when that scene loads. The login scene
        /// builds two roots, and the three list scenes add a button template, with the inventory
        /// reusing the field name ShopBtn.
        /// </summary>
        public static void Register()
        {
            EngineLoop.RegisterScene("LoginScene", () => { Scene<GlobalControl>("GlobalControl"); Scene<LoginScript>(); });
            EngineLoop.RegisterScene("MenuScene", () => Scene<MenuScript>());
            EngineLoop.RegisterScene("GamesMenuScene", () => Template<GamesMenuScript, GameButton>(Scene<GamesMenuScript>(), "GameBtn"));
            EngineLoop.RegisterScene("ProfileScene", () => Scene<ProfileScript>());
            EngineLoop.RegisterScene("AvatarScene", () => Scene<AvatarScript>());
            EngineLoop.RegisterScene("FreeScene", () => Scene<FreeScript>());
            EngineLoop.RegisterScene("CodesScene", () => Scene<CodesScript>());
            EngineLoop.RegisterScene("ReflinksScene", () => Scene<ReflinksScript>());
            EngineLoop.RegisterScene("ShopScene", () => Template<ShopScript, ShopButton>(Scene<ShopScript>(), "ShopBtn"));
            EngineLoop.RegisterScene("InventoryScene", () => Template<InventoryScript, InventoryButton>(Scene<InventoryScript>(), "ShopBtn"));
            EngineLoop.RegisterScene("CoinflipScene", () => Scene<CoinflipScript>());
            EngineLoop.RegisterScene("CrashScene", () => Scene<CrashScript>());
            EngineLoop.RegisterScene("DiceScene", () => Scene<DiceScript>());
            EngineLoop.RegisterScene("JackpotScene", () => Scene<JackpotScript>());
            EngineLoop.RegisterScene("MinesScene", () => Scene<MineScript>());
            EngineLoop.RegisterScene("RouletteScene", () => Scene<RouletteScript>());
            EngineLoop.RegisterScene("ScratchScene", () => Scene<ScratchScript>());
            EngineLoop.RegisterScene("AdsScene", AdsScene);
        }

        static T Scene<T>(string name = null) where T : MonoBehaviour
        {
            var root = new GameObject(name ?? typeof(T).Name);
            var script = root.AddComponent<T>();
            Fill(script, root);
            return script;
        }

        /// <summary>
        /// The ads scene skips Fill. It builds one text object carrying TextLoading and one button
        /// per ad script, each named after its type, with the script on the button object and an
        /// empty Text child.
        /// </summary>
        static void AdsScene()
        {
            var root = new GameObject("AdsDemo");
            var loading = Child(root, "TextLoading");
            loading.AddComponent<Text>();
            loading.AddComponent<TextLoading>();
            foreach (var t in new[] { typeof(ButtonShowBanner), typeof(ButtonHideBanner), typeof(ButtonDestroyBanner), typeof(ButtonShowInterstitial),
                typeof(ButtonShowRewardedVideo), typeof(ButtonShowVideoIntertitial), typeof(ButtonReloadScene) })
                WithText(Button(root, t.Name)).AddComponent(t);
        }

        /// <summary>A list template: inactive, under the list's content, carrying its button script.</summary>
        static void Template<TList, TButton>(TList list, string field) where TList : MonoBehaviour where TButton : MonoBehaviour
        {
            // Fill leaves ScrollView and fields ending in Btn alone, so both are set here. The
            // template, inactive under Content, gets its own fields filled, its ScrollView pointed
            // at the list and Button_Click hooked to its click, and is then stored in the list's
            // field.
            var content = Child(list.gameObject, "Content");
            var template = Button(content, field);
            template.SetActive(false);
            var button = template.AddComponent<TButton>();
            Fill(button, template);
            // GetField without binding flags finds only public fields, so TButton needs a public
            // ScrollView and TList a public field of the given name.
            typeof(TButton).GetField("ScrollView").SetValue(button, list);
            // This CreateDelegate overload binds an instance method named Button_Click on the
            // button, and throws ArgumentException when none fits UnityAction.
            var click = (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), button, "Button_Click");
            template.GetComponent<Button>().onClick.AddListener(click);
            typeof(TList).GetField(field).SetValue(list, template);
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        static GameObject Button(GameObject parent, string name)
        {
            var go = Child(parent, name);
            go.AddComponent<Image>();
            go.AddComponent<Button>();
            return go;
        }

        static GameObject WithText(GameObject go)
        {
            Child(go, "Text").AddComponent<Text>();
            return go;
        }

        /// <summary>Fills every field of the script that the scene would fill.</summary>
        static void Fill(MonoBehaviour script, GameObject root)
        {
            var made = new Dictionary<string, GameObject>();
            // DeclaredOnly means inherited fields are not filled. Among declared fields, only
            // public ones and those marked SerializeField are filled, as a scene would serialize
            // them.
            var fields = script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField), false)).ToList();
            // Fields listed in parents go last, so their parent object is already in made. If the
            // parent field is not on this script, the object goes under the root.
            foreach (var f in fields.OrderBy(f => parents.ContainsKey(f.Name) ? 1 : 0))
            {
                GameObject parent;
                var host = parents.TryGetValue(f.Name, out var p) && made.TryGetValue(p, out parent) ? parent : root;
                var value = f.GetValue(script);
                // Every float field becomes 0.01, or 1 for xInterval, overwriting the script's own
                // initial value. Strings other than server_ip and other value types keep theirs.
                if (f.FieldType == typeof(string) && f.Name == "server_ip") f.SetValue(script, ServerAddress);
                else if (f.FieldType == typeof(float)) f.SetValue(script, f.Name == "xInterval" ? 1f : 0.01f);
                else if (f.FieldType == typeof(bool) && f.Name == "moveXaxisMinimum") f.SetValue(script, true);
                else if (f.FieldType.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType.GetElementType()))
                {
                    // An existing array keeps its length; otherwise it gets three slots. Element
                    // names lose every trailing s and gain the index, so avatars gives avatar0 to
                    // avatar2, which are not buttons, since only the exact name avatar is.
                    var arr = (Array)value ?? Array.CreateInstance(f.FieldType.GetElementType(), 3);
                    for (int i = 0; i < arr.Length; i++)
                        arr.SetValue(Make(f.FieldType.GetElementType(), f.Name.TrimEnd('s') + i, host, made), i);
                    f.SetValue(script, arr);
                }
                else if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) && value == null && !f.Name.EndsWith("Btn") && f.Name != "ScrollView")
                    f.SetValue(script, Make(f.FieldType, f.Name, host, made));
            }
        }

        /// <summary>
        /// Shared by all scenes: prefabs go under one inactive Prefabs root, made again when
        /// missing or destroyed, so prefab objects never count as active.
        /// </summary>
        static GameObject prefabs;

        static object Make(Type type, string name, GameObject host, Dictionary<string, GameObject> made)
        {
            var lower = name.ToLowerInvariant();
            // Any name containing prefab, in any case, yields a GameObject whatever the field's
            // type: an Image plus a child Label carrying a Text and a further Text child.
            if (lower.Contains("prefab"))
            {
                if (prefabs == null || !prefabs) { prefabs = new GameObject("Prefabs"); prefabs.SetActive(false); }
                var prefab = Child(prefabs, name);
                prefab.AddComponent<Image>();
                WithText(Child(prefab, "Label").AddComponent<Text>().gameObject);
                return prefab;
            }
            GameObject go;
            // A GameObject button that is not a parent in the table gets a Text child reading its
            // field name, so a field named playbutton is clicked with "click playbutton". Parent
            // buttons such as coins_button get their text from their own field instead.
            if (type == typeof(Button) || (type == typeof(GameObject) && (lower.Contains("button") || lower.Contains("btn") || lower == "avatar")))
            {
                go = Button(host, name);
                if (!parents.ContainsValue(name) && type == typeof(GameObject))
                    WithText(go).GetComponentInChildren<Text>().text = name;
            }
            else go = Child(host, name);
            made[name] = go;
            if (type == typeof(Text)) return go.AddComponent<Text>();
            if (type == typeof(Image) || type == typeof(Transform)) { var img = go.AddComponent<Image>(); return type == typeof(Image) ? (object)img : go.transform; }
            if (type == typeof(Slider)) { var s = go.AddComponent<Slider>(); s.value = 0.5f; return s; }
            // Names containing textbox, or exactly tradelink or skincode, get an InputField even
            // on a GameObject field; that GameObject is then returned further down.
            if (type == typeof(InputField) || lower.Contains("textbox") || lower == "tradelink" || lower == "skincode")
            {
                var input = go.AddComponent<InputField>();
                if (type == typeof(InputField)) return input;
            }
            if (type == typeof(Button)) return go.GetComponent<Button>();
            if (name == "graphGO") go.AddComponent<WMG_Axis_Graph>();
            if (System.Text.RegularExpressions.Regex.IsMatch(name, "^panel[0-9]$")) go.AddComponent<Image>();
            // && binds before ||, so an object is hidden when its name has Panel with Inform or
            // Adblock, or is in hidden. The match is case-sensitive: informpanel stays active
            // while InformPanel starts hidden.
            if (name.Contains("Panel") && (name.Contains("Inform") || name.Contains("Adblock")) || hidden.Contains(name)) go.SetActive(false);
            return go;
        }
    }
}
