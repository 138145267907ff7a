/*
 * Indexes a list of effect objects by their object names in Awake and deactivates each one, so
 * effects start hidden; GetEffectByName hands them out by name. An unknown name logs a warning and
 * returns null.
 */
using System.Collections.Generic;
using UnityEngine;

public class FXManager : Singleton<FXManager>
{
    public List<GameObject> effects;

    Dictionary<string, GameObject> effectReferences;

    private void Awake()
    {
        effectReferences = new Dictionary<string, GameObject>();
        foreach (var effect in effects)
        {
            // Dictionary.Add throws on a repeated key, so two effects with the same name stop
            // Awake at the second one.
            effectReferences.Add(effect.name, effect);
            effect.SetActive(false); // deactivate all effects
        }
    }

    public GameObject GetEffectByName(string name)
    {
        if (effectReferences.ContainsKey(name))
        {
            return effectReferences[name];
        }
        Debug.LogWarning("Could not find effect with name " + name);
        return null;
    }
}
