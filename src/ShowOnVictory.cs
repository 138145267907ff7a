/*
 * Hides its object in Start and shows it again a delay after the VictoryShowGui timing event,
 * setting the animator's Appear trigger. It registers with all timing events in Awake and
 * unregisters in OnDestroy. Victory and VictoryFinished are ignored.
 */
using UnityEngine;

public class ShowOnVictory : MonoBehaviour, TimingEvents.ITimingEventListener<TimingEvents.GameTimingEvent> {
    [SerializeField]
    Animator animator;

    [SerializeField]
    float delay;

    void Awake () {
        TimingEvents.TimingEventExtensions.RegisterToAll(this);

        if (animator == null) {
            // Falls back to an Animator on the same object; Appear checks again, since this can
            // still be null.
            animator = GetComponent<Animator>();
        }
    }

    private void OnDestroy () {
        TimingEvents.TimingEventExtensions.UnregisterFromAll(this);
    }


    void Start () {
        gameObject.SetActive(false);
    }

    public void Notify (TimingEvents.GameTimingEvent timing) {
        // VictoryShowGui shows the object after its delay; Invoke also runs while it is inactive.
        switch (timing){
        case TimingEvents.GameTimingEvent.Victory: {
                break;
            }
        case TimingEvents.GameTimingEvent.VictoryShowGui: {
                Invoke("Appear", delay);
                break;
            }
        case TimingEvents.GameTimingEvent.VictoryFinished: {
                break;
            }
        }
    }
    void Appear(){
        gameObject.SetActive(true);
        if (animator != null) {
            animator.SetTrigger("Appear");
        }
    }
}
