/*
 * Debug panel that lists HUD widgets as buttons and spawns the chosen widget's prefab as a child.
 * DoMyWindow shows each entry whose typeShowWidget fits the current scene and, on a press, sets
 * its isActive flag and the static showFich. Update instantiates every active prefab once the
 * first single touch has begun, and destroys the instance of any inactive one, matched by prefab
 * name. When a widget resets ShowFich to false, OnGUI clears every isActive flag, so the next
 * Update removes the spawned instances.
 */
using UnityEngine;
using HUDWidget;

namespace HUDWidget
{
    public class Fiches : MonoBehaviour
    {
        public HUDComponents[] fichWidgets;

        protected Rect fichWindow;
        private Rect fichBtn = new Rect(135, 10, 100, 40);

        public GUISkin fichSkin;
        protected int windowID = 1723;
        private bool currency;

        private static bool showFich = false;

        private HUDMenu hudMenu;
        public static bool ShowFich
        {
            get { return showFich; }
            set { showFich = value; }
        }

        /// <summary>
        /// Stays false until a single-finger touch begins, so no widget is spawned before that.
        /// </summary>
        private bool firstTouchDone;

        protected virtual void Awake()
        {
            DontDestroyOnLoad(gameObject);
            if (!Debug.isDebugBuild)
            {
                gameObject.SetActive(false);
                return;
            }

            Init();
        }

        protected virtual void Init()
        {
            // Starts tall enough for every widget; DoMyWindow then fits it to the buttons actually
            // shown.
            fichWindow = new Rect(135, 60, 120, (fichSkin.toggle.fixedHeight + 10)* fichWidgets.Length);
        }

        void Update()
        {
            if (!firstTouchDone && Input.touchCount == 1)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                    firstTouchDone = true;
            }
            foreach (HUDComponents fich in fichWidgets)
            {
                if (fich.isActive && firstTouchDone)
                {
                    OpenWidget(fich.prefab);
                }
                else if (GameObject.Find(fich.prefab.name))
                {
                    Destroy(GameObject.Find(fich.prefab.name));
                }
            }
        }

        private void OpenWidget(Transform prefab)
        {
            // Skips when an object with that name exists, so only one instance of each widget is
            // live at a time.
            if (!GameObject.Find(prefab.name))
            {
                Transform o = Instantiate(prefab) as Transform;
                o.name = prefab.name;
                o.transform.parent = transform;
            }
        }

        void OnGUI()
        {
            // The GUI scale combines HUDMenu's screen ratios with its toolbar scale.
            GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(HUDMenu.ratioX*HUDMenu.Instance.toolbarScale, HUDMenu.ratioY * HUDMenu.Instance.toolbarScale, 1));
            if (!showFich)
            {
                for (int i = 0; i < fichWidgets.Length; ++i)
                {
                    if (fichWidgets[i].isActive)
                    {
                        // Sets the prefab reference's own GameObject active, then clears the flag.
                        fichWidgets[i].prefab.gameObject.SetActive(true);
                        fichWidgets[i].isActive = false;
                    }
                }
            }

            fichWindow = GUI.Window(windowID, fichWindow, DoMyWindow, string.Empty, fichSkin.window);
        }

        private void DoMyWindow(int windowId)
        {
            int buttonCount = 0;
            for (int i = 0; i < fichWidgets.Length; ++i)
            {
                // A MAP widget shows only on the map scene, a LEVEL widget only on a level scene
                // and an ALL widget everywhere, with _all removed from its label.
                if (SceneManager.instance.IsMapScene() && fichWidgets[i].typeShowWidget == TypeShowWidget.MAP)
                {
                    buttonCount++;
                    if (GUILayout.Button(fichWidgets[i].button_name, fichSkin.button))
                    {
                        fichWidgets[i].isActive = true;
                        showFich = true;
                    }
                }
                else if (SceneManager.instance.IsLevelScene() && fichWidgets[i].typeShowWidget == TypeShowWidget.LEVEL)
                {
                    buttonCount++;
                    if (GUILayout.Button(fichWidgets[i].button_name, fichSkin.button))
                    {
                        fichWidgets[i].isActive = true;
                        showFich = true;
                    }
                }
                else if (fichWidgets[i].typeShowWidget == TypeShowWidget.ALL)
                {
                    buttonCount++;
                    if (GUILayout.Button(fichWidgets[i].button_name.Replace("_all", string.Empty), fichSkin.button))
                    {
                        fichWidgets[i].isActive = true;
                        showFich = true;
                    }
                }
            }
            // Example: with a toggle fixedHeight of 30 and four buttons shown, the window is (30 +
            // 10) × 4 = 160 px tall.
            fichWindow.height = (fichSkin.toggle.fixedHeight + 10) * buttonCount;

            GUI.DragWindow();
        }
    }
}
