// Stand-in for the Unity player on the headset: builds the placeholder scene, starts the framework, runs frames
// on simulated time and takes what a person does as typed commands, printing what they would see and hear.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using DltFramework;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using TMPro;
using UnityEngine;

public class Player
{
    public const string DefaultPlatformUrl = "http://127.0.0.1:5080";
    private readonly TextWriter _output;
    private Interactable _gazed;

    public Player(TextWriter output) => _output = output;

    public bool HasQuit => Engine.QuitRequested;

    public string Start(string platformUrl, string streamingAssetsPath)
    {
        return Capture(() =>
        {
            Engine.Reset();
            Application.streamingAssetsPath = streamingAssetsPath;
            PlaceholderScene.Build(platformUrl);
            Engine.Frame();
            PlaceholderScene.FillDeviceLists();
            Engine.RunFor(0.5);
        });
    }

    public string Execute(string line)
    {
        return Capture(() =>
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            var rest = line.Trim().Substring(words[0].Length).Trim();
            try
            {
                Run(words[0], rest, words.Skip(1).ToArray());
            }
            catch (RefusedException e)
            {
                Engine.Print("refused: " + e.Message);
            }
            if (words[0] != "quit" && words[0] != "wait")
            {
                Engine.RunFor(0.5);
            }
        });
    }

    private string Capture(Action action)
    {
        var writer = new StringWriter();
        Engine.Out = writer;
        Engine.Safely(action);
        Engine.Out = _output;
        _output.Write(writer.ToString());
        return writer.ToString();
    }

    private void Run(string command, string rest, string[] args)
    {
        switch (command)
        {
            case "look" when rest == "":
                LookWindows();
                break;
            case "look":
                LookObject(Resolve(rest) ?? throw new RefusedException("no object " + rest));
                break;
            case "gaze":
                Gaze(rest == "" ? null : Interactable(rest));
                break;
            case "click":
                var clicked = Interactable(rest);
                Gaze(clicked);
                clicked.SetPress(true);
                clicked.SetPress(false);
                clicked.TriggerOnClick();
                Gaze(null);
                break;
            case "touch":
                var touched = Target(rest);
                var button = touched.GetComponent<PressableButtonHoloLens2>();
                if (button == null)
                {
                    Interactable(rest).Touch();
                    break;
                }
                button.IsTouching = true;
                button.ButtonPressed.Invoke();
                button.ButtonReleased.Invoke();
                button.IsTouching = false;
                break;
            case "type":
                var field = Target(args.FirstOrDefault() ?? "").GetComponent<TMP_InputField>() ?? throw new RefusedException(args[0] + " is not an input field");
                field.text = rest.Substring(args[0].Length).Trim();
                break;
            case "grab" when args.Length >= 4:
                Grab(string.Join(" ", args.Take(args.Length - 3)), args.Skip(args.Length - 3).Select(Number).ToArray());
                break;
            case "wait":
                Engine.RunFor(args.Length == 1 ? Number(args[0]) : 0.5);
                break;
            case "call" when args.Length >= 2:
                Call(Resolve(args[0]) ?? throw new RefusedException("no object " + args[0]), args[1], args.Skip(2).ToArray());
                break;
            case "quit":
                Engine.QuitRequested = true;
                break;
            default:
                throw new RefusedException("unknown command: " + command + " (look, gaze, click, touch, type, grab, wait, call, quit)");
        }
    }

    private static float Number(string text) =>
        float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : throw new RefusedException("not a number: " + text);

    private void Grab(string path, float[] position)
    {
        var device = Interactable(path);
        var manipulator = device.GetComponent<ObjectManipulator>();
        if (manipulator == null || !manipulator.enabled)
        {
            throw new RefusedException(path + " cannot be moved by hand now");
        }
        Gaze(device);
        device.SetPress(true);
        device.transform.localPosition = new Vector3(position[0], position[1], position[2]);
        device.SetPress(false);
        Gaze(null);
    }

    // Focus off the object looked at before, if it is another, then focus on the new one (none: look away).
    private void Gaze(Interactable next)
    {
        if (_gazed != null && _gazed != next)
        {
            _gazed.SetFocus(false);
        }
        next?.SetFocus(true);
        _gazed = next;
    }

    private void Call(GameObject target, string methodName, string[] args)
    {
        var found = target.Components.OfType<MonoBehaviour>()
            .SelectMany(c => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == methodName && m.GetParameters().Length == args.Length).Select(m => (c, m)))
            .FirstOrDefault();
        if (found.m == null)
        {
            throw new RefusedException(target.name + " has no method " + methodName + " taking " + args.Length + " argument(s)");
        }
        var values = found.m.GetParameters().Select((p, i) => Argument(p.ParameterType, args[i])).ToArray();
        found.m.Invoke(found.c, values);
        Engine.Print("called " + found.c.GetType().Name + "." + methodName);
    }

    private object Argument(Type type, string text)
    {
        if (type == typeof(List<Transform>))
        {
            return text.Split(',').Select(n => (Resolve(n) ?? throw new RefusedException("no object " + n)).transform).ToList();
        }
        var go = Resolve(text) ?? throw new RefusedException("no object " + text);
        return type == typeof(Transform) ? go.transform : (object)go;
    }

    private Interactable Interactable(string path)
    {
        var target = Target(path);
        var interactable = target.GetComponent<Interactable>() ?? throw new RefusedException("nothing to interact with on " + path);
        var collider = target.GetComponent<Collider>();
        if (collider != null && !collider.enabled)
        {
            throw new RefusedException(path + " cannot be reached now (its collider is off)");
        }
        return interactable;
    }

    private GameObject Target(string path)
    {
        var target = Resolve(path) ?? throw new RefusedException("no object " + path);
        return target.activeInHierarchy ? target : throw new RefusedException(path + " is hidden");
    }

    // PATH is Window/Child/... or an object's name; Name#2 is the second object of that name.
    public static GameObject Resolve(string path)
    {
        GameObject current = null;
        foreach (var part in path.Split('/'))
        {
            var hash = part.LastIndexOf('#');
            var name = hash > 0 ? part.Substring(0, hash) : part;
            var index = hash > 0 && int.TryParse(part.Substring(hash + 1), out var n) ? n : 0;
            var candidates = current == null ? Engine.AllObjects() : current.transform.Children().Select(t => t.gameObject);
            var matches = candidates.Where(go => go.name == name).ToList();
            current = index > 0 ? matches.ElementAtOrDefault(index - 1) : matches.FirstOrDefault(go => go.activeInHierarchy) ?? matches.FirstOrDefault();
            if (current == null)
            {
                return null;
            }
        }
        return current;
    }

    private static void LookWindows()
    {
        foreach (var window in DataFrameComponent.Hierarchy_GetAllObjectsInScene<BaseWindow>().Where(w => w.gameObject.activeInHierarchy))
        {
            Engine.Print("[" + window.name + "]");
            foreach (var child in window.transform.Children())
            {
                LookPart(child.gameObject, "  ");
            }
        }
    }

    private static void LookPart(GameObject part, string indent)
    {
        if (!part.activeSelf)
        {
            return;
        }
        var text = part.GetComponent<TMP_Text>()?.text ?? part.GetComponent<TMP_InputField>()?.text;
        Engine.Print(indent + part.name + (text != null ? ": \"" + text + "\"" : ""));
        foreach (var child in part.transform.Children())
        {
            LookPart(child.gameObject, indent + "  ");
        }
    }

    private static void LookObject(GameObject go)
    {
        var t = go.transform;
        Engine.Print(go.name + ": " + (go.activeInHierarchy ? "shown" : go.activeSelf ? "hidden (its parent is hidden)" : "hidden")
            + ", position " + t.localPosition + ", rotation " + t.localEulerAngles + ", scale " + t.localScale);
        Engine.Print("  components: " + Describe(go));
        foreach (var child in t.Children())
        {
            Engine.Print("  child " + child.name + " (" + (child.gameObject.activeSelf ? "shown" : "hidden") + "): " + Describe(child.gameObject));
        }
    }

    private static string Describe(GameObject go) => string.Join(", ", go.Components.Where(c => !(c is Transform)).Select(c =>
    {
        var state = c is Behaviour b ? (b.enabled ? " on" : " off") : "";
        switch (c)
        {
            case MeshOutline outline:
                return "MeshOutline" + state + " width " + outline.OutlineWidth.ToString(CultureInfo.InvariantCulture)
                    + (outline.OutlineMaterial ? " material " + outline.OutlineMaterial.name : "");
            case TMP_Text label:
                return c.GetType().Name + state + " \"" + label.text + "\"";
            case ToolTip toolTip:
                return "ToolTip" + state + " \"" + toolTip.ToolTipText + "\"";
            case Interactable interactable:
                return "Interactable" + state + " events [" + string.Join(", ", interactable.InteractableEvents.Select(e => e.ReceiverType?.Name)) + "]";
            case BoundingBox box:
                return "BoundingBox" + state + " target " + box.Target?.name + " bounds " + box.BoundsOverride?.name + " box " + box.BoxMaterial?.name
                    + " scale handles " + (box.ShowScaleHandles ? "shown" : "hidden") + " size " + box.ScaleHandleSize.ToString(CultureInfo.InvariantCulture);
            default:
                return c.GetType().Name + state;
        }
    }));

    public static int Main(string[] args)
    {
        string Option(string name, string variable, string fallback)
        {
            var at = Array.IndexOf(args, name);
            return at >= 0 && at + 1 < args.Length ? args[at + 1] : Environment.GetEnvironmentVariable(variable) ?? fallback;
        }
        var player = new Player(Console.Out);
        player.Start(Option("--platform", "PLATFORM_URL", DefaultPlatformUrl), Option("--assets", "STREAMING_ASSETS", "src/Assets/StreamingAssets"));
        string line;
        while (!player.HasQuit && (line = Console.ReadLine()) != null)
        {
            if (Console.IsInputRedirected)
            {
                Console.WriteLine("> " + line);
            }
            player.Execute(line);
        }
        return 0;
    }
}

public class RefusedException : Exception
{
    public RefusedException(string message) : base(message)
    {
    }
}

static class TransformExtensions
{
    public static IEnumerable<Transform> Children(this Transform transform) =>
        Enumerable.Range(0, transform.childCount).Select(transform.GetChild).ToList();
}
