/*
 * Fetches a URL's body as text through WebRequest, either blocking or asynchronously with success
 * and failure callbacks. The async path hands its request and callbacks to the completion handler
 * in a UrlRequestState.
 */
using UnityEngine;
using System;
using System.Net;
using System.IO;

public class UrlRequest : MonoBehaviour
{
	/// <summary>
	/// WebRequest.Timeout is in milliseconds, so 50000 means 50 seconds, and both paths use this
	/// value.
	/// </summary>
	public static int responseTimeout = 50000;

	/// <summary>
	/// This call blocks, and any network exception reaches the caller.
	/// </summary>
	public static string GetResponse (string url)
	{
		WebRequest webRequest = WebRequest.Create(url);
		webRequest.Timeout = UrlRequest.responseTimeout;
		WebResponse webResponse = webRequest.GetResponse();
		string responseStr = ReadWebResponseStream(webResponse);
		webResponse.Close();
		return responseStr;
	}

	public static void GetResponse (string url, System.Action<string> successCallback, System.Action<string> failCallback = null)
	{
		// Both callbacks must be non-null, or a NullReferenceException is thrown before any
		// request starts. Callers therefore have to pass failCallback even though it has a
		// default.
		ValidateRequestCallbacks(successCallback, failCallback);
		
		try
		{
			WebRequest webRequest = WebRequest.Create(url);
			webRequest.Timeout = UrlRequest.responseTimeout;
						
			UrlRequestState webRequestState = new UrlRequestState();
			webRequestState.successCallback = successCallback;
			webRequestState.failCallback = failCallback;
			webRequestState.request = webRequest;

			// The completion handler runs when the response arrives, possibly on a background
			// thread rather than Unity's main thread.
			webRequest.BeginGetResponse(new AsyncCallback(OnGetAsynchronousResponseCallback), webRequestState);
		}
		catch(WebException webEx)
		{
			failCallback(webEx.Message + "\n" + webEx.Status);	
		}
		catch(Exception ex)
		{
			failCallback(ex.Message + "\n" + ex.Source);	
		}
	}

	protected static string ReadWebResponseStream(WebResponse webResponse)
	{
		Stream responseStream = webResponse.GetResponseStream();
		StreamReader streamReader = new StreamReader(responseStream);
		string responseStr = streamReader.ReadToEnd();
		return responseStr;
	}

	protected static void OnGetAsynchronousResponseCallback(IAsyncResult asynchronousResult)
	{
		UrlRequestState webRequestState = (UrlRequestState)asynchronousResult.AsyncState;
		
		try
		{
			WebRequest webRequest = webRequestState.request;
			WebResponse webResponse = webRequest.EndGetResponse(asynchronousResult);
						
			string url = ReadWebResponseStream(webResponse);
			// The success callback runs before Close, and an exception it throws is caught below
			// and reported through failCallback.
			webRequestState.successCallback(url);

			webResponse.Close();
		}
		catch(WebException webEx)
		{
			webRequestState.failCallback(webEx.Message + "\n" + webEx.Status);	
		}
		catch(Exception ex)
		{
			webRequestState.failCallback(ex.Message + "\n" + ex.Source);
		}
	}

	protected static void ValidateRequestCallbacks (System.Action<string> successCallback, System.Action<string> failCallback)
	{
		if(successCallback == null || failCallback == null)
			throw new NullReferenceException();
	}
}

/// <summary>
/// Carries the request and both callbacks through BeginGetResponse as its async state object.
/// </summary>
public class UrlRequestState
{
	public WebRequest request;
	public WebResponse response;
	public Action<string> successCallback;
	public Action<string> failCallback;
}
