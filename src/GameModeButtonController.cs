/*
 * Component with empty Start and Update; it has no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameModeButtonController : MonoBehaviour
{
    void Start()
    {
       
    }

    void Update()
    {
        
    }
}
