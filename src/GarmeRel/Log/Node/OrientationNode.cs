/*
 * HUD node that, after the base toggle, sets portrait orientation when switched on and
 * landscape-left when off.
 */
using UnityEngine;

namespace Garmerel.Log.Node
{
    public class OrientationNode : HUDNode
    {
        public OrientationNode() : base() { }

        public override void OnToggle(bool isOn)
        {
            base.OnToggle(isOn);
            Screen.orientation = (isOn ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft);
        }
    }
}
