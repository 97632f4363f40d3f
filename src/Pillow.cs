/*
 * Map level marker. Load binds it to a level and its saved statistics, picks the disabled or
 * "time" sprite and lights up to three stars from the best star count. OnClick starts the level
 * when it is open and lives remain, with guards for tutorials and under-construction levels.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pillow : MonoBehaviour
{
	[SerializeField]
	private SpriteRenderer pillowSpriteRenderer;

	[SerializeField]
	private SpriteRenderer starSpriteRenderer1;

	[SerializeField]
	private SpriteRenderer starSpriteRenderer2;

	[SerializeField]
	private SpriteRenderer starSpriteRenderer3;

	[SerializeField]
	private SpriteDigit digit;

	public LevelLibItem level;

	public int BestStarLevel = 0;

	private CompletedLevelStatisticsStruct levelStatistic;

	private bool isDisabled = false;

	private Animator _animator;

    private void Awake()
    {
		_animator = GetComponentInChildren<Animator>();
		InitLabel();
	}

	public void Load(LevelLibItem level)
	{
		SpriteLibrary.AddAtlas("Atlases/MapAtlas");

		this.level = level;
		levelStatistic = UserData.instance.levelStatistics.GetStatistics(this.level.id);

		InitType();
		InitStars();

		this.name = "Pillow, id = " + level.id;
	}

	/// <summary>
	/// Disabled when the level's needs aren't met, or when a non-bonus level has no statistics and
	/// isn't the current level. Bonus levels that meet their needs are always open.
	/// </summary>
	private void InitType()
	{
		string type = "";

		if( !level.needs.TestIsPlayerMeets(UserData.instance) ) {
			type = "disabled";
			isDisabled = true;
		}
		else if( level.isBonusType ) {
			isDisabled = false;
			type = "time";
		}

		else {
			if(levelStatistic == null && UserData.instance.levelStatistics.currentLevel != level.id)
			{
				type = "disabled";
				isDisabled = true;
			}
			else
			{
				isDisabled = false;
				type = "time";
			}
		}

		pillowSpriteRenderer.sprite = SpriteLibrary.TryGetSprite("pillow_" + type);
	}
	
	private void InitLabel()
	{
		// Runs from Awake: the map's pillow prefab is inactive and MapScene activates each copy
		// only after Load has set level and statistics.
		bool isOpen = levelStatistic != null || UserData.instance.levelStatistics.currentLevel == level.id;
		digit.Load(level.dotID, isOpen);
	}

	/// <summary>
	/// All stars are reset first, then nested checks light them in order; e.g. a best count of 2
	/// lights the first two, and counts above 3 still show three.
	/// </summary>
	private void InitStars()
	{
		starSpriteRenderer1.enabled = false;
		starSpriteRenderer2.enabled = false;
		starSpriteRenderer3.enabled = false;

		if(levelStatistic != null)
		{
			BestStarLevel = levelStatistic.bestStarCount;

			if(BestStarLevel >= 1)
			{
				starSpriteRenderer1.enabled = true;

				if (BestStarLevel >= 2)
				{
					starSpriteRenderer2.enabled = true;
					
					if(BestStarLevel >= 3)
					{
						starSpriteRenderer3.enabled = true;
					}
				}
			}
		}
	}

	public void OnClick()
	{
		// While the tutorial is active, only the current unlocked level responds to clicks.
		if (TutorialNguiHider.IsActive && 
				level.id != UserData.instance.CurrentUnlockedLevel.id)
		{
			return;
		}

		// Levels whose dot is at or past the trigger show the clouds alert instead of loading.
		if (level.dotID >= Controls.instance.underConstructionTriggerLevel)
		{
			WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("alert_clouds_title"), 
					LocaleManager.instance.GetItem("alert_clouds_message"));
			return;
		}
		
		if(!isDisabled)
		{
			if (UserData.instance.life.count > 0)
			{
				SceneManager.instance.ShowLevel(level, new List<int>());
			}
			else
			{
				WindowsManager.instance.ShowNoLives();
				AudioManager.instance.Play("end_energy", false, this.gameObject);
			}
		}			
	}

	public void StartAnim()
	{
		if(_animator.gameObject.activeInHierarchy)
			_animator.SetBool("play", true);
	}

	public void StopAnim()
	{
		if (_animator.gameObject.activeInHierarchy)
			_animator.SetBool("play", false);
	}

	/// <summary>
	/// The animation is reset each time the pillow is enabled; the activeInHierarchy check skips
	/// parameter calls on an inactive animator.
	/// </summary>
	void OnEnable()
	{
		StopAnim();
	}
}
