/*
 * Drives a character's Animator purely through named triggers. The one-shot methods fire wave,
 * intro, outro and amazed states, and Idle starts two endless coroutines that fire a blink and an
 * alternate idle at randomized intervals. Awake finds the Animator among the children, so it is
 * ready before Start calls Idle.
 */
using System.Collections;
using UnityEngine;

public class HideAndSeekCharacterController : MonoBehaviour
{
    [SerializeField] [Header("Blink System")]
    private float m_BlinkConstant = 3.5f;
    private Vector2 m_BlinkVariance = new Vector2(-0.5f, 0.5f);

    [SerializeField] [Header("Random Idle System")]
    private float m_IdleConstant = 8.5f;

    private Vector2 m_IdleVariance = new Vector2(-0.5f, 0.5f);

    Animator _Animator;

    private void Awake() {
		_Animator = GetComponentInChildren<Animator>();
	}

    void Start() {
		Idle();
	}
	
    public void Wave() {
        _Animator.SetTrigger("WAVE");
    }

    public void Intro() {
        _Animator.SetTrigger("COUNTDOWN");
        _Animator.SetTrigger("CAN_EXIT_IDLE");
    }
    
    public void Outro() {
        _Animator.SetTrigger("VICTORY");
        _Animator.SetTrigger("CAN_EXIT_IDLE");
    }
    
    public void Amazed(int id = 0) {
        _Animator.SetInteger("AMAZED_RND", id);
        _Animator.SetTrigger("AMAZED");
        _Animator.SetTrigger("CAN_EXIT_IDLE");
    }
    
    /// <summary>
    /// Each call starts a new pair of loops, and the loops never exit by themselves.
    /// </summary>
    public void Idle() {
        StartCoroutine(CoHandleBlinking());
        StartCoroutine(CoHandleRandomIdle());
    }
    
    IEnumerator CoHandleBlinking() {        
        while(true) {
            // Each wait is the constant plus a uniform offset from the variance range: with 3.5
            // and (-0.5, 0.5) a blink fires every 3 to 4 seconds.
            yield return new WaitForSeconds(m_BlinkConstant + Random.Range(m_BlinkVariance.x, m_BlinkVariance.y));
            
            _Animator.SetTrigger("BLINK");
        }
    }

    IEnumerator CoHandleRandomIdle() {        
        while(true) {
            // Same scheme as blinking: 8.5 plus an offset in (-0.5, 0.5) gives an alternate idle
            // every 8 to 9 seconds.
            yield return new WaitForSeconds(m_IdleConstant + Random.Range(m_IdleVariance.x, m_IdleVariance.y));
            
            _Animator.SetTrigger("IDLE_02");
        }
    }
}
