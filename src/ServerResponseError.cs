/*
 * Holds one error entry from a server reply and logs it.
 */
using System;
using UnityEngine;

[Serializable]
public class ServerResponseError
{
    /// <summary>
    /// Fields missing from the parsed JSON keep the UNDEFINED text.
    /// </summary>
    public string error_title = "UNDEFINED";
    public string error_id = "UNDEFINED";
    public string error_text = "UNDEFINED";

    public void Print()
    {
        Debug.LogWarning("Server Response Error " + error_title + " with ID " + error_id + ": " + error_text);
    }
}
