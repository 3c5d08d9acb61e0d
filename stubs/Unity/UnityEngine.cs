// Stand-in for Unity: the UnityEngine objects, scene, values, Application, Debug, Time and JsonUtility
// that the project calls, doing plain work in this process.
using System.Diagnostics;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using UnityStandIn;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static T FindObjectOfType<T>() where T : Object =>
            Host.Scene.SelectMany(gameObject => gameObject.components).OfType<T>().FirstOrDefault();

        // The project destroys only textures it made, which hold nothing outside this process's memory.
        public static void DestroyImmediate(Object obj) { }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform(this);
            Host.Scene.Add(this);
        }

        public Transform transform { get; }

        // The open scene is the only one.
        public Scene scene => default;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            return component;
        }
    }

    public class Transform
    {
        private readonly GameObject gameObject;

        internal Transform(GameObject gameObject) => this.gameObject = gameObject;

        public void SetAsFirstSibling()
        {
            Host.Scene.Remove(gameObject);
            Host.Scene.Insert(0, gameObject);
        }
    }

    public enum TextureWrapMode { Repeat }

    public enum TextAnchor { MiddleCenter }

    public class Texture2D : Object
    {
        private readonly int width;
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public TextureWrapMode wrapMode { get; set; }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        // There is no graphics card here to upload the pixels to.
        public void Apply() { }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1;
        }

        public static Color white => new Color(1, 1, 1);
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color yellow => new Color(1, 0.92f, 0.016f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t) { a = a.a + (b.a - a.a) * t };
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class PropertyAttribute : Attribute
    {
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }

        // Unity's defaults for a new project.
        public static string productName => new DirectoryInfo(Host.ProjectPath).Name;
        public static string companyName => "DefaultCompany";
        public static string version => "0.1";

        /// <summary>
        /// Unlike Unity, which opens the address in the system browser, this stub only prints it
        /// with an "[OpenURL]" prefix, so a test can find it in the output.
        /// </summary>
        public static void OpenURL(string url) => Host.Print("[OpenURL] " + url);
    }

    public static class Debug
    {
        public static void Log(object message) => Host.Print("[Log] " + message);

        public static void LogError(object message) => Host.Print("[Error] " + message);
    }

    public static class Time
    {
        public static float realtimeSinceStartup => (float)(DateTime.Now - Process.GetCurrentProcess().StartTime).TotalSeconds;
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft also writes public properties, unlike Unity's JsonUtility, which writes only
        /// serializable fields. The JSON can therefore hold members that Unity would leave out.
        /// </summary>
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
    }
}
