// Stand-in for the iTween plug-in: a tween component that interpolates over virtual time (Time.deltaTime in Update) with
// delay, ease and loop, and calls onupdate/oncomplete by method name through GameObject.SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// This stub has only five ease curves, unlike iTween, which offers many more (such as the
    /// in-out and bounce forms). An easetype string naming any other curve makes Enum.Parse throw
    /// here.
    /// </summary>
    public enum EaseType { linear, easeInSine, easeInCubic, easeOutCubic, easeOutExpo }
    /// <summary>
    /// There is no pingPong here, unlike iTween, which can also run a tween back and forth.
    /// </summary>
    public enum LoopType { none, loop }

    string type;
    Dictionary<string, object> args;
    float time, delay, percent;
    EaseType ease;
    LoopType loop;
    bool started, ended, paused;
    Vector3 from, to;

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        // This stub silently drops the last argument when the count is odd, unlike iTween, which
        // logs an error and returns null.
        for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void ValueTo(GameObject target, Hashtable args) => Launch(target, args, "value");
    public static void MoveTo(GameObject target, Hashtable args) => Launch(target, args, "move");
    public static void ScaleTo(GameObject target, Vector3 scale, float time) => Launch(target, Hash("scale", scale, "time", time), "scale");
    public static void RotateAdd(GameObject target, Hashtable args) => Launch(target, args, "rotate");

    // Jumps to the given scale at once and tweens back to the current one.
    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        var tween = Launch(target, args, "scale");
        tween.started = true;
        tween.to = target.transform.localScale;
        tween.from = tween.Vector("scale", tween.to);
        target.transform.localScale = tween.from;
    }

    public static int Count(GameObject target) => Tweens(target, null).Count;
    public static void Stop(GameObject target) => Stop(target, null);
    public static void Stop(GameObject target, string type)
    {
        foreach (var tween in Tweens(target, type))
        {
            tween.ended = true;
            Destroy(tween);
        }
    }
    public static void Pause(GameObject target, string type) { foreach (var tween in Tweens(target, type)) tween.paused = true; }
    public static void Resume(GameObject target, string type) { foreach (var tween in Tweens(target, type)) tween.paused = false; }

    static List<iTween> Tweens(GameObject target, string type)
    {
        var list = new List<iTween>();
        foreach (var tween in target.GetComponents<iTween>())
            if (!tween.ended && (type == null || string.Equals(tween.type, type, StringComparison.OrdinalIgnoreCase))) list.Add(tween);
        return list;
    }

    static iTween Launch(GameObject target, Hashtable hash, string type)
    {
        var tween = target.AddComponent<iTween>();
        tween.type = type;
        tween.args = new Dictionary<string, object>();
        foreach (DictionaryEntry entry in hash) tween.args[entry.Key.ToString().ToLowerInvariant()] = entry.Value;
        tween.time = tween.Float("time", 1f);
        tween.delay = tween.Float("delay", 0f);
        tween.ease = tween.args.TryGetValue("easetype", out var e) ? (e is string s ? (EaseType)Enum.Parse(typeof(EaseType), s, true) : (EaseType)e) : EaseType.easeOutExpo;
        tween.loop = tween.args.TryGetValue("looptype", out var l) ? (l is string t ? (LoopType)Enum.Parse(typeof(LoopType), t, true) : (LoopType)l) : LoopType.none;
        return tween;
    }

    float Float(string key, float fallback) => args.TryGetValue(key, out var v) ? Convert.ToSingle(v) : fallback;

    // The Vector3 under `key`, or `basis` with the x/y/z keys given put in.
    Vector3 Vector(string key, Vector3 basis)
    {
        if (args.TryGetValue(key, out var v)) return (Vector3)v;
        return new Vector3(Float("x", basis.x), Float("y", basis.y), Float("z", basis.z));
    }

    bool IsLocal => args.TryGetValue("islocal", out var v) && (bool)v;

    void Begin()
    {
        var tr = transform;
        switch (type)
        {
            case "value": from = new Vector3(Float("from", 0f), 0, 0); to = new Vector3(Float("to", 0f), 0, 0); break;
            case "move": from = IsLocal ? tr.localPosition : tr.position; to = Vector("position", from); break;
            case "scale": from = tr.localScale; to = Vector("scale", from); break;
            case "rotate": from = tr.localEulerAngles; to = from + Vector("amount", Vector3.zero); break;
        }
    }

    void Update()
    {
        if (ended || paused) return;
        if (0 < delay && 0 < (delay -= Time.deltaTime)) return;
        if (!started)
        {
            started = true;
            Begin();
        }
        percent = 0 < time ? Math.Min(1f, percent + Time.deltaTime / time) : 1f;
        Apply(Ease(percent));
        if (percent < 1f) return;
        switch (loop)
        {
            case LoopType.none: ended = true; Destroy(this); break;
            default: percent = 0; break;
        }
        Send("oncomplete", Param("oncompleteparams"));
    }

    void Apply(float t)
    {
        Vector3 v = from + (to - from) * t;
        var tr = transform;
        switch (type)
        {
            case "value": Send("onupdate", v.x); return;
            case "move": if (IsLocal) tr.localPosition = v; else tr.position = v; break;
            case "scale": tr.localScale = v; break;
            case "rotate": tr.localEulerAngles = v; break;
        }
        Send("onupdate", Param("onupdateparams"));
    }

    float Ease(float p)
    {
        switch (ease)
        {
            case EaseType.easeInSine: return 1f - MathF.Cos(p * MathF.PI / 2f);
            case EaseType.easeInCubic: return p * p * p;
            case EaseType.easeOutCubic: return 1f - (1f - p) * (1f - p) * (1f - p);
            case EaseType.easeOutExpo: return 1f <= p ? 1f : 1f - MathF.Pow(2f, -10f * p);
            default: return p;
        }
    }

    object Param(string key) => args.TryGetValue(key, out var v) ? v : null;

    // Calls the method named under `key` on `<key>target` (default: the tweened object).
    void Send(string key, object value)
    {
        if (!args.TryGetValue(key, out var method) || method == null) return;
        var target = args.TryGetValue(key + "target", out var t) ? t as GameObject : gameObject;
        if (!target) return;
        if (value == null) target.SendMessage(method.ToString());
        else target.SendMessage(method.ToString(), value);
    }
}
