/*
 * Defines delegate signatures for callbacks that take a bool, a float, an int, a Vector3, or
 * nothing.
 */
namespace Game.Delegates
{
    public class Shared
    {
        public delegate void BoolDelegate(bool flag);

        public delegate void FloatDelegate(float val);

        public delegate void VoidDelegate();

        public delegate void IntDelegate(int val);

        public delegate void VectorDelegate(UnityEngine.Vector3 vector);
    }
}
