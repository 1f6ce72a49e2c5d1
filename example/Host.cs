// The Unity player's part, and no more: it creates the GameMainObject, runs frames, and turns the
// lines a person types into input. The screen is text: 'dump' prints the active hierarchy.
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs the game from a console: Start builds the main object, Frames advances the engine, and
/// Execute maps typed commands to key presses and to messages sent to objects found by path.
/// </summary>
public static class Host
{
    /// <summary>Real milliseconds each frame waits, so that the network can answer.</summary>
    public static int FrameSleep = 10;

    public static GameMainObject Start(string[] args)
    {
        GameObject go = new GameObject("GameMainObject");
        GameMainObject main = go.AddComponent<GameMainObject>();
        // Arguments are optional and positional: country, channel, platform. Names are parsed
        // without regard to case, and an unknown name or a platform that is not a byte throws.
        if (args.Length > 0) main.m_Country = (GameMainObject.Country)Enum.Parse(typeof(GameMainObject.Country), args[0], true);
        if (args.Length > 1) main.m_Channels = (GameMainObject.Channels)Enum.Parse(typeof(GameMainObject.Channels), args[1], true);
        if (args.Length > 2) main.m_Platform = byte.Parse(args[2]);
        return main;
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Engine.Frame();
            // The wait follows each frame; a FrameSleep of 0 or less runs frames back to back.
            if (FrameSleep > 0) Thread.Sleep(FrameSleep);
        }
    }

    public static GameObject Find(string path)
    {
        // Roots are searched in order and the first match wins; the result is null when no root
        // has the path.
        foreach (GameObject root in Engine.Roots)
        {
            GameObject found = Engine.FindByPath(root, path);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>Runs one command line; returns false on quit.</summary>
    public static bool Execute(string line, TextWriter output)
    {
        // The line is split once: the first word is the command, and rest is everything after it,
        // which words splits again. A blank line does nothing.
        string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return true;
        string rest = parts.Length > 1 ? parts[1] : string.Empty;
        string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (parts[0])
        {
            case "quit":
                return false;
            case "frames":
                Frames(int.Parse(rest));
                return true;
            case "key":
                // The key name is parsed without regard to case, and one frame runs so the press
                // is seen.
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                Frames(1);
                return true;
            case "dump":
                Dump(rest, output);
                return true;
        }
        // Any command not handled above, even an unknown one, first needs its first word to name
        // an existing object.
        GameObject target = Find(words.Length > 0 ? words[0] : string.Empty);
        if (target == null)
        {
            output.WriteLine("no such object: " + (words.Length > 0 ? words[0] : string.Empty));
            return true;
        }
        switch (parts[0])
        {
            case "click":
                Collider c = target.GetComponents<Collider>().FirstOrDefault();
                // Only the first Collider is checked; an object without one still gets the click.
                if (c != null && !c.enabled) { output.WriteLine("not clickable: " + words[0]); break; }
                target.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
                break;
            case "drag":
                // Needs two numbers after the path: the drag delta's x and y.
                target.SendMessage("OnDrag", new Vector2(float.Parse(words[1]), float.Parse(words[2])), SendMessageOptions.DontRequireReceiver);
                break;
            case "send":
                object arg = null;
                if (words.Length > 2)
                {
                    float f;
                    // An optional third word is passed as a float when it parses, otherwise as the
                    // string. The second word names the method, and unlike click and drag a
                    // receiver is required.
                    arg = float.TryParse(words[2], out f) ? (object)f : words[2];
                }
                target.SendMessage(words[1], arg, SendMessageOptions.RequireReceiver);
                break;
            case "type":
                UIInput input = target.GetComponent<UIInput>();
                if (input == null) { output.WriteLine("no text input: " + words[0]); break; }
                // The text is whatever follows the path word, trimmed, so it may contain spaces.
                input.text = rest.Substring(words[0].Length).Trim();
                break;
            default:
                // An unknown command skips the frame that the other commands run.
                output.WriteLine("unknown command: " + parts[0]);
                return true;
        }
        Frames(1);
        return true;
    }

    public static void Dump(string path, TextWriter output)
    {
        // An empty path dumps every root; a path that finds nothing prints nothing.
        GameObject[] roots = string.IsNullOrEmpty(path) ? Engine.Roots : new[] { Find(path) };
        foreach (GameObject root in roots)
            if (root != null)
                foreach (GameObject go in Engine.Walk(root))
                    output.WriteLine(Describe(go));
    }

    public static string Describe(GameObject go)
    {
        StringBuilder sb = new StringBuilder();
        string p = Engine.PathName(go);
        // The full path is built by prefixing each parent's name, up to the root.
        for (Transform t = go.transform.parent; t != null; t = t.parent) p = Engine.PathName(t.gameObject) + "/" + p;
        sb.Append(p);
        UILabel label = go.GetComponents<UILabel>().FirstOrDefault();
        // Newlines in the label are escaped so each object stays on one output line; the atlas
        // name is left empty when there is none.
        if (label != null && !string.IsNullOrEmpty(label.text)) sb.Append("  \"" + label.text.Replace("\n", "\\n") + "\"");
        UISprite sprite = go.GetComponents<UISprite>().FirstOrDefault();
        if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName)) sb.Append("  [" + (sprite.atlas != null ? sprite.atlas.name : "") + "/" + sprite.spriteName + "]");
        return sb.ToString();
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        Host.Start(args);
        // Three frames run before the first command is read.
        Host.Frames(3);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Each input line is echoed before it runs.
            Console.WriteLine("> " + line);
            try
            {
                if (!Host.Execute(line, Console.Out)) break;
            }
            catch (Exception e)
            {
                // A failing command is reported, by its inner exception when there is one, and the
                // loop goes on to the next line.
                Console.WriteLine("[exception] " + (e.InnerException ?? e));
            }
        }
    }
}
