using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine is one global state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the example's scenes with the example's commands.</summary>
public static class Game
{
    /// <summary>A new start of the game on the scene, with an empty save folder unless keepSave.</summary>
    public static void Start(string scene, Action setup = null, bool keepSave = false)
    {
        if (!keepSave)
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
        // A new process would start with SaveAndLoad's first-start flag unset.
        typeof(SaveAndLoad).GetField("isNotFirst", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        UnityEngine.Random.InitState(7);
        Assert.True(Scenes.Load(scene, setup));
    }

    /// <summary>Runs the commands and returns what they printed.</summary>
    public static string Do(params string[] commands) => Capture(() =>
    {
        foreach (string command in commands)
            Program.Execute(command);
    });

    public static string Capture(Action action)
    {
        var output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>Taps this button through the click command.</summary>
    public static string Tap(Button button) => Do("click " + button.name + " " + (Program.Buttons(button.name).IndexOf(button) + 1));

    /// <summary>The text of the descendant named name.</summary>
    public static string Text(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            string text = child.name == name ? child.GetComponent<Text>().text : Text(child, name);
            if (text != null)
                return text;
        }
        return null;
    }

    public static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();
}
