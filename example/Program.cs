// The start: stands in for Unity's player. It registers the scenes, loads build index 0 (_Logo), runs the frames and
// takes typed commands, one a line, from the arguments, a file (`-f <file>`) or standard input:
//   scene <Scene name>              fade to that scene (SceneController.FadeChangeScene, as the game's buttons do)
//   create <Type>                   a screen whose scene the code never names, in the active scene
//   press <object path> [n]         tap the live button (or toggle) at that path, e.g. WindowManager/QuestionWindow(Clone)/YesButton;
//                                   n picks the n-th (0 first) of the objects at that path, e.g. a list's entries
//   hold <object path> <frames> [n] a long press on it: the finger put down, held for the frames, then lifted
//   scroll <object path> <pixels> [n] move a list's page (its anchored position) as a drag does, e.g. 110 for one entry
//   call <Type>.<Member> [args...]  call a public method or set a public property of the live component
//   key <KeyCode>                   press a key for a frame
//   frames <N>                      run N frames
//   quit
// Every command but frames and quit is followed by 60 frames (2 s of game time).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Util.Scenes;

public static class Program
{
    const int FramesAfterCommand = 60;

    public static int Main(string[] args)
    {
        GameScenes.Register();
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        EngineHost.RunFrames(FramesAfterCommand);
        IEnumerable<string> lines = args.Length == 2 && args[0] == "-f" ? File.ReadLines(args[1])
            : args.Length > 0 ? args : ReadInput();
        foreach (string line in lines)
        {
            Console.WriteLine("> " + line);
            if (!Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries))) break;
        }
        EngineHost.SendApplicationQuit();
        return 0;
    }

    static IEnumerable<string> ReadInput()
    {
        for (string line; (line = Console.ReadLine()) != null;) yield return line;
    }

    static bool Run(string[] words)
    {
        if (words.Length == 0 || words[0].StartsWith("#")) return true;
        try
        {
            switch (words[0])
            {
                case "quit": return false;
                case "frames": EngineHost.RunFrames(int.Parse(words[1])); return true;
                case "scene": SceneController.Instance.FadeChangeScene(Enum.Parse<Scene>(words[1])); break;
                case "create": GameScenes.Create(GameType(words[1])); break;
                case "press": EngineHost.Tap(Target(words[1..], 0, out _)); break;
                case "hold": EngineHost.Hold(Target(words[1..], 1, out int[] frames), frames[0]); break;
                case "scroll": ((RectTransform)Target(words[1..], 1, out int[] pixels).transform).anchoredPosition += new Vector2(0, pixels[0]); break;
                case "key": EngineHost.PressKey(Enum.Parse<KeyCode>(words[1])); break;
                case "call": Call(words[1], words.Skip(2).ToArray()); break;
                default: Console.WriteLine("unknown command: " + words[0]); return true;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine((e as TargetInvocationException)?.InnerException?.ToString() ?? e.Message);
        }
        EngineHost.RunFrames(FramesAfterCommand);
        return true;
    }

    // The live object at the typed path, which the command's `count` numbers follow, then n, the n-th (0 first).
    static GameObject Target(string[] words, int count, out int[] numbers)
    {
        int index = 0;
        bool indexed = words.Length > count + 1 && words[^(count + 1)..].All(w => int.TryParse(w, out _)) && int.TryParse(words[^1], out index);
        int end = words.Length - count - (indexed ? 1 : 0);
        numbers = words[end..(end + count)].Select(int.Parse).ToArray();
        string path = string.Join(' ', words[..end]);
        return EngineHost.Find(path, index) ?? throw new ArgumentException("no live " + path);
    }

    // A type of the game's, or of the engine's (e.g. InputField, to type into it).
    static Type GameType(string name) =>
        typeof(AppData).Assembly.GetTypes().Concat(typeof(Component).Assembly.GetTypes()).FirstOrDefault(t => t.Name == name || t.FullName == name)
        ?? throw new ArgumentException("no type " + name);

    // Calls a member of the live component of that type, converting the typed words to its parameters.
    static void Call(string target, string[] words)
    {
        int dot = target.LastIndexOf('.');
        Type type = GameType(target.Substring(0, dot));
        string member = target.Substring(dot + 1);
        object component = typeof(UnityEngine.Object).GetMethod(nameof(UnityEngine.Object.FindObjectOfType))
            .MakeGenericMethod(type).Invoke(null, null) ?? throw new ArgumentException("no live " + type.Name);
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;
        PropertyInfo property = type.GetProperty(member, all);
        if (property?.GetSetMethod() != null && words.Length == 1)
        {
            property.SetValue(component, Convert(words[0], property.PropertyType));
            return;
        }
        MethodInfo method = type.GetMethods(all).First(m => m.Name == member && m.GetParameters().Count(p => !p.IsOptional) <= words.Length && m.GetParameters().Length >= words.Length);
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = parameters.Select((p, i) => i < words.Length ? Convert(words[i], p.ParameterType) : p.DefaultValue).ToArray();
        method.Invoke(component, values);
    }

    static object Convert(string word, Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsEnum ? Enum.Parse(type, word) : System.Convert.ChangeType(word, type, System.Globalization.CultureInfo.InvariantCulture);
    }
}
