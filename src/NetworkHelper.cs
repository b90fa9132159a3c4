/*
 * Posts an object as UTF-8 JSON and passes the response text to an optional callback.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public static class NetworkHelper {
	/// <summary>
	/// Must be run with StartCoroutine and resumes when the request finishes. On error it only
	/// logs, so the callback runs only on success.
	/// </summary>
	public static IEnumerator HttpSendJson(string url, object obj, Action<string> callback = null)
    {
        var jsonRequest = JsonUtility.ToJson(obj);
        var headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");

        using (WWW www = new WWW(url, Encoding.UTF8.GetBytes(jsonRequest), headers))
        {
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("Error Sending Error to Server: " + www.error);
            }
            else
            {
                Debug.Log(www.text);
                if (callback != null) { 
                    callback(www.text);
                }
            }
        }
    }
}
