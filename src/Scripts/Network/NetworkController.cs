/*
 * Posts a form to the game server as a coroutine and hands the callback one JsonData: the parsed
 * reply, or an object with success 0 and an error text when no server address is set, the request
 * fails or the reply is not JSON. Each request carries the logged-in player's id and key from
 * NetworkData and the client's id and version.
 */
using System;
using System.Collections;
using LitJson;
using UnityEngine;

// The logged-in player: id is -1 when logged out.
public static class NetworkData
{
	public static int id = -1;
	public static string key = "";
}

public static class NetworkController
{
	// The server's address is a setting: the environment variable GAME_SERVER_URL.
	public static string ServerUrl()
	{
		string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		// An empty variable counts as unset, and trailing slashes are cut down to exactly one, so
		// the path is appended with neither a doubled nor a missing slash.
		return string.IsNullOrEmpty(url) ? null : url.TrimEnd('/') + "/";
	}

	public static IEnumerator Send(string path, WWWForm form, Action<JsonData> callback)
	{
		string serverUrl = ServerUrl();
		if (serverUrl == null)
		{
			callback(Failure("No server address is set (GAME_SERVER_URL)."));
			yield break;
		}
		form.AddField("userid", NetworkData.id);
		form.AddField("key", NetworkData.key);
		form.AddField("clientid", HWMultiplayerManager.clientId);
		form.AddField("clientversion", HWMultiplayerManager.clientVersion);
		using WWW www = new WWW(serverUrl + path, form);
		yield return www;
		JsonData data;
		if (www.error != null)
		{
			data = Failure("Could not reach the server: " + www.error);
		}
		else
		{
			try
			{
				data = JsonMapper.ToObject(www.text);
			}
			catch (Exception)
			{
				data = Failure("The server sent an answer that could not be read.");
			}
		}
		callback(data);
	}

	private static JsonData Failure(string error)
	{
		// Serializing the message quotes and escapes it, so the text stays valid JSON whatever it
		// holds.
		return JsonMapper.ToObject("{\"success\":0,\"error\":" + System.Text.Json.JsonSerializer.Serialize(error) + "}");
	}
}
