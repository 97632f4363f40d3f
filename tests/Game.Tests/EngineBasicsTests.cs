/*
 * Checks engine behaviour the game relies on: settings written through SettingsManager are read
 * back after Engine.Reset with the data path set again, a ContentHelper placed before a scene load
 * survives it while another placed object does not, and a delayed Invoke fires at its time.
 */
using UnityEngine;

namespace Game.Tests;

public class EngineBasicsTests : GameTest
{
	[Fact]
	public void SettingsSurviveARestart()
	{
		SettingsManager.SetSettingValue(SettingsManager.SETTINGS.soundEnabled, "false");
		SettingsManager.SetSettingValue(SettingsManager.SETTINGS.platform, "vk");
		Engine.Reset();
		Engine.DataPath = dataPath;
		Assert.Equal("false", SettingsManager.GetSettingValue(SettingsManager.SETTINGS.soundEnabled));
		Assert.Equal("vk", SettingsManager.GetSettingValue(SettingsManager.SETTINGS.platform));
	}

	[Fact]
	public void ContentHelperOutlivesASceneLoadWhileTheSceneIsDestroyed()
	{
		GameObject helper = Engine.Place("ContentHelper", typeof(ContentHelper));
		GameObject other = Engine.Place("StarContainer", typeof(StarContainer));
		Application.LoadLevel("MapScene");
		Engine.Run(2);
		Assert.True(helper != null);
		Assert.Same(helper.GetComponent<ContentHelper>(), ContentHelper.instance);
		Assert.True(other == null);
	}

	[Fact]
	public void GameInvokeRunsAtItsTime()
	{
		var host = Engine.Place("Host", typeof(ContentHelper)).GetComponent<ContentHelper>();
		int calls = 0;
		host.Invoke(1f, () => calls++);
		Engine.RunFor(0.9f);
		Assert.Equal(0, calls);
		// The 0.9 and 0.2 second steps bracket the 1 second delay: no call before it, exactly one
		// after 1.1 seconds in all.
		Engine.RunFor(0.2f);
		Assert.Equal(1, calls);
	}
}
