/*
 * Runs one GetData call as a coroutine on the given owner and holds its result. Run steps the
 * enumerator by hand and keeps each yielded value as rawData, so the last one is the body text on
 * success. status becomes true only for a non-empty body, and ServerController is notified
 * afterwards.
 */
using System.Collections;
using UnityEngine;

public class ServerResponse
{
    public object rawData;
    public string url;
    public string fullResponse;
    public string dataResponse;
    public string changeResponse;
    public bool status;

    private IEnumerator target;

    public Coroutine coroutine { get; private set; }
    public ServerResponse(MonoBehaviour owner, string url, WWWForm form = null)
    {
        this.url = url;

        target = GameManager.Instance.ServerController.GetData(url, form);

        coroutine = owner.StartCoroutine(Run());
    }

    private IEnumerator Run()
    {
        while (target.MoveNext())
        {
            rawData = target.Current;
            yield return rawData;
        }

        if (rawData != null)
        {
            this.fullResponse = rawData.ToString();
            this.dataResponse = this.fullResponse;
            status = !string.IsNullOrEmpty(dataResponse);
        }
        else
        {
            Debug.LogWarning("Could not get raw data from response");
        }

        GameManager.Instance.ServerController.NotifyEditor(this);
    }
}
