/*
 * When its animator state exits, moves a scene object found by name back to where it stood at
 * Awake and hides its child sprite.
 */
using UnityEngine;

public partial class ResetShooterBehaviour : StateMachineBehaviour
{
    [SerializeField]
    private string ShooterAnchor;

    private GameObject shooter;
    private SpriteRenderer sprite;
    private Vector3 origin;

    private void Awake()
    {
        // Looked up once; if no object has this name, exiting the state does nothing.
        shooter = GameObject.Find(ShooterAnchor);
        if (shooter)
        {
            sprite = shooter.GetComponentInChildren<SpriteRenderer>();

            origin = shooter.transform.position;
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (shooter)
        {
            shooter.transform.position = origin;
            sprite.enabled = false;
        }
    }
}
