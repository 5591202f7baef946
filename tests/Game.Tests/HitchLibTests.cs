/*
 * Checks three library behaviours in isolation: that GameEvent.Raise copes with listeners leaving
 * and joining during a raise, that a translate tween ends exactly on its target, and that an
 * IntReference reads either its constant or its variable.
 */
using System.Collections.Generic;
using HitchLib;
using UnityEngine;
using Xunit;

public class HitchLibTests
{
    class Listener : IGameEventListener
    {
        public int calls;
        public System.Action onRaise;
        public void OnEventRaised() { calls++; onRaise?.Invoke(); }
    }

    [Fact]
    public void EventRaisedWhileListenersUnregisterAndRegister()
    {
        GameEvent e = ScriptableObject.CreateInstance<GameEvent>();
        Listener first = new Listener(), second = new Listener(), third = new Listener(), late = new Listener();
        // First drops itself and adds late; second drops third. So the first raise calls only
        // first and second, and the second raise calls only second and late.
        first.onRaise = () => { e.UnregisterListener(first); e.RegisterListener(late); };
        second.onRaise = () => e.UnregisterListener(third);
        e.RegisterListener(first);
        e.RegisterListener(second);
        e.RegisterListener(third);
        e.Raise();
        Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { first.calls, second.calls, third.calls, late.calls });
        e.Raise();
        Assert.Equal(new[] { 1, 2, 0, 1 }, new[] { first.calls, second.calls, third.calls, late.calls });
    }

    [Fact]
    public void TweenEndsOnItsTargetFromTheCurrentValue()
    {
        Transform t = Scenes.Add<Transform>("tweened");
        MonoBehaviour runner = t.gameObject.AddComponent<MonoBehaviour>();
        t.gameObject.SetActive(true);
        t.localPosition = new Vector3(1, 2, 3);
        List<float> seen = new List<float>();
        runner.StartCoroutine(Tweening.TransTranslate(t, null, new Vector3(5, 2, 3), 0.1f, Easing.EASE_QUAD_OUT));
        // Twenty frames of 0.03 s cover 0.6 s, well past the 0.1 s tween, so x must have settled
        // at exactly 5. The first frame must already lie strictly between 1 and 5.
        for (int i = 0; i < 20; i++)
        {
            Engine.RunFrame(0.03f);
            seen.Add(t.localPosition.x);
        }
        Assert.Equal(5f, t.localPosition.x);
        Assert.True(seen[0] > 1f && seen[0] < 5f);
        Object.Destroy(t.gameObject);
    }

    [Fact]
    public void IntReferenceReadsItsConstantOrItsVariable()
    {
        IntVariable v = ScriptableObject.CreateInstance<IntVariable>(x => x.value = 7);
        // useConstant is left unset, yet the assert expects 3, so a fresh IntReference reads its
        // constant by default; the implicit conversion to int does the read.
        int constant = new IntReference { constantValue = 3, variable = v };
        int shared = new IntReference { useConstant = false, constantValue = 3, variable = v };
        Assert.Equal(3, constant);
        Assert.Equal(7, shared);
    }
}
