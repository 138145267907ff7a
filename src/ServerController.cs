/*
 * Sends HTTP requests to the server's /api/ endpoints and turns the JSON replies into callbacks.
 * SendRequest starts a coroutine that builds a ServerResponse. That response drives GetData, which
 * makes the WWW call with a LanguageCode header, yields the body text and then raises
 * OnResponseReceivedEvent. On success, an optional slash-separated subkey narrows the body, and
 * the request's positive action runs; generic requests first get the body deserialized with
 * Newtonsoft. On failure the negative action receives the response. Static helpers read JSON
 * children, deserialize data and collect server error messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Field names match the JSON keys one to one, so a reply can be read straight into this type.
/// </summary>
[Serializable]
public class MetaStoreData
{
    public int id;
    public string title;
    public string description;
    public string url_apple;
    public string url_google;
    public bool is_active;
    public int position;
    public string bg_image;
    public string icon;
}

public class ServerController : MonoBehaviour
{
    public string serverURI;

    /// <summary>
    /// ServerResponse raises this when each request finishes, whether it succeeded or failed.
    /// </summary>
    public event Action<ServerResponse> OnResponseReceivedEvent;

    internal void NotifyEditor(ServerResponse serverResponse)
    {
        if (OnResponseReceivedEvent != null)
        {
            OnResponseReceivedEvent(serverResponse);
        }
    }

    public void SendRequest(ServerRequest serverRequest)
    {
        StartCoroutine(SendRequestCo(serverRequest));
    }

    public void SendRequest<T>(ServerRequest<T> serverRequest)
    {
        StartCoroutine(SendRequestCo(serverRequest));
    }

    private IEnumerator SendRequestCo(ServerRequest serverRequest)
    {
        // A non-null form makes WWW send a POST; the dummy field gives the request a body when
        // fakePost asks for a POST with no form data.
        if (serverRequest.fakePost && serverRequest.form == null)
        {
            serverRequest.form = new WWWForm();
            serverRequest.form.AddField("POST_Dummy", 0);
        }

        ServerResponse serverResponse = new ServerResponse(this, serverRequest.url, serverRequest.form);
        // Waits until ServerResponse has run GetData to the end and set status.
        yield return serverResponse.coroutine;

        if (serverResponse.status)
        {
			if (serverResponse.dataResponse != null && !string.IsNullOrEmpty(serverResponse.dataResponse) && !string.IsNullOrEmpty(serverRequest.subkey)) //if we have dataresponse, sort it
			{
				serverResponse.dataResponse = GetRecursiveSubkey(serverResponse.dataResponse, serverRequest.subkey);
			}

            if (serverRequest.positiveAction != null)
            {
                serverRequest.positiveAction.Invoke();
            }
        }
        else
        {
            Debug.LogWarning("Server request to " + serverRequest.url + " was not successful. Servertime now: " + System.DateTime.UtcNow.ToString());
            
            if (serverRequest.negativeAction != null)
            {
                serverRequest.negativeAction.Invoke(serverResponse);
            }
        }
    }

    private IEnumerator SendRequestCo<T>(ServerRequest<T> serverRequest)
    {
        if (serverRequest.fakePost && serverRequest.form == null)
        {
            serverRequest.form = new WWWForm();
            serverRequest.form.AddField("POST_Dummy", 0);
        }

        ServerResponse serverResponse = new ServerResponse(this, serverRequest.url, serverRequest.form);
        yield return serverResponse.coroutine;

        if (serverResponse.status)
        {
			if (serverResponse.dataResponse != null && !string.IsNullOrEmpty(serverResponse.dataResponse))
			{
				if (!string.IsNullOrEmpty(serverRequest.subkey))
				{//if we have dataresponse, sort it
					serverResponse.dataResponse = GetRecursiveSubkey(serverResponse.dataResponse, serverRequest.subkey);
				}

				if (serverRequest.positiveAction != null)
				{
					// The possibly narrowed JSON is converted into T with Newtonsoft before the
					// callback gets it.
					serverRequest.positiveAction.Invoke(JsonConvert.DeserializeObject<T>(serverResponse.dataResponse));
				}
			}
        }
        else
        {
            Debug.LogWarning("Server request to " + serverRequest.url + " was not successful");

            if (serverRequest.negativeAction != null)
            {
                serverRequest.negativeAction.Invoke(serverResponse);
            }
        }
    }

	/// <summary>
	/// Reads one key per path segment. Example: subkey Body/Subbody/Result on
	/// {"Body":{"Subbody":{"Result":5}}} reads Body, then Subbody, and returns 5. Each step in
	/// between must be a JSON object, since GetJSONChild parses it again.
	/// </summary>
	private string GetRecursiveSubkey(string data, string subkey) //subkey like: Body/Subbody/Result 
	{
		string[] subkeyList = subkey.Split('/');

		for (int i = 0; i < subkeyList.Length; i++)
		{
			data = GetJSONChild(data, subkeyList[i]);
		}

		return data;
	}

	public IEnumerator GetData(string _url, WWWForm form = null)
	{
        // Example: serverURI S and _url items give S/api/items.
        string fullUrl = serverURI + "/api/" + _url;
        Dictionary<string, string> headers = new Dictionary<string, string>();
        byte[] rawData = null;
		if (form != null)
		{
            rawData = form.data;
        }
        headers.Add("LanguageCode", I2.Loc.LocalizationManager.CurrentLanguageCode.ToString());
		// Passing rawData makes this a POST; null keeps it a GET.
		using (WWW www = new WWW(fullUrl, rawData, headers))
		{
			while (!www.isDone)
			{
				// Each null is passed on by ServerResponse and stored as rawData, so a failed
				// request leaves rawData null.
				yield return null;
            }

            if (!string.IsNullOrEmpty(www.error))
            {
                // Handle customized error codes
                HandleWWWError(fullUrl, www.error);
            }
            else
            {
                // The body text is the last value yielded, and ServerResponse keeps it as rawData.
                yield return www.text;
            }
        }
    }

    private void HandleWWWError(string fullUrl, string error)
    {
        // Expects the error text to start with a three-digit status. Example: 404 Not Found parses
        // to 404 and reaches the default branch; shorter text, or text whose first three
        // characters do not parse, only logs that no code was found.
        if(error.Length >= 3)
        {
            int errorCode = -1;
            if (int.TryParse(error.Substring(0, 3), out errorCode))
            {
                HandleWWWErrorWithErrorCode(fullUrl, error, errorCode);
                return;
            }
        }
        Debug.LogError("No errorcode found.");
    }

    private void HandleWWWErrorWithErrorCode(string fullUrl, string error, int errorCode)
    {
        switch (errorCode)
        {
            case 401:
                Debug.LogWarning("401: Unauthorized User for " + fullUrl);
                break;
            case 422:
                Debug.LogWarning("422: Unprocessable Entity for " + fullUrl);
                break;
            case 500:
                Debug.LogWarning("500: Server Error " + fullUrl);
                break;
            default:
                Debug.LogError("Request to " + fullUrl + " has following unhandled WWW error code: " + errorCode);
                break;
        }
    }

    //utility methods
	public static void HandleCustomServerErrors(string data)
    {
        // If the "errors" key is missing, the result is null and nothing is printed.
        List<ServerResponseError> errors = DeserializeData<List<ServerResponseError>>(data, "errors");

        foreach (ServerResponseError error in errors ?? new List<ServerResponseError>())
        {
            error.Print();
        }
    }

    public static string GetErrorStringFromResponse(ServerResponse response)
    {
        // Puts each error_text on its own line. Example: errors with texts A and B give A, a
        // newline, then B; with no errors the default text stays.
        string result = "UNEXPECTED ERROR";
        if (response != null && response.rawData != null && !string.IsNullOrEmpty(response.rawData.ToString()))
        {
            List<ServerResponseError> errors = DeserializeData<List<ServerResponseError>>(response.rawData.ToString(), "errors");
            // A missing "errors" key gives null here, which keeps the default message.
            if (errors != null && errors.Count > 0)
            {
                result = string.Empty;
                foreach (ServerResponseError error in errors)
                {
                    if (result != string.Empty) 
                    {
                        result += Environment.NewLine;
                    }
                    result += error.error_text;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// With a subKey the child is pulled out and parsed by Newtonsoft, and a missing or null child
    /// gives default(T). Without one, the whole text goes to Unity's JsonUtility, which needs a
    /// top-level JSON object.
    /// </summary>
    public static T DeserializeData<T>(object cdData, string subKey = null)
    {
		if (cdData == null)
		{
			return default(T);
		}

		string data = cdData.ToString();

        if (!string.IsNullOrEmpty(subKey))
        {
            try
            {
                // Newtonsoft locates and parses the child, which may be an array such as "errors".
                var child = GetJSONChild(data, subKey);
                if(!string.IsNullOrEmpty(child))
                {
                    return child != null ? JsonConvert.DeserializeObject<T>(child) : default(T);
                }
                else
                {
                    return default(T);
                }
            }
            catch
            {
                // Any parse or conversion failure is thrown again as a plain Exception naming the
                // subkey and the data; the original exception is not attached.
                throw new Exception("Could not deserialize " + subKey + " on " + data);
            }
        }
        else
        {
            return JsonUtility.FromJson<T>(data);
        }
    }

    public static string GetJSONChild(string data, string key)
    {
        if(string.IsNullOrEmpty(data))
        {
            return string.Empty;
        }

        // JObject.Parse throws unless the text is a JSON object; indexing a missing key yields
        // null.
        Newtonsoft.Json.Linq.JToken node = Newtonsoft.Json.Linq.JObject.Parse(data)[key];

        if (node != null && node.Type != Newtonsoft.Json.Linq.JTokenType.Null)
        {
            // Objects and arrays come back as JSON text, and a string value comes back without its
            // quotes.
            return node.ToString();
        }
        // Null marks a missing key or a JSON null, unlike the empty string returned for empty
        // input.
        return null;
    }

    public static string URLToAsset(string s)
    {
        // Example: a/b/c becomes a___b___c.
        return s.Replace("/", "___");
    }
}
