/*
 * Checks the cannon timing state behaviour against a kraken built the way the cannon scene holds
 * it, calling the behaviour's enter, update and exit callbacks by hand instead of through an
 * animator. State builds a behaviour with a timing event and a normalized or absolute firing time;
 * Play enters it, steps the clock in 0.25 s frames with an update after each, then exits,
 * recording when a check first passes. The tests count animator triggers to see when, and how
 * often, an event is sent.
 */
using System.Collections.Generic;
using TimingEvents;
using UnityEngine;
using Xunit;

public class TimingEventTests : GameTest
{
    /// <summary>A kraken as the cannon scene holds it: animator, a mouth and one body zone.</summary>
    static KrakenController Kraken(out Animator animator)
    {
        GameObject go = Obj("Kraken");
        // Inactive while fields are wired, so the controller starts with its animator, hit zones
        // and timings already set.
        go.SetActive(false);
        animator = go.AddComponent<Animator>();
        var hits = new CannonHits { mouth = Obj("Mouth", go).AddComponent<HitZone>() };
        hits.body.Add(Obj("Body", go).AddComponent<HitZone>());
        KrakenController kraken = go.AddComponent<KrakenController>();
        Host.Wire(kraken, "animator", animator);
        Host.Wire(kraken, "cannonHits", hits);
        Host.Wire(kraken, "krakenTimings", new KrakenTimings());
        go.SetActive(true);
        return kraken;
    }

    static CannonEventBehaviour State(CannonTimingEvent timing, float normalizedTime, bool absolute = false, float absoluteTime = 0f)
    {
        CannonEventBehaviour state = ScriptableObject.CreateInstance<CannonEventBehaviour>();
        Host.Wire(state, "timing", timing);
        Host.Wire(state, "normalizedTime", normalizedTime);
        Host.Wire(state, "useAbsoluteTime", absolute);
        Host.Wire(state, "absoluteTime", absoluteTime);
        return state;
    }

    /// <summary>Runs the state as the animator would: entry, an update each frame for the given time, then exit.</summary>
    static void Play(StateMachineBehaviour state, Animator animator, float seconds, System.Func<bool> check = null, List<float> firedAt = null)
    {
        animator.Play("Intro");
        AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
        state.OnStateEnter(animator, info, 0);
        // Runs seconds / 0.25 frames, such as 8 for 2 s; the 0.001 margin keeps a rounding error
        // from adding one more frame.
        for (float t = 0; t < seconds - 0.001f; t += 0.25f)
        {
            Host.Step(0.25f);
            state.OnStateUpdate(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
            // Only the first time the check passes is kept; firedAt must be given whenever check
            // is.
            if (check != null && check() && firedAt.Count == 0) firedAt.Add(Time.time);
        }
        state.OnStateExit(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
    }

    [Fact]
    public void IntroFinishedStateStartsTheKrakensIdleLoopHalfwayThroughItsState()
    {
        KrakenController kraken = Kraken(out Animator animator);
        animator.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("Intro", 2f));
        var firedAt = new List<float>();

        Play(State(CannonTimingEvent.IntroFinished, 0.5f), animator, 2f, () => animator.GetBool("INTRO_FINISHED"), firedAt);

        // Halfway through the 2 s clip is 1 s, and the flag first shows at the 1.25 s frame.
        Assert.Equal(1.25f, firedAt[0], 3);
        Assert.Equal(KrakenController.Krakenstate.MOUTH_CLOSED, kraken.CurrentKrakenstate);
        Assert.Contains("MOUTH_CLOSED", Host.TriggersSet(animator));
    }

    [Fact]
    public void TimingsFireOnEntryAtZeroAtTheAbsoluteTimeAndOnExitOnlyAtOne()
    {
        Kraken(out Animator animator);
        animator.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip("Intro", 2f));
        int count(string trigger) => System.Linq.Enumerable.Count(Host.TriggersSet(animator), t => t == trigger);

        CannonEventBehaviour atEntry = State(CannonTimingEvent.StartEating, 0f);
        animator.Play("Intro");
        atEntry.OnStateEnter(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
        Assert.Equal(1, count("EATING"));

        var firedAt = new List<float>();
        Play(State(CannonTimingEvent.StartAngry, 0f, true, 0.45f), animator, 1f, () => count("ANGRY") > 0, firedAt);
        // Play ends 1 s after it started, so this is the time since entry: the first 0.25 s frame
        // at or past 0.45 s is 0.5 s.
        Assert.Equal(0.5f, firedAt[0] - (Time.time - 1f), 3);
        Assert.Equal(1, count("ANGRY"));

        // Left before its timestamp: 0.7 sends nothing, 1 sends on exit.
        Play(State(CannonTimingEvent.StartEating, 0.7f), animator, 0.5f);
        // Half a second is a quarter of the 2 s clip, short of 0.7.
        Assert.Equal(1, count("EATING"));
        Play(State(CannonTimingEvent.StartEating, 1f), animator, 0.5f);
        Assert.Equal(2, count("EATING"));
    }
}
