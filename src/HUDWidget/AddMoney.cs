/*
 * On debug builds, adds 5000 of the currency returned by CurrencyLibrary.GetItem(2) once at
 * startup, saves the user data, then disables itself and clears Fiches.ShowFich; other builds
 * deactivate the object instead.
 */
using UnityEngine;
using HUDWidget;

namespace HUDWidget
{
    public class AddMoney : MonoBehaviour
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
			Debug.Log("Add Money ACTIVE");
            UserData.instance.money.AddCount(CurrencyLibrary.instance.GetItem(2).name, 5000);
            UserData.instance.Save(true);
            this.enabled = false;
            Fiches.ShowFich = false;
        }

        void Update()
        {
        }

        void OnGUI()
        {
        }
    }
}
