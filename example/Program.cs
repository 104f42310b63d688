// The example start: does the part of Unity and of the launcher's scene, and no more.
// Arguments NAME=VALUE set RMLauncher's or Player's public string fields, as the Inspector does;
// each line of standard input presses the button (RMLauncher's public method) of that name.
using System;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
    public readonly RMLauncher Launcher;
    public readonly Player Player;

    public Scene(params string[] fields)
    {
        Engine.Reset();
        GameObject target = new GameObject("RMLauncher");
        Launcher = target.AddComponent<RMLauncher>();
        Player = target.AddComponent<Player>();
        Launcher.Target = Player.Target = target;
        Launcher.Launcher_Version = new GameObject("Launcher_Version").AddComponent<Text>();
        Launcher.Kb = new GameObject("Kb").AddComponent<Text>();
        Launcher.Patcher = new GameObject("Patcher").AddComponent<Slider>();
        Launcher.New_Versione_Mex = Hidden("New_Versione_Mex");
        Launcher.Button_Games = Hidden("Button_Games");
        Launcher.Loading = Hidden("Loading").transform;
        Launcher.Launcher_Path = "C:/Users/Public";
        foreach (string field in fields)
        {
            string[] pair = field.Split('=', 2);
            object owner = typeof(RMLauncher).GetField(pair[0]) != null ? Launcher : Player;
            owner.GetType().GetField(pair[0]).SetValue(owner, pair[1]);
        }
    }

    private static GameObject Hidden(string name)
    {
        GameObject hidden = new GameObject(name);
        hidden.SetActive(false);
        return hidden;
    }

    // Preme il bottone e fa girare i frame; false quando il launcher è uscito.
    public bool Press(string button)
    {
        typeof(RMLauncher).GetMethod(button)?.Invoke(Launcher, null);
        return Engine.Run();
    }

    public override string ToString()
    {
        string Line(string name, GameObject ui, object value) => $"{name}: {(ui.activeSelf ? "shown" : "hidden")} {value}".TrimEnd();
        double turned = Math.Round(2 * Math.Acos(Math.Min(1, Math.Abs(Launcher.Loading.rotation.w))) * 180 / Math.PI);
        return string.Join(Environment.NewLine,
            Line("Launcher_Version", Launcher.Launcher_Version.gameObject, Launcher.Launcher_Version.text),
            Line("Kb", Launcher.Kb.gameObject, Launcher.Kb.text),
            Line("Patcher", Launcher.Patcher.gameObject, Launcher.Patcher.value + "/" + Launcher.Patcher.maxValue),
            Line("New_Versione_Mex", Launcher.New_Versione_Mex, ""),
            Line("Button_Games", Launcher.Button_Games, ""),
            Line("Loading", Launcher.Loading.gameObject, $"turned {turned}°"));
    }

    public static void Main(string[] args)
    {
        Scene scene = new Scene(args);
        bool running = Engine.Run();
        Console.WriteLine(scene);
        string button;
        while (running && (button = Console.ReadLine()) != null)
        {
            running = scene.Press(button);
            Console.WriteLine(scene);
        }
    }
}
