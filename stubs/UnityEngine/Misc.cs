// Stand-in for the rest of the engine that the scripts call: Application, Debug, Time, Input,
// SystemInfo, JsonUtility (handing on to Newtonsoft.Json), Resources, Sprite, Texture2D, WWW
// (no network request), SerializeField, Social and SceneManager.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && EngineLoop.keyDown == key; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Time.time is internal here, so scripts cannot read it as they can in Unity.
        /// </summary>
        internal static float time;
    }

    public static class Debug
    {
        public static void Log(object message) { EngineLoop.Log(message == null ? "Null" : message.ToString()); }
    }

    public static class Application
    {
        /// <summary>
        /// Fixed to the working folder, unlike Unity's per-platform data folder.
        /// </summary>
        public static string persistentDataPath = ".";
        public static string version = "1.0";
        /// <summary>
        /// Nothing opens and nothing quits: both calls only log, and Quit also sets a flag for the
        /// player to act on.
        /// </summary>
        public static void OpenURL(string url) { EngineLoop.Log("[OpenURL] " + url); }
        public static void Quit() { EngineLoop.Log("[Quit]"); EngineLoop.QuitRequested = true; }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                try { return File.ReadAllText("/etc/machine-id").Trim(); }
                catch (IOException) { return Environment.MachineName; }
                catch (UnauthorizedAccessException) { return Environment.MachineName; }
            }
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Nested classes are serialized whether or not they carry [Serializable], which Unity's
        /// JsonUtility requires.
        /// </summary>
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override System.Collections.Generic.List<MemberInfo> GetSerializableMembers(Type type)
            {
                return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField), true)).Cast<MemberInfo>().ToList();
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                p.Readable = p.Writable = true;
                return p;
            }
        }
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, settings); }
        public static T FromJson<T>(string json)
        {
            try { return JsonConvert.DeserializeObject<T>(json, settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { name = texture.name ?? "texture" }; }
    }

    public static class Resources
    {
        /// <summary>One Sprite per file under Resources/path beside the program, by name ignoring case.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", path);
            if (!Directory.Exists(dir) || typeof(T) != typeof(Sprite)) return new T[0];
            return Directory.GetFiles(dir).Select(Path.GetFileNameWithoutExtension)
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                .Select(n => (T)(Object)new Sprite { name = n }).ToArray();
        }
    }

    /// <summary>Makes no network request; it is done at once, with a blank placeholder texture.</summary>
    public class WWW
    {
        public WWW(string url) { texture = new Texture2D(1, 1) { name = "blank" }; }
        public Texture2D texture { get; private set; }
    }

    public static class Social
    {
        public static SocialPlatforms.ISocialPlatform Active { get; set; }
        public static SocialPlatforms.ILocalUser localUser { get { return Active?.localUser; } }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public class AsyncOperation { }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { EngineLoop.RequestScene(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            EngineLoop.RequestScene(sceneName);
            return new AsyncOperation();
        }
        public static Scene GetActiveScene() { return new Scene { name = EngineLoop.ActiveScene }; }
    }
}
