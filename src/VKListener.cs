/*
 * Init creates an object named VKListener that survives scene loads and carries this component;
 * HideLoadingBar calls WindowsManager.HideLoading only when the message equals COMPLETE.
 */
using UnityEngine;

public class VKListener : MonoBehaviour
{
    public const string RESPONSE_COMPLETE = "COMPLETE";

	public void HideLoadingBar(string callbackMsg)
	{
        if (callbackMsg == RESPONSE_COMPLETE)
        {
            WindowsManager.instance.HideLoading(true);
        }
    }
	
	public static void Init()
	{
		GameObject lObj = new GameObject("VKListener");
		lObj.AddComponent<VKListener>();
		DontDestroyOnLoad(lObj);
	}
}
