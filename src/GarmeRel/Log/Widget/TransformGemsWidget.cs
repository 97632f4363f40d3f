/*
 * Debug HUD control that picks a gem transform mode by setting simulated modifier-key flags on the
 * play panel. Initialize closes the HUD, applies option 0 and then subscribes to dropdown changes;
 * OnDismiss unsubscribes and clears the direction and all three key flags. The static isVertical
 * is shared by every instance and read outside the widget.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{
    public class TransformGemsWidget : HUDWidget
    {
        public Dropdown dropdown;

        public static bool isVertical;
        public TransformGemsWidget() : base()
        {
        }

        public override void Initialize()
        {
            HUDDelegate.Instance.CloseHUD();

            // Applied before subscribing, so the panel starts in the first mode without waiting
            // for a change event.
            OnValueChanged(0);
            dropdown.onValueChanged.AddListener(OnValueChanged);

        }

        public override void Draw()
        {
        }

        private void OnValueChanged(int v)
        {
            switch (v)
            {
                // Index 0 and any unlisted index select Alt with horizontal direction, and 1
                // selects Alt with vertical. Index 2 selects Shift and 3 selects Ctrl; both leave
                // isVertical as it was.
                default:
                    isVertical = false;
                    PlayPanel.instance.isALTPressed = true;
                    PlayPanel.instance.isSHIFTPressed = false;
                    PlayPanel.instance.isCTRLPressed = false;
                    break;
                case 1:
                    isVertical = true;
                    PlayPanel.instance.isALTPressed = true;
                    PlayPanel.instance.isSHIFTPressed = false;
                    PlayPanel.instance.isCTRLPressed = false;
                    break;
                case 2:
                    PlayPanel.instance.isSHIFTPressed = true;
                    PlayPanel.instance.isALTPressed = false;
                    PlayPanel.instance.isCTRLPressed = false;
                    break;
                case 3:
                    PlayPanel.instance.isCTRLPressed = true;
                    PlayPanel.instance.isSHIFTPressed = false;
                    PlayPanel.instance.isALTPressed = false;
                    break;

            }
        }

        public override void OnDismiss()
        {
            dropdown.onValueChanged.RemoveListener(OnValueChanged);
            isVertical = false;
            PlayPanel.instance.isALTPressed = false;
            PlayPanel.instance.isSHIFTPressed = false;
            PlayPanel.instance.isCTRLPressed = false;

            base.OnDismiss();
        }

        /// <summary>
        /// Triggers the parent node's button instead of closing the HUD directly.
        /// </summary>
        public void Close()
        {
            ParentNode.nodeButton.onClick.Invoke();
        }
    }
}
