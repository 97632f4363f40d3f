/*
 * Attribute that stores a message and sets its version field to 1.0.
 */
using System;

namespace GarmeRel
{
    public sealed class DebugBuild : Attribute
    {
        public string msg;
        public double version;

        public DebugBuild(string _msg)
        {
            this.msg = _msg;
            this.version = 1.0;
        }
    }
}
