/*
 * Debug HUD control that marks usual levels as completed up to a typed level with a typed star
 * count. GoClick requires a level above 1 and stars from 0 to 3. LevelUp records a completion for
 * each level from the unlocked dot up to the one before the target, saves, and returns to the map.
 */
using System;
using Garmerel.Log.Widget;
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{

    public class LevelUpWidget : HUDWidget
    {
        public Text levelText;
        public Text starsText;

        public LevelUpWidget() : base()
        {
        }

        public override void Initialize()
        {
            
        }

        public override void Draw()
        {
        }

        public void GoClick()
        {
            int level = -1;
            int.TryParse(levelText.text, out level);

            int starsCount = -1;
            int.TryParse(starsText.text, out starsCount);

            if(level > 1 && starsCount >= 0 && starsCount <= 3)
            {
                LevelUp(level, starsCount);
                ParentNode.nodeButton.onClick.Invoke();
                HUDDelegate.Instance.CloseHUD();
            }
        }

        private void LevelUp(int levelId, int starsCount)
        {
            SceneManager.instance.ShowSplash();
            Debug.Log("CLOSE ALL WINDOW from LevelUpWidget");
            WindowsManager.instance.CloseAllOpened();
            GC.Collect();

            // With unlocked dot 5 and target 8, levels 5, 6 and 7 are completed; a target at or
            // below the unlocked dot skips saving and only reshows the map.
            int currentLevelID = UserData.instance.CurrentUnlockedLevel.dotID;
            
            if (currentLevelID < levelId)
            {
                LevelStatisticsData stat = UserData.instance.levelStatistics;
                for (int i = currentLevelID; i < levelId; ++i)
                {
                    var level = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, i);

                    // Zero stars means random: Range(1, 4) yields 1 to 3. It is picked once, on
                    // the first pass, and reused for later levels because starsCount is then
                    // nonzero.
                    if(starsCount == 0)
                    {
                        starsCount = UnityEngine.Random.Range(1, 4);
                    }

                    // Stars index the grading thresholds, so 3 stars records gradingPoints[2] as
                    // the score.
                    stat.AddCompletionResult(level, level.gradingPoints[starsCount-1]);
                }

                UserData.instance.Save(true);
            }
            
            SceneManager.instance.ShowMap();
        }
    }
}
