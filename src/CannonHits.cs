/*
 * Serializable group of hit zones: one mouth zone and a list of body zones.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CannonHits
{
    public int BodyCount { get { return body.Count; } }

    public HitZone mouth;

    public List<HitZone> body = new List<HitZone>();
}
