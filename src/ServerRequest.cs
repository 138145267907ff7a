/*
 * Describes one server call: its relative URL, form, optional subkey path and the callbacks
 * ServerController runs on success or failure. Send hands the request to the game manager's
 * ServerController.
 */
using UnityEngine;
using UnityEngine.Events;

public class ServerRequest
{
    public string url;
    public UnityAction positiveAction;
    public UnityAction<ServerResponse> negativeAction = null;
    public string subkey = null;

    public WWWForm form;
    public bool fakePost;

	public ServerRequest(string url)
	{
		this.url = url;

        // By default, failures print the server's errors; assigning negativeAction replaces this.
        negativeAction = PrintServerError;
	}

    public virtual void Send()
    {
        GameManager.Instance.ServerController.SendRequest(this);
    }

    private static void PrintServerError(ServerResponse response)
    {
        if (response.rawData != null)
        {
            var errors = ServerController.DeserializeData<System.Collections.Generic.List<ServerResponseError>>(response.rawData.ToString(), "errors");
            if (errors != null)
            {
                foreach (var error in errors)
                {
                    error.Print();
                }
            }
        }
        else
        {
            Debug.Log("Could not fetch data from request");
        }
    }
}

public class ServerRequest<T> : ServerRequest
{
    /// <summary>
    /// Hides the base field; SendRequestCo&lt;T&gt; calls this one with the deserialized T.
    /// </summary>
    public new UnityAction<T> positiveAction;

    public ServerRequest(string url) : base(url)
    {
    }

    /// <summary>
    /// The override is needed because here this is typed ServerRequest&lt;T&gt;, so the generic
    /// SendRequest overload is chosen.
    /// </summary>
    public override void Send()
    {
        GameManager.Instance.ServerController.SendRequest(this);
    }
}
