/*
 * The example host, standing in for the Unity player: it loads the main or battle scene built in
 * code (Scenes.cs) and passes typed commands on as frames, clicks, drags and animation events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reads one command per console line and turns it into a timed run, a button click, a message to a
/// named object, a pause switch or a printout of the live object tree.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // Exactly one argument is accepted. Scenes.Load returns false for any name other than main
        // or battle, so a wrong or missing name prints the usage and exits before any loop starts.
        if (args.Length != 1 || !Scenes.Load(args[0]))
        {
            Console.WriteLine("usage: dotnet run --project example -- main|battle");
            return;
        }
        Console.WriteLine("commands: run S, click NAME [N], drag X Y, send NAME METHOD, pause, resume, show, quit");
        string line;
        // The loop body is empty because the condition does the work. Host.Quit is checked before
        // each read, so a quit raised while a command ran ends the loop without waiting for input,
        // and a null read means the input has ended.
        while (!Host.Quit && (line = Console.ReadLine()) != null && Execute(line))
        {
        }
    }

    /// <summary>Carries out one command line; false for quit.</summary>
    public static bool Execute(string line)
    {
        // Runs of spaces are collapsed, so a blank or all-space line yields no words and is
        // skipped.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        switch (words[0])
        {
            case "quit":
                return false;
            // The when guards choose the case, so a run with a missing or unparsable time falls
            // through to default and is reported as unknown. The invariant culture makes 0.5 parse
            // the same on every locale.
            case "run" when words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                Host.Run(seconds);
                break;
            // N is optional and counts from 1. The guard checks only that it parses, so 0 or a
            // negative number reaches the range check below and is reported there.
            case "click" when words.Length == 2 || (words.Length == 3 && int.TryParse(words[2], out _)):
                int n = words.Length == 3 ? int.Parse(words[2]) : 1;
                List<Button> buttons = Buttons(words[1]);
                // With "click OK 2" and three matching buttons, buttons[1] is invoked. With no
                // matches the message reports 0.
                if (n < 1 || n > buttons.Count)
                    Console.WriteLine("no active, enabled button " + words[1] + " " + n + " (there are " + buttons.Count + ")");
                else
                    buttons[n - 1].onClick.Invoke();
                break;
            case "drag" when words.Length == 3 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y):
                Send("TouchPanel", "OnTouchDrag", new Vector2(x, y));
                break;
            case "send" when words.Length == 3:
                // send passes null as the value, so it carries no argument to the named method.
                Send(words[1], words[2], null);
                break;
            case "pause":
            case "resume":
                // Both words share one case, and the bool tells Host.Pause which way to switch.
                Host.Pause(words[0] == "pause");
                break;
            case "show":
                foreach (GameObject root in Host.Roots)
                {
                    Show(root, 0);
                }
                break;
            default:
                Console.WriteLine("unknown command: " + line);
                break;
        }
        return true;
    }

    /// <summary>The active, enabled buttons on objects named name (or its copies), in the order show prints them.</summary>
    public static List<Button> Buttons(string name)
    {
        var found = new List<Button>();
        // Roots are visited in Host.Roots order and each subtree depth first, the same walk Show
        // makes. So "click NAME N" picks the Nth matching line that show prints.
        foreach (GameObject root in Host.Roots)
        {
            Collect(root, name, found);
        }
        return found;
    }

    static void Collect(GameObject go, string name, List<Button> found)
    {
        // An inactive object hides its whole subtree, so the walk returns here without visiting
        // its children.
        if (!go.activeInHierarchy)
        {
            return;
        }
        Button button = go.GetComponent<Button>();
        // Instantiated copies carry a "(Clone)" suffix, so the prefab's name reaches them too. A
        // disabled button is left out, but its children are still searched.
        if (button != null && button.enabled && (go.name == name || go.name == name + "(Clone)"))
        {
            found.Add(button);
        }
        for (int i = 0; i < go.transform.childCount; i++)
        {
            Collect(go.transform.GetChild(i).gameObject, name, found);
        }
    }

    static void Send(string name, string method, object value)
    {
        // GameObject.Find returns only active objects, which is why the message below says "no
        // active object".
        GameObject go = GameObject.Find(name);
        if (go == null)
            Console.WriteLine("no active object " + name);
        else if (!Host.Send(go, method, value))
            Console.WriteLine(name + " has no receiver for " + method);
    }

    static void Show(GameObject go, int depth)
    {
        if (!go.activeInHierarchy)
        {
            return;
        }
        // Each level of depth indents the line by two more spaces.
        string line = new string(' ', depth * 2) + go.name;
        Text text = go.GetComponent<Text>();
        Image image = go.GetComponent<Image>();
        Button button = go.GetComponent<Button>();
        BoxCollider2D box = go.GetComponent<BoxCollider2D>();
        // Each part that is present appends a marker: the text in quotes, the sprite name in
        // brackets, fill when it is not 1 (0.333 prints as "fill 0.33"), the button state, and a
        // collider's position.
        if (text != null && text.text != "")
            line += " \"" + text.text + "\"";
        if (image != null && image.sprite != null)
            line += " [" + image.sprite.name + "]";
        if (image != null && image.fillAmount != 1)
            line += " fill " + image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture);
        if (button != null)
            line += button.enabled ? " <button>" : " <button, disabled>";
        // The cast to Vector2 drops z, so the position prints as an x, y pair.
        if (box != null)
            line += " at " + (Vector2)go.transform.position;
        Console.WriteLine(line);
        for (int i = 0; i < go.transform.childCount; i++)
        {
            Show(go.transform.GetChild(i).gameObject, depth + 1);
        }
    }
}
