/*
 * Holds one key and its value as a pair of text.
 */
using UnityEngine;

public class Translation
{
    public string key;
    public string value;
}
