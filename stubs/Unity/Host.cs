// Stand-in for Unity: the hooks through which the example and the tests play the Unity Editor's part.
// The editor loop runs on the caller's thread: Frame() runs what async code posted to the main
// thread, raises EditorApplication.update, then draws every open window and the selected object's
// inspector.
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEditor;
using UnityEngine;

namespace UnityStandIn
{
    public static class Host
    {
        private static Assembly[] project = Array.Empty<Assembly>();
        private static readonly HashSet<Type> loaded = new();
        private static MainThread mainThread = new();
        private static readonly List<string> frame = new();
        private static string click;

        public static string ProjectPath { get; private set; }

        /// <summary>The open scene's GameObjects, top first.</summary>
        public static readonly List<GameObject> Scene = new();

        public static bool SceneDirty { get; internal set; }

        /// <summary>Everything printed to the editor's console.</summary>
        public static readonly List<string> Output = new();

        internal static readonly List<EditorWindow> Windows = new();

        /// <summary>
        /// Opens the editor on a Unity project folder, with the project's code in these assemblies:
        /// a new session with an empty scene, then the [InitializeOnLoad] types run.
        /// </summary>
        public static void Start(string projectPath, params Assembly[] assemblies)
        {
            while (Close()) { }
            ProjectPath = projectPath;
            project = assemblies;
            Scene.Clear();
            Output.Clear();
            EditorPrefs.values.Clear();
            SceneDirty = false;
            Selection.activeGameObject = null;
            Application.isPlaying = false;
            EditorApplication.update = null;
            mainThread = new MainThread();
            Reload();
        }

        /// <summary>Unity reloads the domain: the [InitializeOnLoad] type initializers run again.</summary>
        public static unsafe void Reload()
        {
            foreach (Type type in ProjectTypes().Where(type => type.IsDefined(typeof(InitializeOnLoadAttribute))))
            {
                // The runtime runs a type initializer once; later reloads call its code directly.
                if (loaded.Add(type))
                    Guard(() => RuntimeHelpers.RunClassConstructor(type.TypeHandle));
                else if (type.TypeInitializer != null)
                    Guard(() => ((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())());
            }
        }

        public static void Play() => ChangePlayMode(true);

        public static void Stop() => ChangePlayMode(false);

        private static void ChangePlayMode(bool playing)
        {
            Application.isPlaying = playing;
            Reload();
            EditorApplication.ChangePlayMode(playing ? PlayModeStateChange.EnteredPlayMode : PlayModeStateChange.EnteredEditMode);
        }

        /// <summary>Runs the [MenuItem] with this path; false when there is none.</summary>
        public static bool Menu(string path)
        {
            MethodInfo item = ProjectTypes()
                .SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .FirstOrDefault(method => method.GetCustomAttribute<MenuItem>()?.menuItem == path);
            if (item != null) Guard(() => item.Invoke(null, null));
            return item != null;
        }

        /// <summary>Closes the window opened last; false when none is open.</summary>
        public static bool Close()
        {
            if (Windows.Count == 0) return false;
            EditorWindow window = Windows[^1];
            Windows.Remove(window);
            Call(window, "OnDisable");
            return true;
        }

        /// <summary>Adds the project's component of this type name to the named GameObject, made if missing.</summary>
        public static bool Add(string objectName, string componentName)
        {
            Type type = ProjectTypes().FirstOrDefault(t => t.Name == componentName && t.IsSubclassOf(typeof(Component)));
            if (type == null) return false;
            (Find(objectName) ?? new GameObject(objectName)).AddComponent(type);
            return true;
        }

        public static GameObject Find(string objectName) => Scene.FirstOrDefault(gameObject => gameObject.name == objectName);

        /// <summary>Queues a click on the control with this text, for the next frame.</summary>
        public static void Click(string text) => click = text;

        /// <summary>
        /// One pass of the editor loop; returns what it drew. A click is followed by another pass,
        /// as Unity repaints after input.
        /// </summary>
        public static string Frame()
        {
            SynchronizationContext.SetSynchronizationContext(mainThread);
            mainThread.Run();
            Guard(() => EditorApplication.update?.Invoke());
            bool clicking = click != null;
            string screen = Draw();
            if (!clicking) return screen;
            if (click != null) Print("Nothing enabled to click: " + click);
            click = null;
            return Frame();
        }

        /// <summary>Runs the editor loop for up to this many seconds, or until the screen satisfies until.</summary>
        public static string Wait(double seconds, Func<string, bool> until = null)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            string screen = Frame();
            while (DateTime.Now < end && !(until?.Invoke(screen) ?? false))
            {
                Thread.Sleep(10);
                screen = Frame();
            }
            return screen;
        }

        public static void Print(string line)
        {
            Output.Add(line);
            Console.WriteLine(line);
        }

        private static string Draw()
        {
            var screen = new StringBuilder("Scene: " + string.Join(", ", Scene.Select(gameObject => gameObject.name)));
            screen.AppendLine(SceneDirty ? " (unsaved changes)" : "");
            foreach (EditorWindow window in Windows.ToList())
                screen.Append("== Window: " + window.title + " ==\n").Append(OnGUI(() => Call(window, "OnGUI")));

            GameObject selected = Selection.activeGameObject;
            if (selected == null) return screen.ToString();
            screen.Append("== Inspector: " + selected.name + " ==\n");
            foreach (Component component in selected.components)
            {
                Type editorType = ProjectTypes().FirstOrDefault(type => type.GetCustomAttribute<CustomEditor>()?.inspectedType == component.GetType());
                var editor = (Editor)Activator.CreateInstance(editorType ?? typeof(Editor));
                editor.target = component;
                screen.Append("-- " + component.GetType().Name + " --\n").Append(OnGUI(editor.OnInspectorGUI));
            }
            return screen.ToString();
        }

        private static string OnGUI(Action draw)
        {
            frame.Clear();
            GUI.enabled = true;
            GUI.backgroundColor = Color.white;
            Guard(draw);
            return string.Concat(frame.Select(line => line + "\n"));
        }

        internal static void Draw(string line) => frame.Add(line);

        internal static bool Control(string line, string text)
        {
            frame.Add(GUI.enabled ? line : line + " (disabled)");
            if (!GUI.enabled || click != text) return false;
            click = null;
            return true;
        }

        internal static PropertyDrawer DrawerFor(PropertyAttribute attribute)
        {
            Type drawerType = attribute == null ? null : ProjectTypes()
                .FirstOrDefault(type => type.GetCustomAttribute<CustomPropertyDrawer>()?.type == attribute.GetType());
            if (drawerType == null) return null;
            var drawer = (PropertyDrawer)Activator.CreateInstance(drawerType);
            drawer.attribute = attribute;
            return drawer;
        }

        internal static void Call(object target, string method) =>
            Guard(() => target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null));

        /// <summary>An exception is printed as Unity's console does, and the editor goes on.</summary>
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Print("[Exception] " + e.GetType().Name + ": " + e.Message);
            }
        }

        private static IEnumerable<Type> ProjectTypes() => project.SelectMany(assembly => assembly.GetTypes());

        /// <summary>Unity's main thread: code after an await comes back here and runs on the next frame.</summary>
        private class MainThread : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new();

            public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue((callback, state));

            public void Run()
            {
                for (int count = posted.Count; count > 0 && posted.TryDequeue(out var item); count--)
                    Guard(() => item.Item1(item.Item2));
            }
        }
    }
}
