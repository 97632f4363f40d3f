/*
 * Holds the path strings for the post-build tooling: two roots under GarmeRel_Utils, absolute
 * config and third-party folders built on Application.dataPath, and settings and script paths kept
 * relative to the roots.
 */
using UnityEngine;

namespace Garmerel.PostBuild.CONST
{
    public static class Paths
    {
        public static readonly string Root = "/GarmeRel_Utils/UnityPostBuildPlayer";

        public static readonly string DataRoot = "/GarmeRel_Utils/UnityPostBuildPlayer_Data";

        /// <summary>
        /// Application.dataPath has no trailing slash, so this joins cleanly to
        /// "&lt;dataPath&gt;/GarmeRel_Utils/UnityPostBuildPlayer_Data/config".
        /// </summary>
        public static readonly string InternalConfig = Application.dataPath + DataRoot + "/config";

        public static readonly string ThirdParty = Application.dataPath + DataRoot + "/ThirdParty";

        /// <summary>
        /// Not prefixed with Application.dataPath, so this stays relative and starts at DataRoot.
        /// </summary>
        public static readonly string Settings = DataRoot + "/Settings";

        public static readonly string Py = Root + "/Editor/PF_PostBuild.py";
    }
}
