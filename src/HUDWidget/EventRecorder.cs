/*
 * Records taps during a debug session and replays them by moving a cursor sprite and sending
 * OnPress and OnClick messages to whatever colliders lie under each tap. Init clones the main
 * camera into a stripped overlay camera that renders only the cursor, and subscribes OnClick to
 * the static OnGUIClick delegate. While isRec is set, Update turns each press into a world point
 * paired with the main camera position. SaveToFile writes both lists and the screen size to a .dat
 * file, and PlayRecord loads one back into touchArray and camArray for Update to step through.
 */
using UnityEngine;
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace HUDWidget
{
    public class EventRecorder : MonoBehaviour
    {
        public delegate void GUIClick(Vector3 pos);

        /// <summary>
        /// Static so any code can raise a click; Init adds OnClick to it, and OnDestroy clears
        /// every subscriber, not only this one.
        /// </summary>
        public static GUIClick OnGUIClick;

        /// <summary>
        /// Added to each recorded x and y to place the cursor sprite during playback.
        /// </summary>
        public Vector2 spriteOffset = Vector2.zero;
        /// <summary>
        /// Per-second factor for Vector3.Lerp: at 3 and a 0.016 s frame the cursor closes about
        /// 4.8% of the remaining gap each frame.
        /// </summary>
        public float lerpSpeed = 3;
        /// <summary>
        /// Playback fires the events once the cursor's absolute x and y are each within this
        /// distance of the target's.
        /// </summary>
        public float lerpThreshold = 0.025f;

        /// <summary>
        /// Given to the cloned camera so it draws only the cursor, and turned into the layer name
        /// this object is moved to.
        /// </summary>
        public LayerMask cullingMask;
        public bool emulateDeviceResolution = false;

        public Sprite cursor_up;
        public Sprite cursor_down;

        public GUISkin guiSkin;
        public GUISkin recSkin;

        private HUDMenu hudMenu;
        private const string recordExtension = "dat";
        private const string camCloneLabel = "RecordCam";

        /// <summary>
        /// Filled in parallel by OnClick, one entry per recorded press, and replaced by empty lists
        /// after each save.
        /// </summary>
        private List<Vector3> eventsPos = new List<Vector3>();
        private List<Vector3> camPos = new List<Vector3>();
        private string recordFolder = string.Empty;

        private Vector2 scrollPosition = Vector2.zero;
        /// <summary>
        /// Sent in this order at every replayed point: OnPress first, then OnClick.
        /// </summary>
        private string[] availableEvents = { 
            GUI_EVENT.onPress,
            GUI_EVENT.onClick
        };

        /// <summary>
        /// Number of saved records for the loaded level; OnGUI draws that many buttons and indexes
        /// recordsPaths with them.
        /// </summary>
        public static int recordCount = 0;
        private bool isRec = false;
        private bool isPlaying = false;
        private string recLabel = string.Empty;

        private SpriteRenderer cursorSRender;
        private Transform mainCam;

        private int pixelPerUnit;
        private int screenWidth;
        private int screenHeight;
        private string[] recordsPaths;

        private int currentEvent = 0;
        /// <summary>
        /// Set together by PlayRecord; currentEvent walks both during playback.
        /// </summary>
        private Vector3[] touchArray;
        private Vector3[] camArray;
        private Rect temp;

        private static Dictionary<string, int> us = null;

        private void OnDestroy()
        {
            OnGUIClick = null;

            // Destroys the overlay camera clone together with this recorder.
            Destroy(mainCam.gameObject);
        }

        private void Awake()
        {
            // Like the other HUD widgets, it survives scene loads and deactivates itself outright
            // on non-debug builds.
            DontDestroyOnLoad(gameObject);
            if (!Debug.isDebugBuild)
            {
                gameObject.SetActive(false);
                return;
            }

            Init();
        }

        private void OnGUI()
        {
            if (!isRec)
            {
                // Idle state only: a centred record button and one button per saved record;
                // nothing is drawn while a record plays.
                if (!isPlaying)
                {
                    // Uses the cached screen size, which PlayRecord replaces with the size stored
                    // in the record, so the button follows the recorded resolution after a replay.
                    if (GUI.Button(new Rect((screenWidth - 150f) / 2f, (screenHeight - 150f) / 2f, 150, 150), recLabel, recSkin.button))
                    {
                        Rec();
                    }
                    scrollPosition = GUI.BeginScrollView(new Rect(0, 50, Screen.width - 40, (Screen.height / 4) + 20), scrollPosition, new Rect(0, 0, 100, 400));
                    GUILayout.BeginVertical();
                    // Buttons sit 40 px apart inside a 400 px tall content area, so nine fit whole
                    // (the ninth ends at 370).
                    for (int i = 0; i < recordCount; ++i)
                    {
                        if (GUI.Button(new Rect(Screen.width / 2 - 100, 20 + i * 40, 200, 30), "Record " + i, guiSkin.button))
                        {
                            PlayRecord(recordsPaths[i]);
                        }
                    }
                    GUILayout.EndVertical();
                    GUI.EndScrollView();
                }
            }
            else
            {
                // While recording, a 100 px box on the right edge stops and saves; the file name
                // carries the level name, which RefreshRecList filters on, and a timestamp.
                if (GUI.Button(new Rect(screenWidth - 100, (screenHeight - 100f) / 2f, 100, 100), string.Empty, recSkin.box) && isRec)
                {
                    isRec = false;
                    string fileName = recordFolder + "/record" + Application.loadedLevelName + "_" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss") + "." + recordExtension;
                    SaveToFile(fileName);
                }
            }
        }

        private void Init()
        {
            hudMenu = GameObject.FindObjectOfType<HUDMenu>();

            screenHeight = Screen.height;
            screenWidth = Screen.width;
            // Only the first instance creates the clone; a later one finds an object named
            // RecordCam and skips this block.
            if (!GameObject.Find(camCloneLabel))
            {
                mainCam = Instantiate(Camera.main.transform) as Transform;
                mainCam.name = camCloneLabel;
                // Strips the audio listener and input components copied from the main camera,
                // leaving a camera that only renders.
                Component[] components = new Component[] { mainCam.GetComponent<AudioListener>(), mainCam.GetComponent<UICamera>(), mainCam.GetComponent<TouchMove>(), mainCam.GetComponent<TouchZoom>() };
                CleanCamera(components);

                // Depth-only clearing draws the cursor over the main camera's image instead of
                // wiping it.
                mainCam.camera.clearFlags = CameraClearFlags.Depth;
                mainCam.camera.cullingMask = cullingMask;
                if (mainCam.GetComponent<tk2dCamera>())
                {
                    // The inverse of the world size at distance 0 is taken as pixels per unit.
                    pixelPerUnit = (int)(1f / mainCam.GetComponent<tk2dCamera>().GetSizeAtDistance(0));
                }
            }

            OnGUIClick += OnClick;

            // Parenting to the clone and moving to the mask's layer makes the cursor visible
            // through that camera.
            gameObject.transform.parent = mainCam;
            gameObject.layer = LayerMask.NameToLayer(LayerMaskExtensions.MaskToString(cullingMask));
            gameObject.AddComponent<SpriteRenderer>();
            cursorSRender = gameObject.GetComponent<SpriteRenderer>();
            cursorSRender.sprite = cursor_up;
            // The cursor stays hidden until PlayRecord enables it.
            cursorSRender.enabled = false;

            RefreshRecList();
        }

        private void RefreshRecList()
        {
            recordFolder = FileManager.GetPersistentDataPath() + "/Event_Recorder";
            if (!FileManager.GetDirectoryExists(recordFolder))
            {
                FileManager.CreateDirectory(recordFolder);
                return;
            }

            // Every .dat file at the folder's top level; the loop below keeps those whose path
            // contains the loaded level's name.
            recordsPaths = Directory.GetFiles(recordFolder, "*." + recordExtension, SearchOption.TopDirectoryOnly);

            List<string> levelRecords = new List<string>();
            int count = 0;
            foreach (string file in recordsPaths) 
            {
                // recordCount counts only the current level's files, and recordsPaths is
                // narrowed to the same files, so OnGUI indexes match the buttons.
                if(file.Contains(Application.loadedLevelName))
                {
                    count++;
                    recordCount = count;
                    levelRecords.Add(file);
                }
            }
            recordsPaths = levelRecords.ToArray();
            recordCount = count;
        }

        private void CleanCamera(Component[] components)
        {
            // Destroy takes effect at the end of the frame, so the components still exist when
            // this method returns.
            for (int i = 0; i < components.Length; ++i)
            {
                Component component = components[i];
                Destroy(component);
            }

            Debug.Log("Clean camera done");
        }

        private void OnClick(Vector3 pos)
        {
            // Converts the screen point to world space through the overlay camera and stores the
            // main camera's position with it, so playback can restore the view before each tap.
            if (OnGUIClick != null && !isPlaying)
            {
                Vector3 newPos = mainCam.camera.ScreenToWorldPoint(pos);

                eventsPos.Add(newPos);
                camPos.Add(Camera.main.transform.position);
            }
        }

        private void Update()
        {
            // Presses are captured only while recording and never during playback; the touch
            // position gets z = 0 before conversion.
            if (Input.GetMouseButtonDown(0) && !isPlaying && isRec)
            {
                Vector3 position = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y);
                OnGUIClick(position);
            }

            if (isPlaying)
            {
                // Guard for an empty record or an index past the end.
                if (touchArray.Length <= currentEvent)
                {
                    return;
                }

                // The main camera jumps to the position stored with this event on every frame
                // until the event fires.
                Camera.main.transform.position = camArray[currentEvent];

                Vector2 newPos = new Vector2(touchArray[currentEvent].x + spriteOffset.x, touchArray[currentEvent].y + spriteOffset.y);
                gameObject.transform.position = Vector3.Lerp(gameObject.transform.position, new Vector3(newPos.x, newPos.y, gameObject.transform.position.z), lerpSpeed * Time.deltaTime);
                // Compares absolute coordinates, so the target counts as reached when |x| and |y|
                // each differ by at most lerpThreshold.
                if (Mathf.Abs(Mathf.Abs(gameObject.transform.position.x) - Mathf.Abs(newPos.x)) <= lerpThreshold && Mathf.Abs(Mathf.Abs(gameObject.transform.position.y) - Mathf.Abs(newPos.y)) <= lerpThreshold)
                {
                    SimulateEvents(touchArray[currentEvent]);
                    currentEvent += 1;
                    // After the last event, playback ends, the index returns to 0 and the cursor
                    // hides, which brings back the idle buttons in OnGUI.
                    if (touchArray.Length == currentEvent)
                    {
                        isPlaying = false;
                        currentEvent = 0;
                        cursorSRender.enabled = false;
                    }
                }
            }
        }

        private void PlayRecord(string file)
        {
            if (FileManager.GetFileExists(file))
            {
                StringBuilder sb = new StringBuilder();

                using (StreamReader sr = new StreamReader(file))
                {
                    string line;

                    while ((line = sr.ReadLine()) != null)
                    {
                        sb.AppendLine(line);
                    }
                }

                string result = sb.ToString();
                // File layout: N lines of x,y,z taps, N lines of cx,cy,cz camera positions, then
                // one wW,hH line; the trailing newline adds an empty last element, so
                // events.Length is 2N+2.
                string[] events = result.Split("\n"[0]);

                // Example with N = 3: events has 8 elements, so ptemp holds 3, ctemp holds 4 (the
                // last slot stays zero) and border is 3.
                Vector3[] ptemp = new Vector3[(events.Length / 2) - 1];
                Vector3[] ctemp = new Vector3[events.Length / 2];
                int border = (events.Length / 2) - 1;

                for (int i = 0; i < border; ++i)
                {
                    string[] posValue = events[i].Split(","[0]);
                    if (!string.IsNullOrEmpty(posValue[0]))
                    {
                        float x = float.Parse(posValue[0]);
                        float y = float.Parse(posValue[1]);
                        float z = float.Parse(posValue[2]);
                        ptemp[i] = new Vector3(x, y, z);
                    }
                }

                // Indices N to 2N−1 are camera lines, 2N is the size line and 2N+1 the empty tail
                // skipped by the null-or-empty check; Substring(1) strips the c, w or h prefix.
                for (int i = border; i < events.Length; ++i)
                {
                    string[] posValue = events[i].Split(","[0]);
                    if (!string.IsNullOrEmpty(posValue[0]))
                    {
                        if ((i - border) >= border)
                        {
                            // Replaces the cached screen size with the recorded one, which OnGUI
                            // then uses for its button layout.
                            screenWidth = int.Parse(posValue[0].Substring(1));
                            screenHeight = int.Parse(posValue[1].Substring(1));
                        }
                        else
                        {
                            float x = float.Parse(posValue[0].Substring(1));
                            float y = float.Parse(posValue[1].Substring(1));
                            float z = float.Parse(posValue[2].Substring(1));

                            ctemp[i - border] = new Vector3(x, y, z);
                        }
                    }
                }

                // Playback starts on the next Update from currentEvent, which is 0 after
                // construction and after a finished replay.
                touchArray = ptemp;
                camArray = ctemp;
                cursorSRender.enabled = true;
                isPlaying = true;
            }
            else
            {
                Debug.LogWarning("Records not found");
            }
        }

        private void SaveToFile(string path)
        {
            // Concatenating onto null acts like appending to an empty string, so a recording with
            // no presses writes only the size line.
            string text = null;
            foreach (Vector3 pos in eventsPos)
            {
                text += pos.x.ToString() + "," + pos.y.ToString() + "," + pos.z.ToString() + "\n";
            }

            foreach (Vector3 pos in camPos)
            {
                // The c prefix marks camera lines and is what PlayRecord's Substring(1) removes.
                text += "c" + pos.x.ToString() + ",c" + pos.y.ToString() + ",c" + pos.z.ToString() + "\n";
            }

            text += "w" + screenWidth.ToString() + ",h" + screenHeight.ToString();
            File.WriteAllText(path, text);

            eventsPos = new List<Vector3>();
            camPos = new List<Vector3>();

            Debug.Log("Save record done");

            // Rescans the folder so the new file appears in the list.
            RefreshRecList();
        }

        private void Rec()
        {
            StartCoroutine(StartRec());
        }

        private IEnumerator StartRec()
        {
            // Hides the HUD menu items and shows Wait... for two seconds before isRec turns on, so
            // the tap on the record button itself is not recorded.
            hudMenu.HideMenuItems();
            recLabel = "Wait...";
            yield return new WaitForSeconds(2);
            Debug.Log("Recording...");
            recLabel = string.Empty;
            isRec = true;
        }

        private void SimulateEvents(Vector3 position)
        {
            foreach (string e in availableEvents)
            {
                // The stored point is a world position and is converted to screen pixels before
                // the raycast.
                SimulateEvent(e, mainCam.camera.WorldToScreenPoint(position));
            }
        }

        private void SimulateEvent(string guiEvent, Vector3 position)
        {
            // Casts a ray through the screen point from every UICamera except the overlay clone
            // and sends the message to each collider hit, with no receiver required.
            UICamera[] ngPopupCameras = GameObject.FindObjectsOfType<UICamera>();

            if (ngPopupCameras.Length == 0)
            {
                Debug.LogWarning("NGUI camera is not found");
                return;
            }

            foreach (UICamera uic in ngPopupCameras)
            {
                if (uic.name == camCloneLabel)
                {
                    continue;
                }

                Vector3 pos = position;
                Ray ray = uic.camera.ScreenPointToRay(pos);
                RaycastHit[] results = Physics.RaycastAll(ray);

                foreach (RaycastHit h in results)
                {
                    switch (guiEvent)
                    {
                        // OnClick is sent with no argument, OnPress with true.
                        case GUI_EVENT.onClick:
                            h.collider.SendMessage(guiEvent, null, SendMessageOptions.DontRequireReceiver);
                            break;
                        case GUI_EVENT.onPress:
                            h.collider.SendMessage(guiEvent, true, SendMessageOptions.DontRequireReceiver);
                            break;
                        default:
                            Debug.Log("Detect unknown GUI_EVENT = " + guiEvent);
                            break;
                    }
                }
            }
            // Shows the pressed cursor for 0.25 s; SpriteUP, started by name, puts the up sprite
            // back.
            cursorSRender.sprite = cursor_down;
            StartCoroutine("SpriteUP");
        }

        private IEnumerator SpriteUP()
        {
            yield return new WaitForSeconds(0.25f);
            cursorSRender.sprite = cursor_up;
        }

        /// <summary>
        /// Message names for SendMessage; only onPress and onClick are listed in availableEvents.
        /// </summary>
        public static class GUI_EVENT
        {
            public const string onSubmit = "OnSubmit";
            public const string onClick = "OnClick";
            public const string onDoubleClick = "OnDoubleClick";
            public const string onHover = "OnHover";
            public const string onPress = "OnPress";
            public const string onSelect = "OnSelect";
            public const string onScroll = "OnScroll";
            public const string onDrag = "OnDrag";
            public const string onDrop = "OnDrop";
            public const string onKey = "OnKey";
        }
    }
}
