/*
 * Debug HUD control that jumps straight to a level. Open parses the typed number and closes the
 * HUD. It then looks the level up either by map dot id or by level id and asks the scene manager
 * to show it.
 */
using Garmerel.Log.Widget;
using UnityEngine;
using UnityEngine.UI;

namespace Garmerel.Log.Widget
{
    public class OpenLevelWidget : HUDWidget
    {
        public Text levelText;

        public OpenLevelWidget() : base()
        {
        }

        public override void Initialize()
        {
        }

        public override void Draw()
        {
        }

        public void Open(bool byDotId)
        {
            int level = -1;
            int.TryParse(levelText.text, out level);

            if(level > 0)
            {
                // The HUD is closed before the lookup, so it closes even when no level matches.
                ParentNode.nodeButton.onClick.Invoke();
                HUDDelegate.Instance.CloseHUD();

                if (byDotId)
                {
                    OpenLevelByDotID(level);
                }
                else
                {
                    OpenLevelByID(level);
                }
            }
        }

        private void OpenLevelByDotID(int dotID)
        {
            // List.Find returns the first match or null, and OpenLevelByLevelLib ignores a null
            // level.
            LevelLibItem level = LevelLibrary.instance.items.Find(l => l.dotID == dotID);
            OpenLevelByLevelLib(level);
        }

        private void OpenLevelByID(int id)
        {
            LevelLibItem level = LevelLibrary.instance.items.Find(l => l.id == id);
            OpenLevelByLevelLib(level);
        }

        private void OpenLevelByLevelLib(LevelLibItem level)
        {
            if(level != null)
            {
                SceneManager.instance.ShowLevel(level, null);
            }
        }
    }
}
