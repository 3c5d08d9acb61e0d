// Plays the Unity Editor for the Unity project in the current folder: runs the [InitializeOnLoad]
// types, then reads commands from standard input. After each it runs the editor loop once and prints
// the scene, every open window and the selected object's inspector.
using UnityEditor;
using UnityStandIn;
using WELLEZA.Editor;

Host.Start(Directory.GetCurrentDirectory(), typeof(BQStartWindow).Assembly, typeof(EnemySpawner).Assembly);
Console.Write(Host.Frame());
string line;
while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
{
    string[] words = line.Split(' ', 2);
    string argument = words.Length > 1 ? words[1] : "";
    string screen = null;
    switch (words[0])
    {
        case "menu":
            if (!Host.Menu(argument)) Console.WriteLine("No menu item " + argument);
            break;
        case "click":
            Host.Click(argument);
            break;
        case "wait":
            if (double.TryParse(argument, out double seconds)) screen = Host.Wait(seconds);
            else Console.WriteLine("wait takes a number of seconds");
            break;
        case "play":
            Host.Play();
            break;
        case "stop":
            Host.Stop();
            break;
        case "add":
            string[] names = argument.Split(' ');
            if (names.Length != 2 || !Host.Add(names[0], names[1])) Console.WriteLine("Usage: add OBJECT COMPONENT, with a component of the project");
            break;
        case "select":
            Selection.activeGameObject = Host.Find(argument);
            if (Selection.activeGameObject == null) Console.WriteLine("No GameObject " + argument);
            break;
        case "close":
            if (!Host.Close()) Console.WriteLine("No window is open");
            break;
        case "reload":
            Host.Reload();
            break;
        default:
            Console.WriteLine("Unknown command " + words[0] + "; commands: menu PATH, click TEXT, wait SECONDS, play, stop, add OBJECT COMPONENT, select OBJECT, close, reload, quit");
            break;
    }
    Console.Write(screen ?? Host.Frame());
}
