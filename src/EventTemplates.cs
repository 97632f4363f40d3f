/*
 * Declares shared delegate signatures taking nothing, an int, a float, a bool or a Vector3.
 */
using UnityEngine;

public class EventTemplates  {
	public delegate void VoidDelegate();
	public delegate void IntDelegate(int val);
	public delegate void FloatDelegate(float val);
	public delegate void BoolDelegate(bool flag);
	public delegate void VectorDelegate(Vector3 vector);
}
