/*
 * Debug window that marks every level from the current unlocked dot up to, but not including, a
 * chosen level number as completed with a star grade. The form takes a level number and a star
 * count or a Random toggle; LEVEL UP checks the star count, then levelUp records the completions,
 * saves and returns to the map.
 */
using UnityEngine;
using System;

namespace HUDWidget
{
    public class LevelUP : MonoBehaviour
    {
        private HUDMenu hudMenu;
        private const int windowID = 1724;
        private string levelID = string.Empty;
        private string stars = string.Empty;
        private Rect levelUpWindow;
        private bool randomStars;
        public GUISkin levelUpSkin;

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
			Debug.Log("Level UP ACTIVE");
            hudMenu = GameObject.FindObjectOfType<HUDMenu>();
			// Centres a 400 × 200 window in HUDMenu's target resolution; the matrix set in OnGUI
			// scales it to the screen.
			levelUpWindow = new Rect(hudMenu.targetResolution.x / 2 - 200, hudMenu.targetResolution.y / 2 - 100, 400, 200);
		}

        void Update()
        {
        }

        void OnGUI()
        {
            GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(HUDMenu.ratioX, HUDMenu.ratioY, 1));
			levelUpWindow = GUI.Window(windowID, levelUpWindow, DoMyWindow, string.Empty, levelUpSkin.window);
        }

        private void DoMyWindow(int windowID)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Level ", levelUpSkin.label);
            levelID = GUILayout.TextField(levelID, levelUpSkin.textField);
            GUILayout.EndHorizontal();
            GUILayout.Label(string.Empty, levelUpSkin.label);
            GUILayout.BeginHorizontal();
            GUILayout.Label("Stars", levelUpSkin.label);
            // Random disables the stars field and forces it to 0, the value levelUp reads as a
            // request for random stars.
            GUI.enabled = !randomStars;
            stars = GUILayout.TextField(stars, levelUpSkin.textField);
			GUI.enabled = true;
			randomStars = GUILayout.Toggle(randomStars, "Random", levelUpSkin.toggle);
            if(randomStars)
            {
                stars = "0";
            }
            GUILayout.EndHorizontal();
            GUILayout.Label(string.Empty, levelUpSkin.label);
            // LEVEL UP needs both fields filled and a star count of at most 3; text that is not a
            // whole number makes Convert.ToInt32 throw.
            GUI.enabled =levelID != string.Empty && stars != string.Empty;
            if (GUILayout.Button("LEVEL UP", levelUpSkin.button) && Convert.ToInt32(stars) <= 3)
            {
                levelUp(Convert.ToInt32(levelID), Convert.ToInt32(stars));
            }
            GUI.enabled = true;
            if (GUILayout.Button("Close", levelUpSkin.button))
            {
                this.enabled = false;
                Fiches.ShowFich = false;
            }
            GUI.DragWindow();
        }

        private void levelUp(int levelId, int starsCount)
        {
			SceneManager.instance.ShowSplash();
			WindowsManager.instance.CloseAllOpened();
			GC.Collect();
            int lastLevel = UserData.instance.CurrentUnlockedLevel.dotID;
            // Example: dotID 5 and levelId 8 complete levels 5, 6 and 7; a levelId of 5 or less
            // changes nothing but still returns to the map.
            if (lastLevel < levelId)
            {
                LevelStatisticsData levelStatistics = UserData.instance.levelStatistics;

                for(int i = lastLevel; i < levelId; i++)
                {
                    LevelLibItem levelLibItem =  LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, i);
                    // Reads the stars field rather than the parameter, so a typed 0 also gives
                    // random stars; Random.Range with int bounds 1 and 4 yields 1, 2 or 3, drawn
                    // anew for each level.
                    if(stars == "0")
                    {
						starsCount = UnityEngine.Random.Range(1, 4);
					}
                    // The star count picks the grading points entry: 1 star uses index 0, 3 stars
                    // index 2.
                    levelStatistics.AddCompletionResult(levelLibItem, levelLibItem.gradingPoints[starsCount - 1]);
                }
                UserData.instance.Save(true);
            }

			this.enabled = false;
			Fiches.ShowFich = false;

			SceneManager.instance.ShowMap();
		}
	}
}
