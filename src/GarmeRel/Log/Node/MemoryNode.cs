/*
 * HUD node whose OnToggle just calls the HUDNode base implementation.
 */
using UnityEngine;

namespace Garmerel.Log.Node
{
    public class MemoryNode : HUDNode
    {
        public MemoryNode() : base() { }

        public override void OnToggle(bool isOn)
        {
            base.OnToggle(isOn);
        }
    }
}
