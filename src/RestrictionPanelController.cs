/*
 * Shows the level's remaining limit, either moves or time, selected by restriction.isTurnType. In
 * move mode it follows OnMoveCountChange and eases the slider toward moves left divided by the
 * level's move limit. In time mode UpdateTime shows the left time and reschedules itself while it
 * is above zero.
 */
using UnityEngine;
using UnityEngine.UI;
using ZalmeNex;
using TALTETRA;

public class RestrictionPanelController : MonoBehaviour
{
    [SerializeField]
    protected UILabel labelTitle;

    [SerializeField]
    protected UILabel labelCount;

    [SerializeField]
    private UISlider progress;

    protected RestrictionsType type;

    /// <summary>
    /// Target the slider is eased toward in Update; only UpdateMoveCount sets it.
    /// </summary>
    private float progressValue;

    private void Awake()
    {                
    }

    private void Start()
    {
        if (LevelScene.levelData.levelLib.restriction.isTurnType)
        {
            labelTitle.text = LocaleManager.instance.GetItem("level-turns");
            // In move mode the slider starts full and eases down as moves are spent.
            progress.value = 1f;

            UpdateMoveCount(LevelScene.levelData.turnLeftCount);
            // Subscribed only in move mode; OnDestroy unsubscribes under the same check.
            LevelScene.levelData.OnMoveCountChange += UpdateMoveCount;
        }
        else 
        {
            labelTitle.text = LocaleManager.instance.GetItem("restriction-time");
            UpdateTime();
        }       
    }
       

    private void Update()
    {
        if (progress.value != progressValue)
            progress.value = Mathf.Lerp(progress.value, progressValue, Time.deltaTime * 10);
    }

    private void OnEnable()
    {
        if (LevelScene.levelData.levelLib.restriction.isTurnType)
            UpdateMoveCount(LevelScene.levelData.turnLeftCount);
        else
            UpdateTime();
    }

    private void OnDestroy()
    {
        if (LevelScene.levelData.levelLib.restriction.isTurnType)        
            LevelScene.levelData.OnMoveCountChange -= UpdateMoveCount;
    }

    private void UpdateMoveCount(int moveCountLeft)
    {
        // Example: 5 moves left out of a limit of 20 gives a target of 0.25.
        progressValue = (float)moveCountLeft / (float)LevelScene.levelLib.restriction.count;
        labelCount.text = moveCountLeft.ToString();
    }

    public void UpdateTime()
    {
        int timeNow = PFExtension.GetTimestamp();
        int tempTime = LevelScene.levelData.GetLeftTime(timeNow);
        labelCount.text = tempTime.ToString();
        // Each call schedules the next one with a delay of 1, so the label keeps updating until
        // the left time reaches 0.
        if (tempTime > 0)
            this.Invoke(1, UpdateTime);
    }

    public void ForcedUpdateTime()
    {
        // Starts an update chain from outside, for example after the left time changes.
        this.Invoke(1, UpdateTime);
    }
}
