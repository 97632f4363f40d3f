/*
 * Shows the current screen resolution, rewriting the pixel width and height into two text fields
 * on each Draw call; Initialize does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{
    public class ScreenInfoWidget : HUDWidget
    {
        [SerializeField] private Text _horizontalText;
        [SerializeField] private Text _verticalText;

        public override void Initialize()
        {
            
        }

        public override void Draw()
        {
            _horizontalText.text = Screen.width.ToString();
            _verticalText.text = Screen.height.ToString();
        }
    }
}
