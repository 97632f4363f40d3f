/*
 * Debug HUD control that rolls the player's progress back to a typed level number. GoClick parses
 * the text field, and for a positive number levelDown shows the splash and closes open windows. It
 * then removes the statistics entry for each usual level above the target, saves, rebuilds the
 * statistics from a JSON snapshot and returns to the map. Finally the HUD node is toggled and the
 * HUD closed.
 */
using System;
using Garmerel.Log.Widget;
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{

    public class LevelDownWidget : HUDWidget
    {
        public Text levelText;
        public LevelDownWidget() : base()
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
            // TryParse writes 0 on bad input, so empty or non-numeric text fails the positive
            // check and nothing happens.
            int level = -1;
            int.TryParse(levelText.text, out level);

            if(level > 0)
            {
                levelDown(level);
                ParentNode.nodeButton.onClick.Invoke();
                HUDDelegate.Instance.CloseHUD();
            }
        }

        private void levelDown(int levelId)
        {
            SceneManager.instance.ShowSplash();
            Debug.Log("CLOSE ALL WINDOW from LevelDownWidget");
            WindowsManager.instance.CloseAllOpened();
            GC.Collect();
            
            LevelStatisticsData stat = UserData.instance.levelStatistics;
            // Unlocked dot minus one is the last passed level: with unlocked dot 10 and target 6
            // the loop removes levels 9, 8 and 7, leaving currentLevel at level 7's id; with
            // nothing removed, currentLevel stays 0 and lastPassedLevel is saved as -1.
            int currentLevelID = UserData.instance.CurrentUnlockedLevel.dotID - 1;
            int currentLevel= 0;
            
            if (currentLevelID > levelId)
            {
                for (int i = currentLevelID; i > levelId; --i)
                {
                    var level = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, i);
                    stat.dict.Remove(level.id);
                    currentLevel = level.id;
                }
            }


            UserData.instance.Save(true);

            var save = new Newtonsoft.Json.Linq.JObject(); 
            var levelJson = stat.ToJson();            
            save["currentLevel"] = currentLevel;
            save["lastPassedLevel"] = currentLevel - 1;
            save["level"] = levelJson;

            stat.LoadFromSave(save);
            
            SceneManager.instance.ShowMap();
        }
    }
}
