using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Has no behaviour yet.
/// </summary>
public class PostProcessSepia : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
