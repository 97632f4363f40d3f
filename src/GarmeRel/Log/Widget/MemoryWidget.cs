/*
 * HUD widget that, once initialized, rewrites its text label on a repeating timer.
 */
using Garmerel.Log.Widget;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

namespace Garmerel.Log.Widget
{
    public class MemoryWidget : HUDWidget
    {
        [SerializeField]
        private Text _memoryText;

        public float frequency = 0.5f;
        private string _memorySize;

        public MemoryWidget()
            : base()
        {
        }

        public override void Initialize()
        {
            // The loop has no exit of its own: Unity stops the coroutine when the widget's object
            // is destroyed or deactivated, and each update waits frequency seconds, 0.5 by
            // default.
            StartCoroutine(CalculateCoroutine());
        }

        public override void Draw()
        {
        }

        private IEnumerator CalculateCoroutine()
        {
            while (true)
            {
                _memoryText.text = "TODO";
                yield return new WaitForSeconds(frequency);
            }
        }
    }
}
