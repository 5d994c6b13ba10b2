// Stand-in for the game engine (UnityEngine), which can't be had here: only the members that the
// plug-ins and the host stand-in call. Logs and opened addresses are printed; HTTP goes through HttpClient.
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        /// <summary>
        /// Unity gives a cache folder per application; this stub always gives one fixed folder
        /// under the system temp path.
        /// </summary>
        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), "WorldBuilder", "Cache");
        /// <summary>
        /// Unity opens the address with the system's default handler; this stub only prints it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("[open url] " + url);
    }

    /// <summary>Settings kept between starts, in one JSON file.</summary>
    public static class PlayerPrefs
    {
        private static readonly string s_FilePath = Path.Combine(Path.GetTempPath(), "WorldBuilder", "PlayerPrefs.json");
        private static readonly Dictionary<string, string> s_Values = File.Exists(s_FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(s_FilePath))
            : new Dictionary<string, string>();

        public static string GetString(string key) => s_Values.GetValueOrDefault(key, "");
        /// <summary>
        /// Unity keeps prefs in a platform store and writes them on PlayerPrefs.Save or on quit;
        /// this stub rewrites its JSON file on every change.
        /// </summary>
        public static void SetString(string key, string value) { s_Values[key] = value; Save(); }
        public static void DeleteKey(string key) { s_Values.Remove(key); Save(); }
        public static void DeleteAll() { s_Values.Clear(); Save(); }

        private static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(s_FilePath));
            File.WriteAllText(s_FilePath, JsonConvert.SerializeObject(s_Values));
        }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    /// <summary>Holds the encoded image; nothing is decoded or drawn.</summary>
    public class Texture2D
    {
        public byte[] Bytes;
        /// <summary>
        /// Unity builds a Texture2D from a width and height and decodes image bytes with LoadImage;
        /// this stub only keeps the bytes it is given.
        /// </summary>
        public Texture2D(byte[] bytes) { Bytes = bytes; }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>The one HTTP client; counts the requests in flight so that the process pump waits for them.</summary>
    public static class UnityWebRequest
    {
        private static readonly HttpClient s_Client = new HttpClient();
        private static int s_InFlight;
        public static bool IsAnyInFlight => Volatile.Read(ref s_InFlight) > 0;

        /// <summary>The body of a 2xx answer, else null.</summary>
        public static Task<byte[]> Send(HttpRequestMessage request)
        {
            Interlocked.Increment(ref s_InFlight);
            Task<byte[]> task = SendAndRead(request);
            task.ContinueWith(_ => Interlocked.Decrement(ref s_InFlight));
            return task;
        }

        private static async Task<byte[]> SendAndRead(HttpRequestMessage request)
        {
            try
            {
                using HttpResponseMessage response = await s_Client.SendAsync(request);
                byte[] body = await response.Content.ReadAsByteArrayAsync();
                if (response.IsSuccessStatusCode) return body;
                Debug.LogError($"{request.Method} {request.RequestUri}: {(int)response.StatusCode} {Encoding.UTF8.GetString(body)}");
            }
            catch (Exception e)
            {
                Debug.LogError($"{request.Method} {request.RequestUri}: {e.Message}");
            }
            return null;
        }
    }
}

namespace UnityEngine.UIElements
{
    public enum Position { Relative, Absolute }

    public class StyleBackground
    {
        public Texture2D texture;
        public StyleBackground(Texture2D texture) { this.texture = texture; }
    }

    public class Style
    {
        public StyleBackground backgroundImage;
        public Position position;
        public float top, left, width, height;
    }

    public class VisualElement
    {
        public string name;
        public readonly Style style = new Style();
        public readonly List<VisualElement> Children = new List<VisualElement>();

        public void Add(VisualElement child) => Children.Add(child);
        public void Remove(VisualElement child) => Children.Remove(child);
        public void Clear() => Children.Clear();

        public IEnumerable<VisualElement> Descendants() => Children.SelectMany(c => c.Descendants().Prepend(c));

        public override string ToString() =>
            (name ?? GetType().Name)
            + (style.width > 0 || style.height > 0 ? $" {style.width}x{style.height}" : "")
            + (style.position == Position.Absolute ? $" at ({style.left},{style.top})" : "")
            + (style.backgroundImage != null ? " [image " + (style.backgroundImage.texture != null ? "set]" : "empty]") : "");
    }

    public class Label : VisualElement
    {
        public string text;
        public override string ToString() => "\"" + text + "\"";
    }

    public class Button : VisualElement
    {
        public string text;
        public event Action clicked;
        public void Click() => clicked?.Invoke();
        public override string ToString() => "[" + text + "]";
    }
}
