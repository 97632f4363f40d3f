/*
 * Shows a draggable debug window with the frame rate averaged over each half-second. Update adds
 * Time.timeScale / Time.deltaTime every frame, and the coroutine started in Init divides that sum
 * by the frame count every 0.5 s, formats it, picks a colour and resets both. OnGUI draws the
 * window scaled by HUDMenu's ratios and applies the colour to the label style.
 */
using UnityEngine;
using System.Collections;

namespace HUDWidget
{
    public class FPS : MonoBehaviour
    {
        private Rect windowRect = new Rect(140, 10, 100, 55);
        private bool updateColor = true;
        private float frequency = 0.5F;
        private Color color = Color.white;

        private float accum = 0f;
        private int frames = 0;
        private GUIStyle labelStyle;
        private string sFPS = string.Empty;
        private Rect labelRect, dragRect;
        private HUDMenu hudMenu;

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
            hudMenu = GameObject.FindObjectOfType<HUDMenu>();

            labelRect = new Rect(0, 5, windowRect.width, windowRect.height);
            dragRect = new Rect(0, 0, Screen.width, Screen.height);
            StartCoroutine(UpdateCoroutine());
        }

        IEnumerator UpdateCoroutine()
        {
            while (true)
            {
                // The first pass runs before any frame is counted; with frames at 0 the float
                // division gives NaN rather than an exception.
                float fps = accum / frames;
                // Mathf.Clamp(1, 0, 10) is 1, so the format is f1: 59.73 shows as 59.7.
                sFPS = fps.ToString("f" + Mathf.Clamp(1, 0, 10));
                // 30 or more is green, above 10 and below 30 red, 10 or less yellow.
                color = (fps >= 30) ? Color.green : ((fps > 10) ? Color.red : Color.yellow);
                accum = 0.0f;
                frames = 0;
                yield return new WaitForSeconds(frequency);
            }
        }

        void Update()
        {
            // timeScale divided by deltaTime is this frame's rate: a 0.02 s frame at scale 1 adds
            // 50.
            accum += Time.timeScale / Time.deltaTime;
            ++frames;
        }

        void OnGUI()
        {
            GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(HUDMenu.ratioX, HUDMenu.ratioY, 1)); 
            if (labelStyle == null)
            {
                labelStyle = new GUIStyle(GUI.skin.label);
                labelStyle.normal.textColor = Color.white;
                labelStyle.alignment = TextAnchor.MiddleCenter;
                labelStyle.fontSize = hudMenu.Scale(50);
            }

            windowRect = GUI.Window(1, windowRect, DoMyWindow, "FPS", hudMenu.menuSkin.window);
            labelStyle.normal.textColor = updateColor ? color : Color.white;
        }

        void DoMyWindow(int windowID)
        {
            GUI.Label(labelRect, sFPS, labelStyle);
            GUI.DragWindow(dragRect);
        }
    }
}
