/*
 * On debug builds, deletes the user's cloud save once at startup, then disables itself and clears
 * Fiches.ShowFich; other builds deactivate the object instead.
 */
using UnityEngine;
using HUDWidget;

namespace HUDWidget
{
    public class EraseCloud : MonoBehaviour
    {
        private HUDMenu hudMenu;

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            if (!Debug.isDebugBuild)
            {
                gameObject.SetActive(false);
                return;
            }

            Init();
        }

        void Init()
        {
			Debug.Log("Erase cloud ACTIVE");
			UserData.instance.DeleteCloudSave();
            this.enabled = false;
            Fiches.ShowFich = false;
        }
    }
}
