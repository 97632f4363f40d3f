/*
 * Debug window that rolls the player's progress back to a chosen level number. LEVEL DOWN removes
 * the completion statistics of each level above that number up to the one below the current
 * unlocked dot, saves, rebuilds the statistics from a JSON token and returns to the map.
 */
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;

namespace HUDWidget
{
    public class LevelDown : MonoBehaviour
    {
        private HUDMenu hudMenu;
        private const int windowID = 1725;
        private Rect levelDownWindow;
        private string levelID = string.Empty;
        public GUISkin levelDownSkin;

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            if (!Debug.isDebugBuild)
            {
                gameObject.SetActive(false);
                return;
            }

            Init();
        }

        void Init()
        {
            Debug.Log("Level DOWN ACTIVE");
            hudMenu = GameObject.FindObjectOfType<HUDMenu>();
            // Centres a 400 × 150 window in HUDMenu's target resolution; the matrix set in OnGUI
            // scales it to the real screen.
            levelDownWindow = new Rect(hudMenu.targetResolution.x / 2 - 200, hudMenu.targetResolution.y / 2 - 75, 400, 150);
        }

        void Update()
        {
        }

        void OnGUI()
        {
            GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(HUDMenu.ratioX, HUDMenu.ratioY, 1));
            levelDownWindow = GUI.Window(windowID, levelDownWindow, DoMyWindow, string.Empty, levelDownSkin.window);
        }

        private void DoMyWindow(int windowID)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Level ", levelDownSkin.label);
            levelID = GUILayout.TextField(levelID, levelDownSkin.textField);
            GUILayout.EndHorizontal();
            GUILayout.Label(string.Empty, levelDownSkin.label);
            // LEVEL DOWN is disabled while the field is empty; text that is not a whole number
            // makes Convert.ToInt32 throw.
            GUI.enabled = levelID != string.Empty;
            if (GUILayout.Button("LEVEL DOWN", levelDownSkin.button))
            {
                levelDown(Convert.ToInt32(levelID));
            }
            GUI.enabled = true;
            if (GUILayout.Button("Close", levelDownSkin.button))
            {
                // Closing disables this component and clears Fiches.ShowFich, which makes the
                // panel drop its active widget.
                this.enabled = false;
                Fiches.ShowFich = false;
            }
            GUI.DragWindow();
        }

        private void levelDown(int levelId)
        {
            SceneManager.instance.ShowSplash();
            WindowsManager.instance.CloseAllOpened();
            GC.Collect();
            LevelStatisticsData levelStatistics = UserData.instance.levelStatistics;
            var lastUnlockedLevel = UserData.instance.CurrentUnlockedLevel.dotID - 1;
            var lastPassedLevel = 0;
            // Example: dotID 11 and levelId 7 give lastUnlockedLevel 10, so levels 10, 9 and 8
            // lose their entries and lastPassedLevel ends as level 8's id; with levelId 10 or more
            // nothing is removed and lastPassedLevel stays 0.
            if (lastUnlockedLevel > levelId)
            {
                for (int i = lastUnlockedLevel; i > levelId; i--)
                {
                    LevelLibItem levelLibItem =  LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, i);
                    levelStatistics.dict.Remove(levelLibItem.id);
                    lastPassedLevel = levelLibItem.id;
                }
            }

            // The save runs before the statistics are rebuilt from the token below.
            UserData.instance.Save(true);

            this.enabled = false;
            Fiches.ShowFich = false;

            JToken tempToken = new JObject();
            JToken tempInfo = levelStatistics.ToJson();

            // The token sets currentLevel to lastPassedLevel and lastPassedLevel to one below it,
            // with the trimmed per-level data under level; when nothing was removed these are 0
            // and −1.
            tempToken["currentLevel"] = lastPassedLevel;
            tempToken["lastPassedLevel"] = lastPassedLevel - 1;
            tempToken["level"] = tempInfo;

            levelStatistics.LoadFromSave(tempToken);

            SceneManager.instance.ShowMap();
        }
    }
}
