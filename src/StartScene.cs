/*
 * On the start scene's first Start after a new unique id is generated, sends that event through
 * AppsFlyerHelper and clears the flag, so later starts skip it.
 */
using UnityEngine;

public class StartScene : BaseScene
{
	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();
		
		if (Garmerel.Native.Crossplatform.SharedPrefs.isFirstGeneration)
		{
			AppsFlyerHelper.SendUniqueIdGenerated();
			Garmerel.Native.Crossplatform.SharedPrefs.isFirstGeneration = false;
		}		
	}
	
	protected override void Update()
	{
		base.Update();
	}
}
