/*
 * Remembers the last remote-debug address in PlayerPrefs and, on the connect button, saves it,
 * swaps any open RemoteDebug connection for a new one, announces the app, then removes the widget
 * and closes the HUD.
 */
using Garmerel.Native.Crossplatform;
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{
    public class RemoteWidget : HUDWidget
    {
        [SerializeField] private InputField _ipInputField;
        [SerializeField] private Button _connectBtn;

        public override void Initialize()
        {
            _ipInputField.text = PlayerPrefs.GetString("remote_last_ip", string.Empty);
            _connectBtn.onClick.AddListener(ConnectButtonClick);
        }

        public override void Draw()
        {
            
        }

        private void ConnectButtonClick()
        {
            PlayerPrefs.SetString("remote_last_ip", _ipInputField.text);
            RemoteDebug.CloseConnection();
            RemoteDebug.ConnectToServer(_ipInputField.text);
                        
            // Example: productName "Demo", platform "Android" and version "1.2" give the message
            // "Demo (Android, v1.2) connected".
            var appName = Application.productName + " (" + DeviceInfo.Platform + ", v" + DeviceInfo.BundleVersion + ")";
            RemoteDebug.SendMessageToApp( appName + " connected");
            
            // Destroy only takes effect at the end of the frame, so the two calls below still run.
            Destroy(gameObject);
            ParentNode.nodeButton.onClick.Invoke();
            HUDDelegate.Instance.CloseHUD();
        }
    }
}
