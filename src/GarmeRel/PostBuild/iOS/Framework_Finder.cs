/*
 * Provides a fixed lookup from integer ids to iOS library and framework paths for the iOS
 * post-build code, plus a plain holder for one build setting. The static constructor fills the
 * table once, before Framework_Finder is first used. Ids 0 to 31 map to relative paths under
 * System/Library/Frameworks or usr/lib, and ids 100 to 102 map to frameworks under
 * Paths.ThirdParty.
 */
using System.Collections.Generic;
using Garmerel.PostBuild.CONST;

namespace Garmerel.PostBuild.iOS
{
	/// <summary>
	/// Plain data holder for one build setting as a kind, a key and a value; it has no behaviour of
	/// its own.
	/// </summary>
	public class BuildSettings
	{
		public BuildSettingsType type;
		public string key;
		public string value;
	}

	public static class Framework_Finder
	{
		private const string SYSTEM_FRAMEWORK_PREFIX = "System/Library/Frameworks/";

		private const string USR_LIB_PREFIX = "usr/lib/";
		/// <summary>
		/// Keyed by id, and the ids are not contiguous: 32 to 99 have no entry, so look entries up
		/// with TryGetValue or ContainsKey rather than by counting.
		/// </summary>
		public static readonly Dictionary<int, string> idPath;
		
		/// <summary>
		/// Dictionary.Add throws on a repeated key, and an exception in a static constructor
		/// surfaces as a TypeInitializationException on first use of the class, so keep ids unique
		/// when extending the table.
		/// </summary>
		static Framework_Finder()
		{
			 var dict = new Dictionary<int, string>();
			dict.Add(0,  SYSTEM_FRAMEWORK_PREFIX + "CoreData.framework");
			dict.Add(1,  USR_LIB_PREFIX + "libsqlite3.dylib");
			dict.Add(2,  USR_LIB_PREFIX + "libz.dylib");
			dict.Add(3,  USR_LIB_PREFIX + "libc++.tbd");
			dict.Add(4,  USR_LIB_PREFIX + "libxml2.2.tbd");
			dict.Add(5,  SYSTEM_FRAMEWORK_PREFIX + "Twitter.framework");
			dict.Add(6,  SYSTEM_FRAMEWORK_PREFIX + "AdSupport.framework");
			
			dict.Add(7,  SYSTEM_FRAMEWORK_PREFIX + "AudioToolbox.framework");
			dict.Add(8,  SYSTEM_FRAMEWORK_PREFIX + "AVFoundation.framework");
			dict.Add(9,  SYSTEM_FRAMEWORK_PREFIX + "CoreFoundation.framework");
			dict.Add(10, SYSTEM_FRAMEWORK_PREFIX + "CFNetwork.framework");
			dict.Add(11, SYSTEM_FRAMEWORK_PREFIX + "CoreGraphics.framework");
			dict.Add(12, SYSTEM_FRAMEWORK_PREFIX + "CoreImage.framework");
			dict.Add(13, SYSTEM_FRAMEWORK_PREFIX + "CoreMedia.framework");
			dict.Add(14, SYSTEM_FRAMEWORK_PREFIX + "CoreLocation.framework");
			dict.Add(15, SYSTEM_FRAMEWORK_PREFIX + "CoreMotion.framework");
			dict.Add(16, SYSTEM_FRAMEWORK_PREFIX + "CoreTelephony.framework");
			dict.Add(17, SYSTEM_FRAMEWORK_PREFIX + "JavaScriptCore.framework");
			dict.Add(18, SYSTEM_FRAMEWORK_PREFIX + "EventKit.framework");
			dict.Add(19, SYSTEM_FRAMEWORK_PREFIX + "EventKitUI.framework");
			dict.Add(20, SYSTEM_FRAMEWORK_PREFIX + "MediaPlayer.framework");
			dict.Add(21, SYSTEM_FRAMEWORK_PREFIX + "MessageUI.framework");
			dict.Add(22, SYSTEM_FRAMEWORK_PREFIX + "QuartzCore.framework");
			dict.Add(23, SYSTEM_FRAMEWORK_PREFIX + "MobileCoreServices.framework");
			dict.Add(24, SYSTEM_FRAMEWORK_PREFIX + "Security.framework");
			dict.Add(25, SYSTEM_FRAMEWORK_PREFIX + "StoreKit.framework");
			dict.Add(26, SYSTEM_FRAMEWORK_PREFIX + "Social.framework");
			dict.Add(27, SYSTEM_FRAMEWORK_PREFIX + "SystemConfiguration.framework");
			dict.Add(28, SYSTEM_FRAMEWORK_PREFIX + "UIKit.framework");
			dict.Add(29, SYSTEM_FRAMEWORK_PREFIX + "WebKit.framework");
			dict.Add(30, SYSTEM_FRAMEWORK_PREFIX + "CoreBluetooth.framework");
			dict.Add(31, SYSTEM_FRAMEWORK_PREFIX + "GLKit.framework");
			
			//custom
			dict.Add(100, Paths.ThirdParty + "/Frameworks/PF_Plugins.framework");
			// These entries are absolute paths, because Paths.ThirdParty already begins with
			// Application.dataPath, unlike the relative system entries above.
			dict.Add(101, Paths.ThirdParty + "/Frameworks/Appodeal.framework");
			dict.Add(102, Paths.ThirdParty + "/Frameworks/UnityAds.framework");
			
			idPath = dict;
		}
	}
}
