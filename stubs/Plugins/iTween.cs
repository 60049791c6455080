// Stand-in for the iTween tweening library (the MonoBehaviour iTween in the global namespace): MoveTo, ScaleTo,
// ShakePosition, Stop, Hash, Init and EaseType as the scripts call them. Tweens run in Update on the game clock
// (position in world space, scale local); when one ends it sends its "oncomplete" message (with "oncompleteparams"
// if given) to "oncompletetarget", or else to its own object, and a missing receiver is ignored. Keys are
// case-insensitive; defaults are iTween's own: time 1, delay 0, easetype easeOutExpo. A new tween of the same kind
// on an object replaces the running one, as iTween's conflict check does.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens run only by kind: Launch reads the value key, time, delay, easetype and the oncomplete
/// keys alone, so islocal, speed, looptype, onstart and onupdate have no effect here, unlike
/// iTween.
/// </summary>
public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInQuint,
        easeOutExpo,
        linear
    }

    private enum Kind
    {
        Move,
        Scale,
        Shake
    }

    private class Tween
    {
        public Kind kind;
        public Vector3 to;
        public Vector3 from;
        public float time;
        public float delay;
        public float elapsed;
        public bool started;
        public int launchFrame;
        public EaseType easeType;
        public Hashtable args;
    }

    private readonly List<Tween> m_Tweens = new List<Tween>();

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    public static void Init(GameObject target)
    {
        Of(target);
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Move, "position", args);
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Scale, "scale", args);
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        Launch(target, Kind.Scale, "scale", Hash("scale", scale, "time", time));
    }

    public static void ShakePosition(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Shake, "amount", args);
    }

    public static void Stop(GameObject target)
    {
        var tweener = target.GetComponent<iTween>();
        if (tweener != null)
        {
            // Only the tween list is cleared and the component stays on the object, where iTween
            // removes its components from the target. Either way, a stopped tween sends no
            // oncomplete.
            tweener.m_Tweens.Clear();
        }
    }

    private static iTween Of(GameObject target)
    {
        var tweener = target.GetComponent<iTween>();
        return tweener != null ? tweener : target.AddComponent<iTween>();
    }

    private static void Launch(GameObject target, Kind kind, string valueKey, Hashtable given)
    {
        var args = new Hashtable(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry entry in given)
        {
            args[entry.Key] = entry.Value;
        }

        var tween = new Tween();
        tween.kind = kind;
        // Only a Vector3 under the kind's key is read. iTween also takes a Transform there, or
        // separate x, y and z keys; here a missing or differently typed value throws on the cast.
        tween.to = (Vector3)args[valueKey];
        tween.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween.delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        tween.easeType = kind == Kind.Shake ? EaseType.linear : EaseType.easeOutExpo;
        if (args["easetype"] is EaseType)
        {
            tween.easeType = (EaseType)args["easetype"];
        }
        else if (args["easetype"] is string)
        {
            tween.easeType = (EaseType)Enum.Parse(typeof(EaseType), (string)args["easetype"], true);
        }
        tween.launchFrame = Time.frameCount;
        tween.args = args;

        var tweener = Of(target);
        tweener.m_Tweens.RemoveAll(t => t.kind == kind);
        tweener.m_Tweens.Add(tween);
    }

    private void Update()
    {
        foreach (var tween in m_Tweens.ToArray())
        {
            if (m_Tweens.Contains(tween) && tween.launchFrame != Time.frameCount)
            {
                Step(tween);
            }
        }
    }

    private void Step(Tween tween)
    {
        tween.elapsed += Time.deltaTime;
        if (tween.elapsed < tween.delay)
        {
            return;
        }

        if (!tween.started)
        {
            tween.started = true;
            tween.from = tween.kind == Kind.Scale ? transform.localScale : transform.position;
        }

        float percentage = tween.time > 0f ? Mathf.Min(1f, (tween.elapsed - tween.delay) / tween.time) : 1f;
        bool done = percentage >= 1f;
        float eased = done ? 1f : Ease(tween.easeType, percentage);
        switch (tween.kind)
        {
            case Kind.Move:
                transform.position = tween.from + (tween.to - tween.from) * eased;
                break;
            case Kind.Scale:
                transform.localScale = tween.from + (tween.to - tween.from) * eased;
                break;
            case Kind.Shake:
                float strength = 1f - percentage;
                transform.position = tween.from + new Vector3(
                    tween.to.x * strength * UnityEngine.Random.Range(-1f, 1f),
                    tween.to.y * strength * UnityEngine.Random.Range(-1f, 1f),
                    tween.to.z * strength * UnityEngine.Random.Range(-1f, 1f));
                break;
        }

        if (done)
        {
            m_Tweens.Remove(tween);
            Complete(tween.args);
        }
    }

    private void Complete(Hashtable args)
    {
        var message = args["oncomplete"] as string;
        if (message == null)
        {
            return;
        }

        var receiver = args["oncompletetarget"] as GameObject;
        if (receiver == null)
        {
            receiver = gameObject;
        }

        if (args.ContainsKey("oncompleteparams"))
        {
            receiver.SendMessage(message, args["oncompleteparams"]);
        }
        else
        {
            receiver.SendMessage(message);
        }
    }

    private static float Ease(EaseType easeType, float t)
    {
        switch (easeType)
        {
            case EaseType.easeInQuint:
                return t * t * t * t * t;
            case EaseType.easeOutExpo:
                return 1f - (float)Math.Pow(2, -10 * t);
            default:
                return t;
        }
    }
}
