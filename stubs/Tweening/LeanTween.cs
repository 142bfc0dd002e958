// Stand-in for the LeanTween plug-in (global namespace): LeanTween, LTDescr, LeanTweenType — the calls the game
// makes. Tweens really run: each frame (StandIn.Runtime.FrameDone) they advance by Time.deltaTime, apply the
// eased value, call onUpdate, and loop (clamp restarts, ping-pong reverses); a tween stops when its
// GameObject is destroyed or LeanTween.cancel is called for it.
using System;
using StandIn.Tweening;
using UnityEngine;

public enum LeanTweenType
{
    notUsed, linear,
    easeInQuad, easeOutQuad, easeInOutQuad,
    easeInCubic, easeOutCubic, easeInOutCubic,
    easeInSine, easeOutSine, easeInOutSine,
    easeInBack, easeOutBack, easeInOutBack,
    easeOutElastic, easeInBounce, easeOutBounce,
}

public class LTDescr : TweenCore
{
    // What onUpdate is given: the value of a value tween; for other tweens the eased ratio.
    internal float m_float;
    internal Color m_color;
    internal Vector3 m_vector;
    private Action<float> m_onUpdateFloat;
    private Action<Color> m_onUpdateColor;
    private Action<Vector3> m_onUpdateVector3;

    internal LTDescr(Action begin, Action<LTDescr, float> apply)
    {
        m_begin = begin;
        m_apply = t =>
        {
            m_float = t;
            apply?.Invoke(this, t);
            m_onUpdateFloat?.Invoke(m_float);
            m_onUpdateColor?.Invoke(m_color);
            m_onUpdateVector3?.Invoke(m_vector);
        };
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        string name = easeType.ToString();
        m_ease = Easing.Get(name.StartsWith("ease") ? name.Substring(4) : name);
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate) { m_onUpdateFloat = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Color> onUpdate) { m_onUpdateColor = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Vector3> onUpdate) { m_onUpdateVector3 = onUpdate; return this; }
    public LTDescr setLoopPingPong() { SetLoop(LoopMode.PingPong, -1); return this; }
    public LTDescr setLoopClamp() { SetLoop(LoopMode.Restart, -1); return this; }
}

public static class LeanTween
{
    private static LTDescr Run(GameObject owner, float time, Action begin, Action<LTDescr, float> apply)
    {
        var d = new LTDescr(begin, apply);
        d.Start(owner, time);
        return d;
    }

    // ---- value -------------------------------------------------------------------------------

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
        => Run(gameObject, time, null, (d, t) => d.m_float = Mathf.LerpUnclamped(from, to, t));

    public static LTDescr value(GameObject gameObject, Color from, Color to, float time)
        => Run(gameObject, time, null, (d, t) => d.m_color = Color.LerpUnclamped(from, to, t));

    public static LTDescr value(GameObject gameObject, Vector3 from, Vector3 to, float time)
        => Run(gameObject, time, null, (d, t) => d.m_vector = Vector3.LerpUnclamped(from, to, t));

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
        => value(gameObject, from, to, time).setOnUpdate(callOnUpdate);

    public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time)
        => value(gameObject, from, to, time).setOnUpdate(callOnUpdate);

    public static LTDescr value(GameObject gameObject, Action<Vector3> callOnUpdate, Vector3 from, Vector3 to, float time)
        => value(gameObject, from, to, time).setOnUpdate(callOnUpdate);

    /// <summary>Moves a UI element's anchoredPosition3D.</summary>
    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time)
    {
        Vector3 from = default;
        return Run(rectTrans.gameObject, time, () => from = rectTrans.anchoredPosition3D,
            (d, t) => rectTrans.anchoredPosition3D = Vector3.LerpUnclamped(from, to, t));
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        var tr = gameObject.transform;
        Vector3 from = default;
        return Run(gameObject, time, () => from = tr.localScale, (d, t) => tr.localScale = Vector3.LerpUnclamped(from, to, t));
    }

    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) => scale(rectTrans.gameObject, to, time);

    /// <summary>Turns by add degrees about a world-space axis.</summary>
    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        var tr = gameObject.transform;
        Quaternion from = default;
        return Run(gameObject, time, () => from = tr.rotation, (d, t) => tr.rotation = Quaternion.AngleAxis(add * t, axis) * from);
    }

    /// <summary>Turns by add degrees about an axis of the object's own (local) frame.</summary>
    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
    {
        var tr = gameObject.transform;
        Quaternion from = default;
        return Run(gameObject, time, () => from = tr.localRotation, (d, t) => tr.localRotation = from * Quaternion.AngleAxis(add * t, axis));
    }

    public static LTDescr rotateAroundLocal(RectTransform rectTrans, Vector3 axis, float add, float time)
        => rotateAroundLocal(rectTrans.gameObject, axis, add, time);

    /// <summary>Fades the alpha of the element's UI Graphic (or CanvasGroup); with neither, the tween only holds the value.</summary>
    public static LTDescr alpha(RectTransform rectTrans, float to, float time)
    {
        var go = rectTrans.gameObject;
        (Func<float> get, Action<float> set)? target = null;
        float from = 1f;
        return Run(go, time, () =>
        {
            target = TweenRunner.AlphaOf(go);
            if (target != null) from = target.Value.get();
        }, (d, t) =>
        {
            d.m_float = Mathf.LerpUnclamped(from, to, t);
            target?.set(d.m_float);
        });
    }

    // ---- cancel ------------------------------------------------------------------------------

    /// <summary>Stops every tween of the object where it stands, without completing it.</summary>
    public static void cancel(GameObject gameObject)
    {
        if (!ReferenceEquals(gameObject, null)) TweenRunner.Stop(t => t is LTDescr && ReferenceEquals(t.m_owner, gameObject));
    }

    public static void cancel(RectTransform rectTrans)
    {
        if (!ReferenceEquals(rectTrans, null)) cancel(rectTrans.gameObject);
    }
}
