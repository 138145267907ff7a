/*
 * Reads the horizontal input axis each frame, turns the object to face left or right, and feeds
 * the axis size to the animator as "Forward".
 */
using UnityEngine;

public class CharacterMotion : MonoBehaviour
{

    private Animator animator;


    // Use this for initialization
    void Start()
    {
        animator = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        float value = Input.GetAxis("Horizontal");

        Vector3 newAngle = transform.localEulerAngles;
        // When the input is exactly zero, neither branch runs, so the object keeps its last
        // facing.
        if (value < 0)
        {
            newAngle.y = 180f;
        }
        else if (value > 0)
        {
            newAngle.y = 0;
        }

        transform.localRotation = Quaternion.Euler(newAngle);

        // The absolute value makes left and right movement drive the same forward animation speed.
        animator.SetFloat("Forward", Mathf.Abs(value));
    }
}
