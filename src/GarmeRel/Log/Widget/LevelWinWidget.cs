/*
 * Debug HUD control that forces a win of the current level. WinClick sets a score, records the
 * completion and opens the win window, then destroys the widget, toggles its HUD node and closes
 * the HUD.
 */
using System;
using Garmerel.Log.Widget;
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{

    public class LevelWinWidget : HUDWidget
    {
        public Text scoreText;
        public LevelWinWidget() : base()
        {
        }

        public override void Initialize()
        {
            
        }

        public override void Draw()
        {
        }

        public void WinClick()
        {
            Win();
            Destroy(gameObject);
            ParentNode.nodeButton.onClick.Invoke();
            HUDDelegate.Instance.CloseHUD();
        }

        private void Win()
        {
            // Checked before AddCompletionResult, so the win window can tell a first completion
            // from a repeat.
            bool first = UserData.instance.levelStatistics.GetStatistics(LevelScene.levelLib.id) == null;

            if (string.IsNullOrEmpty(scoreText.text))
            {
                // Empty text tops the score up to exactly the third grading threshold: with score
                // 1200 and gradingPoints[2] of 5000, 3800 is added.
                LevelScene.levelData.AddScore(LevelScene.levelLib.gradingPoints[2] - LevelScene.levelData.score, false);
            }
            else
            {
                LevelScene.levelData.AddScore(Convert.ToInt32(scoreText.text), false);
            }
            LevelLibItem nextLevelLib = LevelLibrary.instance.GetNextAvailableLevel(LevelScene.levelLib);

            // A next level on a different global map is dropped, so the win window receives null.
            if (nextLevelLib != null && LevelScene.levelLib.globalMapID != nextLevelLib.globalMapID)
                nextLevelLib = null;

            UserData.instance.levelStatistics.AddCompletionResult(LevelScene.levelLib, LevelScene.levelData.score);
            WindowsManager.instance.ShowLevelWin(LevelScene.levelData, nextLevelLib, first);
        }
    }
}
