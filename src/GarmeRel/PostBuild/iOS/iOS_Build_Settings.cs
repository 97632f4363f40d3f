namespace Garmerel.PostBuild.iOS
{
	/// <summary>
	/// Kinds of Xcode build settings the post-build step can edit, from linker and compiler flags
	/// to header search paths and single-valued flags.
	/// </summary>
	public enum BuildSettingsType
	{
		LD_FLAGS, C_FLAGS, HEADER_SEARCH_PATHS, SINGLE_VALUED_FLAG
	}

	/// <summary>
	/// Apple frameworks and libraries start at zero and follow declaration order, so inserting one
	/// shifts the values of every entry after it. The non-Apple plugin folders are pinned from 100
	/// upward to keep their values apart from the Apple range.
	/// </summary>
	public enum Framework
	{
		/*********************/
		/***** APPLE ONLY ****/
		/*********************/
		/// <summary>CoreData framework</summary>
		CORE_DATA,
		/// <summary>LibSQLite3 framework</summary>
		LIBSQLITE3,
		/// <summary>libz framework</summary>
		LIBZ,
		/// <summary>libc++ framework</summary>
		LIBCPP,
		/// <summary>libxml2 framework</summary>
		LIBXML22,
		/// <summary>Weak Framework: Twitter :: Clients can post content to Twitter</summary>
		TWITTER,
		/// <summary>Weak Framework: AdSupport :: Apple's technology to deliver relevant ads to mobile devices</summary>
		ADSUPPORT,
		/// <summary>AudioToolbox framework</summary>
		AUDIO_TOOLBOX,
		/// <summary>AVFoundation framework</summary>
		AV_FOUNDATION,
		/// <summary>CoreFoundation framework</summary>
		CORE_FOUNDATION,
		/// <summary>CFNetwork framework</summary>
		CFNETWORK,
		/// <summary>CoreGraphics framework</summary>
		CORE_GRAPHICS,
		/// <summary>CoreImage framework</summary>
		CORE_IMAGE,
		/// <summary>CoreMedia framework</summary>
		CORE_MEDIA,
		/// <summary>CoreLocation framework</summary>
		CORE_LOCATION,
		/// <summary>Core Motion framework</summary>
		CORE_MOTION,
		/// <summary>CoreTelephony framework</summary>
		CORE_TELEPHONE,
		/// <summary>JavaScriptCore framework</summary>
		JAVA_SCRIPT_CORE,
		/// <summary>EventKit framework</summary>
		EVENT_KIT,
		/// <summary>EventKitUI framework</summary>
		EVENT_KIT_UI,
		/// <summary>MediaPlayer framework</summary>
		MEDIA_PLAYER,
		/// <summary>MessageUI framework</summary>
		MESSAGE_UI,
		/// <summary>QuartzCore framework</summary>
		QUARTZ_CORE,
		/// <summary>MobileCoreServices framework</summary>
		MOBILE_CORE_SERVICES,
		/// <summary>Security framework</summary>
		SECURITY,
		/// <summary>Storekit framework</summary>
		STORE_KIT,
		/// <summary>Social framework</summary>
		SOCIAL,
		/// <summary>SystemConfiguration framework</summary>
		SYSTEM_CONFIGURATION,
		/// <summary>UIKit framework</summary>
		UI_KIT,
		/// <summary>WebKit framework</summary>
		WEB_KIT,
		/// <summary>CoreBluetooth framework</summary>
		CORE_BLUETOOTH,
		/// <summary>GLKit framework</summary>
		GL_KIT,

		/***************************/
		/***** NON-APPLE ONLY ******/
		/***************************/
		// WARNING: Don't change these values, as the framework needs to work in conjuction with the post-build script
		/// <summary>Garmerel plugins folder</summary>
		PF_PLUGINS = 100, 
		/// <summary>Appodeal plugins folder</summary>
		APPODEAL_PLUGINS,
		/// <summary>Unity Ads plugins folder</summary>
		UNITY_ADS
	}
}
