/*
 * Sends signed queries to the game server as form posts and reports the result through a callback.
 * SendRequest checks the network, derives the address from the current social type and starts
 * WWWCoroutine on the Main instance. Failures that happen before the coroutine starts are reported
 * as ERROR. The coroutine polls each frame with a timeout. On success it first takes a device id
 * from the response if none is stored yet, then passes the text on.
 */
using Newtonsoft.Json.Linq;
using ZalmeNex;
using Garmerel.Native.Crossplatform;
using System;
using System.Collections;
using System.Net;
using UnityEngine;

namespace TALTETRA
{
	public class Server : IServer
	{
		protected ServerType serverType = ServerType.SERVER_TYPE_SOCIAL;

		protected SocialType socialType;

		/// <summary>
		/// This limit is compared with the difference between two DorbeVan timestamps, and a
		/// request is abandoned once that difference exceeds 20.
		/// </summary>
		protected int responseTimeout = 20;

		/// <summary>
		/// The counter numbers requests so that each response log line can be matched to its
		/// request. It is shared by all instances and is not incremented when the network is down.
		/// </summary>
		private static int _requestCounter;

		public ServerType GetServerType()
		{
			return serverType;
		}

		public void SetServerType(ServerType type)
		{
			serverType = type;
		}

		public SocialType GetSocialType()
		{
			return socialType;
		}

		public void SetSocialType(SocialType type)
		{
			socialType = type;
		}

		public string GetServerAddress()
		{
			string socialAddress = GetSocialAddress(socialType, IxbeTro.MakeTryRequests);
			return socialAddress;
		}

		/// <summary>
		/// The address always uses https. "try-" is prefixed when tryServer is true, and fb, vk or
		/// ok is placed in the host, with any other social type falling back to fb.
		/// </summary>
		protected string GetSocialAddress(SocialType socType, bool tryServer)
		{
			string text = "https://";
			text += ((!tryServer) ? string.Empty : "try-");
			text += "fairytale-";
			string socialName = "fb";
			if (socType == SocialType.VK)
			{
				socialName = "vk";
			}
			else if (socType == SocialType.OK)
			{
				socialName = "ok";
			}
			text = (text + socialName + ".gameserver.example") ?? "";
			return text + "/game.php";
		}

		/// <summary>
		/// With no network, the callback gets ERROR and null at once. Exceptions thrown while
		/// building or starting the request also become ERROR, carrying the message, plus the
		/// status for a WebException. A null callback is allowed on every path.
		/// </summary>
		public void SendRequest(Query query, Action<Request.ResponseStatus, string> callback)
		{
			if (!DeviceInfo.IsNetworkAvailable())
			{
				if (callback != null)
				{
					callback(Request.ResponseStatus.ERROR, null);
				}
				return;
			}
			_requestCounter++;
			try
			{
				string serverAddress = GetServerAddress();
				RequestState requestState = new RequestState();
				requestState.query = query;
				requestState.callback = callback;
				requestState.counter = _requestCounter;
				Debug.Log("<color=green> >>>>> [#" + requestState.counter + "] " + serverAddress + query.GetString() + "</color>");
				WWW www = new WWW(serverAddress, query.GetForm());
				Main.instance.StartCoroutine(WWWCoroutine(www, requestState));
			}
			catch (WebException ex)
			{
				if (callback != null)
				{
					callback(Request.ResponseStatus.ERROR, ex.Message + "\n" + ex.Status);
				}
			}
			catch (Exception ex2)
			{
				if (callback != null)
				{
					callback(Request.ResponseStatus.ERROR, ex2.Message);
				}
			}
		}

		private IEnumerator WWWCoroutine(WWW www, RequestState webRequestState)
		{
			int t = DorbeVan.GetTimestamp();
			while (!www.isDone)
			{
				int time = DorbeVan.GetTimestamp() - t;
				if (time > responseTimeout)
				{
					www.Dispose();
					Debug.Log("<color=red> <<<<< [#" + webRequestState.counter + "] Request timeout! Response longer then " + time + " s.</color>");
					if (webRequestState.callback != null)
					{
						webRequestState.callback(Request.ResponseStatus.ERROR, null);
					}
					yield break;
				}
				yield return null;
			}
			yield return www;
			if (www.error == null)
			{
				Debug.Log("<color=green> <<<<< [#" + webRequestState.counter + "] " + www.text + "</color>");
				TryParseUniqueId(www.text);
				if (webRequestState.callback != null)
				{
					webRequestState.callback(Request.ResponseStatus.READY, www.text);
				}
			}
			else
			{
				Debug.Log("<color=red> <<<<< [#" + webRequestState.counter + "] " + www.error + "</color>");
				if (webRequestState.callback != null)
				{
					webRequestState.callback(Request.ResponseStatus.ERROR, www.error);
				}
			}
		}

		/// <summary>
		/// Acts only when SharedPrefs has no unique id and isInvoked is false. It reads
		/// response.data.user.device_id and, if that is non-empty, stores and saves it, so later
		/// requests send it as device_id.
		/// </summary>
		private void TryParseUniqueId(string response)
		{
			if (!SharedPrefs.isInvoked && string.IsNullOrEmpty(SharedPrefs.UniqueId))
			{
				JToken jToken = JToken.Parse(response);
				JToken jToken2 = jToken.SelectToken("response.data.user.device_id");
				if (!(jToken2 == null))
				{
					string text = jToken2.ToString();
					if (!string.IsNullOrEmpty(text))
					{
						Debug.Log("------- save deviceId: " + text);
						SharedPrefs.UniqueId = text;
						SharedPrefs.Save("/Garmerel", "FairyTale_100.id", SharedPrefs.UniqueId);
					}
				}
			}
		}
	}
}
