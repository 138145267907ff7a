/*
 * Lazy singleton accessor. The first read of Instance searches the scene for an object of type T
 * and caches it. If none exists, it logs a warning and returns null, and the next read searches
 * again.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));
                if (instance == null)
                {
                    Debug.LogWarning("An instance of " + typeof(T) +
                        " is needed in the scene, but there is none.");
                }
            }

            return instance;
        }
    }

    /// <summary>
    /// Protected so derived classes can assign it themselves.
    /// </summary>
    protected static T instance;
}
