using UnityEngine;

namespace Garmerel.Log.Widget
{
	/// <summary>
	/// A panel that a HUD node opens: Initialize runs once it is made, Draw every frame, and
	/// OnDismiss when its node turns off.
	/// </summary>
	public class HUDWidget : MonoBehaviour
	{
		public HUDNode ParentNode { get; set; }

		public HUDWidget()
		{
		}

		public virtual void Initialize()
		{
		}

		public virtual void Draw()
		{
		}

		public virtual void OnDismiss()
		{
			Destroy(gameObject);
		}

		protected void Update()
		{
			Draw();
		}
	}
}
