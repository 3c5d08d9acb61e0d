// Stand-in for Unity: the UnityEditor attributes, windows, inspectors, property drawers, editor loop
// events, preferences and selection that the project calls. The host (Host.cs) drives them.
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEditor : Attribute
    {
        internal readonly Type inspectedType;

        public CustomEditor(Type inspectedType) => this.inspectedType = inspectedType;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomPropertyDrawer : Attribute
    {
        internal readonly Type type;

        public CustomPropertyDrawer(Type type) => this.type = type;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MenuItem : Attribute
    {
        internal readonly string menuItem;

        public MenuItem(string itemName) => menuItem = itemName;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class InitializeOnLoadAttribute : Attribute
    {
    }

    public class Editor : UnityEngine.Object
    {
        public UnityEngine.Object target { get; internal set; }

        /// <summary>
        /// The default inspector: each public field of the target, through the property drawer of its
        /// attribute where there is one.
        /// </summary>
        public virtual void OnInspectorGUI()
        {
            // Only public instance fields are drawn in this stub; Unity's default inspector draws
            // serialized fields, including private [SerializeField] ones, and skips
            // [HideInInspector] fields.
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var property = new SerializedProperty(new SerializedObject(target), field);
                PropertyDrawer drawer = Host.DrawerFor(field.GetCustomAttribute<PropertyAttribute>());
                if (drawer == null)
                {
                    EditorGUI.PropertyField(default, property, null);
                    continue;
                }

                float height = drawer.GetPropertyHeight(property, null);
                drawer.OnGUI(new Rect(0, 0, 0, height), property, null);
            }
        }
    }

    public class PropertyDrawer
    {
        public PropertyAttribute attribute { get; internal set; }

        public virtual void OnGUI(Rect position, SerializedProperty property, GUIContent label) { }

        public virtual float GetPropertyHeight(SerializedProperty property, GUIContent label) =>
            EditorGUI.GetPropertyHeight(property, label);
    }

    public class SerializedObject
    {
        public SerializedObject(UnityEngine.Object obj) => targetObject = obj;

        public UnityEngine.Object targetObject { get; }
    }

    public class SerializedProperty
    {
        internal readonly FieldInfo field;

        internal SerializedProperty(SerializedObject serializedObject, FieldInfo field)
        {
            this.serializedObject = serializedObject;
            this.field = field;
        }

        public SerializedObject serializedObject { get; }
    }

    public class EditorWindow : UnityEngine.Object
    {
        internal string title;

        public Vector2 minSize { get; set; }
        public Rect position { get; } = new Rect(0, 0, 600, 400);

        // The host draws every open window on each frame anyway.
        public void Repaint() { }

        public static EditorWindow GetWindow(Type windowType, bool utility, string title)
        {
            EditorWindow window = Host.Windows.FirstOrDefault(open => open.GetType() == windowType);
            if (window == null)
            {
                window = (EditorWindow)Activator.CreateInstance(windowType, true);
                window.title = title;
                Host.Windows.Add(window);
                Host.Call(window, "OnEnable");
            }
            return window;
        }
    }

    public enum PlayModeStateChange { EnteredEditMode, EnteredPlayMode }

    public static class EditorApplication
    {
        public delegate void CallbackFunction();

        public static CallbackFunction update;

        public static event Action<PlayModeStateChange> playModeStateChanged;

        internal static void ChangePlayMode(PlayModeStateChange state) => playModeStateChanged?.Invoke(state);
    }

    public static class EditorGUI
    {
        // A bool is a toggle that a click flips; any other value shows as "name: value".
        public static void PropertyField(Rect position, SerializedProperty property, GUIContent label)
        {
            UnityEngine.Object target = property.serializedObject.targetObject;
            object value = property.field.GetValue(target);
            if (value is bool on)
                property.field.SetValue(target, GUILayout.Toggle(on, property.field.Name, null));
            else
                Host.Draw(property.field.Name + ": " + value);
        }

        /// <summary>
        /// Always 18 in this stub; Unity computes the height from the property's type and its
        /// expanded children.
        /// </summary>
        public static float GetPropertyHeight(SerializedProperty property, GUIContent label) => 18;
    }

    public static class EditorGUILayout
    {
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }

        public static void EndVertical() { }

        public static void BeginHorizontal(params GUILayoutOption[] options) { }

        public static void EndHorizontal() { }
    }

    public static class EditorGUIUtility
    {
        private static string copyBuffer = "";

        public static bool wideMode { get; set; }

        public static string systemCopyBuffer
        {
            get => copyBuffer;
            set
            {
                // Held in memory and printed in this stub; Unity writes the system clipboard.
                copyBuffer = value;
                Host.Print("[Clipboard] " + value);
            }
        }
    }

    public static class EditorStyles
    {
        public static readonly GUIStyle boldLabel = new(), inspectorFullWidthMargins = new(), inspectorDefaultMargins = new();
    }

    /// <summary>
    /// Kept for the editor session.
    /// </summary>
    public static class EditorPrefs
    {
        /// <summary>
        /// Held in memory and cleared when the host starts a session; Unity keeps EditorPrefs
        /// across editor sessions.
        /// </summary>
        internal static readonly Dictionary<string, string> values = new();

        public static string GetString(string key, string defaultValue) =>
            values.TryGetValue(key, out string value) ? value : defaultValue;

        public static void SetString(string key, string value) => values[key] = value;
    }

    public static class EditorUtility
    {
        /// <summary>
        /// Only prints a line in this stub; Unity marks the object as changed so it gets saved,
        /// without printing.
        /// </summary>
        public static void SetDirty(UnityEngine.Object target) => Host.Print("[Editor] " + target.name + " changed");
    }

    public static class Selection
    {
        public static GameObject activeGameObject { get; set; }
    }
}

namespace UnityEditor.SceneManagement
{
    public static class EditorSceneManager
    {
        /// <summary>
        /// The scene argument is ignored in this stub: the single open scene is flagged and true is
        /// returned.
        /// </summary>
        public static bool MarkSceneDirty(Scene scene) => Host.SceneDirty = true;
    }
}
