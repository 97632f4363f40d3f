/*
 * Builds the map scene for one zone and runs its input and per-frame upkeep. Start finds the child
 * containers and loads the zone map, either from a Resources prefab or, when there is none, from a
 * downloaded asset bundle. One frame later the map clip's named children are turned into level
 * pillows, chests and characters, and characters are filtered by the shared currentCharacterTags
 * list that zone triggers update first. Each frame, pillows and characters are switched on or off
 * by their x against the camera rectangle. Clicks and presses reach this object through NGUI's
 * fall-through and are resolved by raycasts.
 */
using System.Collections.Generic;
using UnityEngine;
using pumpkin.display;
using pumpkin.events;
using System;
using System.Collections;
using System.Linq;

using static DLCManager;
using static UserData;

public class MapScene : BaseScene
{
    [SerializeField] GameObject pillowPrefab;
    [SerializeField] GameObject currentLevelLabel;
    [SerializeField] GameObject friendPrefab;

    /// <summary>
    /// Chooses which coordinates isObjectVisible tests; CheckVisible only ever asks for X.
    /// </summary>
    private enum Axis
    {
        X,
        Y,
        Both
    }

    private float lastCamY = 0;

    private float minY = 0, maxY = 0;

    private int topMapOrder = 0;
    private int bottomMapOrder = 0;
    private int currentMapOrder = 0;

    /// <summary>
    /// Pillow whose press animation was last started; AnimatePillow stops it when the press moves
    /// to another pillow or off every pillow.
    /// </summary>
    private Pillow lastOverPillow = null;

    private tk2dCamera mainCamera;

    private Transform mapContent;
    private Transform pillowsTransform;
    private Transform friendsTransform;
    private Transform charactersTransform;

    /// <summary>
    /// Chest most recently opened by OpenChest.
    /// </summary>
    private Chest currentChest = null;

    /// <summary>
    /// Bundle library entry for the loaded zone, set in LoadMap. It supplies the map when no
    /// Resources prefab exists, and CreateFX uses it to look for FX swfs.
    /// </summary>
    private BundleLibItem bundle;

    /// <summary>
    /// Fallback tag list returned by GetCurrentCharacterTags when no character tag is active.
    /// </summary>
    List<string> defaultCharacterTags = new List<string>();
    /// <summary>
    /// Names of the characters allowed on the map. The add paths check Contains first, so each name
    /// appears at most once.
    /// </summary>
    List<string> currentCharacterTags = new List<string>();

    /// <summary>
    /// Level-keyed triggers consumed by GetCurrentCharacterTags; each carries a name-to-visibility
    /// map.
    /// </summary>
    private List<Character.Trigger> charactersTriggers = new List<Character.Trigger>();

    /// <summary>
    /// Applies, in list order, every trigger whose id is at or below currentLevel, so a later
    /// trigger overrides an earlier one for the same name. Example: triggers 5 {a:true} and 10
    /// {a:false} with currentLevel 12 add a and then remove it. Returns the live
    /// currentCharacterTags list, not a copy, or defaultCharacterTags when that list is empty.
    /// </summary>
    List<string> GetCurrentCharacterTags(int currentLevel)
    {
        List<string> ss = new List<string>();

        foreach(Character.Trigger trigger in charactersTriggers)
        {
            if(currentLevel >= trigger.id)
            {
                UpdateCurrentCharacterTags(trigger.eventCharacter);
            }
        }

        ss = currentCharacterTags;

        if(ss.Count == 0)
        {
            ss = defaultCharacterTags;
        }

        return ss;
    }

    /// <summary>
    /// A true entry adds the name if it is missing and a false entry removes it; removing an absent
    /// name leaves the list unchanged.
    /// </summary>
    void UpdateCurrentCharacterTags(Dictionary<string, bool> eventCharacter)
    {
        foreach(string f in eventCharacter.Keys)
        {
            if(eventCharacter[f])
            {
                if(!currentCharacterTags.Contains(f))
                {
                    currentCharacterTags.Add(f);
                }
            }
            else
            {
                currentCharacterTags.Remove(f);
            }
        }
    }

    /// <summary>
    /// Current map zone id
    /// </summary>
    public static int currentZoneID = 0;

    /// <summary>
    /// Instance copy of the zone passed to LoadMap. Chest lookups use it, while InitMap and
    /// CreateFX read the static currentZoneID.
    /// </summary>
    private int zoneID = 0;

    /// <summary>
    /// Camera position for the chest named by UserData.viewChest, filled in when that chest is
    /// placed; until then it holds Vector3.zero.
    /// </summary>
    private Vector3 chestPos;

    private List<Pillow> pillowsList = new List<Pillow>();
    private List<GameObject> charactersList = new List<GameObject>();

    /// <summary>
    /// Zone id to map clip, filled by InitMap. GetLevelPos throws when the current zone is missing,
    /// and ScrollToCurrentLevel returns without moving. Dictionary.Add throws if the same zone is
    /// added twice.
    /// </summary>
    private Dictionary<int, pumpkin.display.MovieClip> mapsOrder = new Dictionary<int, pumpkin.display.MovieClip>();

    /// <summary>
    /// List of downloaded asset bundles
    /// </summary>
    private List<string> bundleURLs = new List<string>();

    /// <summary>
    /// Map position of each visible character child by name; only the first position seen for a
    /// name is kept. InitCharacter reads it for characters built from bundles.
    /// </summary>
    private Dictionary<string, Vector3> charactersPos = new Dictionary<string, Vector3>();

    /// <summary>
    /// The "mcbPref" resource loaded in Load; every movie-clip object built from a bundle is cloned
    /// from it.
    /// </summary>
    private GameObject _mcbObjectPrefab = null;

    /// <summary>
    /// Bubble shown by TryShowMapTutorial; TryHideMapTutorial destroys it.
    /// </summary>
    TutorialHint _tutorialHint = null;

    /// <summary>
    /// Subscribes to splash removal so the map hint can appear once the splash is gone. Setting
    /// UICamera.fallThrough to this object makes NGUI send events no UI widget handled to it, which
    /// is how OnClick and OnPress get called.
    /// </summary>
    protected override void Awake()
    {
        SceneManager.instance.OnSplashRemoved += TryShowMapTutorial;

        SpriteLibrary.ClearAll();

        base.Awake();

        mainCamera = SceneManager.instance.mainCamera;

        UICamera.fallThrough = gameObject;

        // Asks FriendsManager for friend data when none exists yet; InitPillow later reads friends
        // by level.
        if (!FriendsManager.FriendsExist())
        {
            FriendsManager.Get();
        }
    }

    protected override void Start()
    {
        base.Start();

        // Load starts building the map; pillow placement finishes a frame later in the InitPillow
        // coroutine.
        Load();

        SceneManager.instance.TouchControlsSetActive(true);
        TouchMove.touchAvailable = true;
        TouchZoom.touchAvailable = true;

        DailyBonus.Instance.ResetCurrentTaskNumber();

        TryShowTalesBookTutorial();
    }

    void TryShowTalesBookTutorial()
    {
        // Shown only at level 51 while scenario 1 is unpassed. The scenario is marked passed only
        // when BookBtn is found, so a missing button lets it try again next time.
        if (UserData.instance.levelStatistics.currentLevel == 51 && !UserData.instance.tutorial.TestScenarioPassed(1))
        {
            GameObject talesBook = GameObject.Find("BookBtn");
            if(talesBook != null)
            {
                TutorialHint.Show(new TutorialStep(null, "tutorial-first-tale") { important = true, isNgui = true }, talesBook);
                // Moves the hint's blind one level up the hierarchy.
                TutorialHint.instance.Blind.transform.parent = TutorialHint.instance.Blind.transform.parent.parent;
                UserData.instance.tutorial.PassScenario(1);
            }
        }
    }

    /// <summary>
    /// Decides if we can show 'map-hint' tutorial, and then shows it if so
    /// </summary>
    void TryShowMapTutorial()
    {
        // The handler stays subscribed across splash removals, so it does nothing unless the map
        // scene is active.
        if (!SceneManager.instance.IsMapScene())
            return;

        if (!UserData.instance.tutorial.TestScenarioPassed(12))
        {
            // Players already past level 12 have scenario 12 marked passed without seeing it. On
            // this path the handler stays subscribed until OnDestroy.
            if (UserData.instance.CurrentUnlockedLevel.id > 12)
            {
                UserData.instance.tutorial.PassScenario(12);
                return;
            }

            Vector2 pos = GetCurrentLevelPos();
            // Lifts the hider's anchor 20 units above the current level's pillow.
            pos.y += 20f;
            TutorialNguiHider.Show(pos);

            TutorialBubbleData tutorialData = new TutorialBubbleData();
            tutorialData.textKey = "tutorial_map_hint";
            tutorialData.screenSide = "lower_right";
            tutorialData.portraitScale = 1.4f;
            tutorialData.landscapeScale = 1.4f;

            _tutorialHint = TutorialHint.ShowBubble(tutorialData);
            UserData.instance.tutorial.PassScenario(12);

            // Unsubscribes after showing, so the bubble appears at most once per scene.
            SceneManager.instance.OnSplashRemoved -= TryShowMapTutorial;
        }
    }

    /// <summary>
    /// Returns true when the hider was active and is now hidden, so OnClick uses that click only to
    /// dismiss the tutorial.
    /// </summary>
    bool TryHideMapTutorial()
    {
        if (TutorialNguiHider.IsActive)
        {
            TutorialNguiHider.Hide();
            if (_tutorialHint != null)
                GameObject.Destroy(_tutorialHint.gameObject);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Linear search returning the first pillow whose level dotID matches, or null.
    /// </summary>
    Pillow FindPillow(int id)
    {
        foreach (Pillow pillow in pillowsList)
        {
            // Level ID was changed to dotID.
            // Level IDs are 61, 62, ... , 65, and here id = 0, ... , 4
            if (pillow.level.dotID == id)
            {
                return pillow;
            }
        }

        return null;
    }

    protected override void Update()
    {
        base.Update();

        bool splashVisible = SceneManager.instance.SplashVisible();

        if (!splashVisible)
        {
            // A nonzero viewChest asks to show a chest. The camera jump waits until the splash is
            // hidden and happens once, because viewChest is cleared straight after.
            if (UserData.instance.viewChest != 0)
            {
                mainCamera.gameObject.transform.localPosition = chestPos;
                UserData.instance.viewChest = 0;
            }
        }

        // Runs every frame so objects switch on and off as the camera moves.
        CheckVisible();
    }

    protected override void UpdateOrientation(ScreenOrientation newOrientation)
    {
        base.UpdateOrientation(newOrientation);

        // After the base class recomputes zoom for the new orientation, drag and zoom limits are
        // resynced so the current zoom becomes the minimum scale.
        TouchMove.defaultCamSize = mainCamera.ZoomFactor;
        TouchZoom.minScale = mainCamera.ZoomFactor;
        TouchZoom.tempZoomFactor = mainCamera.ZoomFactor;
    }

    /// <summary>
    /// Local position of the map under MapContent; FX reuse it with z set to -5.
    /// </summary>
    public static Vector3 initPos = new Vector3(0, 0, 100);

    private void CameraToZeroPos()
    {
        tk2dCamera.Instance.transform.position = Vector3.zero;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        SceneManager.instance.TouchControlsSetActive(false);

        // Unloads each bundle URL recorded by LoadMap.
        if (bundleURLs.Count > 0)
        {
            foreach (string url in bundleURLs)
            {
                UnloadAssetBundle(url);
            }
        }

        // Removes the handler from the scene manager's event so no call reaches this destroyed
        // scene.
        SceneManager.instance.OnSplashRemoved -= TryShowMapTutorial;
    }

    private void Load()
    {
        // Must be loaded before LoadMap, because the bundle path clones this prefab.
        _mcbObjectPrefab = Resources.Load<GameObject>("mcbPref");

        mapContent = transform.Find("MapContent");

        pillowsTransform = transform.Find("PillowsAndDots").Find("Pillows");

        friendsTransform = transform.Find("Friends");

        charactersTransform = transform.Find("Characters");

        // Uses the static zone id, so LoadMap's zoneID and currentZoneID match at this point.
        LoadMap(currentZoneID);
    }

    /// <summary>
    /// Load all layers of choosen map
    /// </summary>
    /// <param name="zoneId">ID of map layer which will be shown</param>
    private void LoadMap(int zoneId)
    {
        Debug.Log("Zone id = " + zoneId);

        ZoneLibItem zone =  ZoneLibrary.instance.GetItem(zoneId);
        // A trigger applies when its eventId is empty or below the current unlocked level id
        // (strict). Example: eventId "20" applies at unlocked level 25 but not at 20.
        // Convert.ToInt32 throws on a non-numeric eventId. Triggers run in list order, so a later
        // one wins for the same character.
        foreach (ZoneTrigger trigger in zone.triggers)
        {
            if (trigger.eventId == string.Empty || Convert.ToInt32(trigger.eventId) < UserData.instance.CurrentUnlockedLevel.id)
            {
                foreach (ZoneTriggerParameter param in trigger.parameters)
                {
                    // If a zone trigger is "on" then all related characters should be on
                    if (param.isShow)
                    {
                        if (!currentCharacterTags.Contains(param.charName))
                        {
                            currentCharacterTags.Add(param.charName);
                        }
                    }
                    else
                    {
                        // If a zone trigger is "off" then all related characters should be off
                        currentCharacterTags.Remove(param.charName);
                    }
                }
            }
        }

        // A local zone prefab lives at Maps/map_{zoneId}/map; a null result means the zone must
        // come from a bundle.
        GameObject map = (GameObject)Resources.Load("Maps/map_" + zoneId + "/map");
        GameObject mapObject = null;
        if (map != null)
        {
            mapObject = Instantiate(map);
        }

        bundle = BundleLibrary.instance.GetItemByZone(zoneId);

        // Set before InitMap runs so chest placement and click handling look up the right zone.
        zoneID = zoneId;

        if (mapObject != null)
        {
            Debug.Log("Start init map");

            InitMap(mapObject);

       }
        else //if its DLC
        {
            if (bundle != null)
            {
                // Recorded so OnDestroy can unload the bundle.
                bundleURLs.Add(bundle.url);

                string name = string.Format("map_{0}.swf", zoneID);
                // InitMap is the callback and receives the object the download produces.
                StartCoroutine(DownloadBundle(bundle.url, name, InitMap));
            }
            else
            {
                // Neither source exists, so InitMap and InitPillow never run and no pillows or
                // chests are placed.
                Debug.Log("Can't load map");
            }
        }
    }

    System.Collections.IEnumerator DownloadBundle(string url, string name, Action<UnityEngine.Object> callback)
    {
        // Waits on DownloadAssetBundle, passing 0 as its second argument.
        yield return StartCoroutine(DownloadAssetBundle(url, 0, name, callback));
    }

    /// <summary>
    /// Returns null, with a warning, when no loaded bundle contains the swf. Otherwise it clones
    /// mcbPref, sets the renderer's sorting layer and loads the item "swf:linkage"; for example
    /// map_3.swf and bg give map_3.swf:bg.
    /// </summary>
    GameObject InstantiateMovieClipBehaviourGameObject(string swfName, string linkageName, string goName, string renderLayer = "Default")
    {
        if (!DLCManager.IsSwfAvailableInBundles(swfName))
        {
            Debug.LogWarning(String.Format("Attention! Bundles don't contain \"{0}\"!", swfName));
            return null;
        }

        string itemName = swfName + ":" + linkageName;

        GameObject mcObject = Instantiate(_mcbObjectPrefab) as GameObject;
        MovieClipBehaviour mcBehaviour = mcObject.GetComponent<MovieClipBehaviour>();
        mcBehaviour.GetComponent<UnityEngine.Renderer>().sortingLayerName = renderLayer;

        mcBehaviour.loadMovieClip(itemName);

        mcObject.name = goName;

        return mcObject;
    }

    /// <summary>
    /// Initialize loading of one map layer
    /// </summary>
    /// <param name="map">Map object</param>
    private void InitMap(UnityEngine.Object map)
    {
        // A failed load hands InitMap null; nothing is placed in that case.
        if (map == null) return;

        GameObject bg = map as GameObject;

        // A bundle result is not a GameObject, so the map is rebuilt from the bg linkage of
        // map_{currentZoneID}.swf.
        if (bg == null) // if not from the resourses (if from the bundle), needs constructing
        {
            string swfName = string.Format("map_{0}.swf", currentZoneID);
            bg = InstantiateMovieClipBehaviourGameObject(swfName, "bg", "map", "Default");
        }

        MovieClipBehaviour mcBehaviour = bg.GetComponent<MovieClipBehaviour>();
        pumpkin.display.MovieClip mc = mcBehaviour.movieClip;

        // Drag limits are half the clip size plus 110 extra vertically. Example: a 2000x3000 clip
        // gives (1000, 1610).
        TouchMove.limitVector = new Vector2(mc.width / 2, (mc.height / 2) + 110);

        bg.transform.parent = mapContent;
        bg.transform.localPosition = initPos;

        BoxCollider col = bg.AddComponent<BoxCollider>();
        col.size = new Vector2(mc.width, mc.height);
        // The clip's origin is its top-left corner and its content extends downward, so the
        // collider centre sits at (w/2, -h/2).
        col.center = new Vector2(mc.width / 2, -mc.height / 2);

        // Zone 0 is treated as zone 1 from here on: for the mapsOrder key, FX paths and swf names.
        if (currentZoneID == 0)
            currentZoneID = 1;

        mapsOrder.Add(currentZoneID, mc);

        // Children named lvl_, chest_ and char_ are placed; the zone id doubles as the character
        // prefab order.
        StartCoroutine(InitPillow(mc, "lvl", "chest", "char", currentZoneID));

        // FX are created at once, while pillows wait one frame inside InitPillow.
        CreateAllFX();
    }

    private void CreateAllFX()
    {
        CreateFX("top");
        CreateFX("back");
    }

    private void CreateFX(string fxName)
    {
        // Example for zone 2 and "top": Maps/map_2/fx/top/top. When it is missing and the bundle
        // has a URL, map_2_ani_top.swf with linkage ani is tried instead.
        string path = "Maps/map_" + currentZoneID + "/fx/" + fxName + "/" + fxName;
        GameObject fxPref = (GameObject)Resources.Load(path);
        GameObject fx = null;

        if (fxPref != null)
        {
            fx = InstantiateFX(fxPref as UnityEngine.Object);
        } else if (bundle != null && String.IsNullOrEmpty(bundle.url) == false)
        {
            string swfName = String.Format("map_{0}_ani_{1}.swf", currentZoneID, fxName);
            fx = InstantiateFX(swfName, "ani", fxName + " ani");
        }

        // Gives "Map top anim" or "Map back anim", replacing the "Fog of war" layer set at
        // creation. A null fx is ignored.
        string sortingLayerName = String.Format("Map {0} anim", fxName);
        SetSortingLayer(ref fx, sortingLayerName);
    }

    GameObject InstantiateFX(String swfName, String linkageName, String goName)
    {
        GameObject fxGO = InstantiateMovieClipBehaviourGameObject(swfName, linkageName, goName, "Fog of war");
        PlaceFX(ref fxGO);

        return fxGO;
    }

    GameObject InstantiateFX(UnityEngine.Object fxPref)
    {
        GameObject fxGO = Instantiate(fxPref) as GameObject;
        PlaceFX(ref fxGO);

        return fxGO;
    }

    /// <summary>
    /// Puts FX under MapContent at initPos with z -5, nearer the camera than the map's z of 100.
    /// </summary>
    void PlaceFX(ref GameObject fxGO)
    {
        if (fxGO != null)
        {
            fxGO.transform.parent = mapContent;

            Vector3 pos = initPos;
            pos.z = -5;
            fxGO.transform.localPosition = pos;
        }
    }

    /// <summary>
    /// Tolerates a null object or one without a MeshRenderer.
    /// </summary>
    void SetSortingLayer(ref GameObject go, string layerName)
    {
        if (go == null)
            return;

        MeshRenderer mr = go.GetComponent<MeshRenderer>();
        SetSortingLayer(ref mr, layerName);
    }

    void SetSortingLayer(ref MeshRenderer mr, String layerName)
    {
        if (mr == null)
            return;

        mr.sortingLayerName = layerName;
    }

    /// <summary>
    /// Initialize pillows for all dots and heroes on current map layer
    /// </summary>
    /// <param name="mc">MovieClip object of current map layer</param>
    private IEnumerator InitPillow(pumpkin.display.MovieClip mc, String levelPrefix, String chestPrefix, String charsPrefix, int order)
    {
        // Do nothing for one frame and then continue
        yield return new WaitForEndOfFrame();

        LevelLibrary levelsLib = LevelLibrary.instance;

        for (int i = 0; i < mc.numChildren; i++)
        {
            DisplayObject obj = mc.getChildAt(i);

            if (obj.name == string.Empty) continue;

            // Flash y grows downward, so it is negated for Unity; z starts at 0.
            Vector3 pos = new Vector3(obj.x, -obj.y, 0);

            // Only non-bonus lvl_ children become pillows.
            if (obj.name.StartsWith(levelPrefix + "_"))
            {
                if (!obj.name.Contains("bonus"))
                {
                    Pillow pillow = Instantiate(pillowPrefab).GetComponent<Pillow>();
                    int ignorePrefixLen = levelPrefix.Length + 1; // to ignore "lvl_" part

                    // The suffix after "lvl_" is the number, e.g. lvl_12 gives 12. A non-numeric
                    // suffix throws and ends the coroutine.
                    int levelId = Convert.ToInt32(obj.name.Substring(ignorePrefixLen));
                    LevelLibItem levelLib = levelsLib.FindLevel(LevelLibItem.TYPE_USUAL, levelId);

                    // An unknown level id skips just this child and removes its pillow; later
                    // levels, chests and characters in the clip are still placed.
                    if (levelLib == null)
                    {
                        Destroy(pillow.gameObject);
                        continue;
                    }

                    pillow.Load(levelLib);
                    pillow.transform.parent = pillowsTransform;
                    // pos.z is 0, so pillows end up at z -2.
                    pillow.transform.localPosition = pos + new Vector3(0, 0, -pos.z - 2);
                    pillowsList.Add(pillow);

                    LevelLibItem cul = UserData.instance.CurrentUnlockedLevel;

                    // Once the player has reached the dot before the under-construction trigger,
                    // the label stays on that dot. Otherwise it follows the unlocked level's
                    // dotID. Example: trigger 30 and dotID 31 put the label on lvl_29. Name
                    // numbers are compared as dot ids.
                    if (cul.dotID >= Controls.instance.underConstructionTriggerLevel - 1)
                    {
                        if (Controls.instance.underConstructionTriggerLevel - 1 == levelId)
                        {
                            currentLevelLabel.transform.localPosition = pillow.transform.localPosition;
                        }
                    }
                    else
                    {
                        if (cul.dotID == levelId)
                        {
                            currentLevelLabel.transform.localPosition = pillow.transform.localPosition;
                        }
                    }

                    // Because of the break, only the first friend on a dot gets an avatar, placed
                    // on the pillow.
                    List<FriendData> friendsOnLevel = FriendsManager.GetByLevel(levelLib.dotID);
                    foreach (FriendData friend in friendsOnLevel)
                    {
                        MapFriend mapFriend = Instantiate(friendPrefab).GetComponent<MapFriend>();

                        mapFriend.Load(friend);
                        mapFriend.transform.parent = friendsTransform;
                        mapFriend.transform.localPosition = pillow.transform.localPosition;

                        break;
                    }
                }
            }
            else if (obj.name.StartsWith(chestPrefix + "_"))
            {
                // Chest prefab chosen by the zone's chest type, placed 25 units above the point at
                // z -1 and scale 100. It takes the child's name so pointId matching and OnClick's
                // "chest_" test work.
                ZoneLibItem lib = ZoneLibrary.instance.GetItem(zoneID);
                Transform chest = Chest.GetPrefab(lib.chest_type);
                chest.parent = pillowsTransform;
                chest.transform.localPosition = new Vector3(pos.x, pos.y + 25, -1);
                chest.localScale = new Vector3(100, 100, 1);
                chest.gameObject.name = obj.name;

                GameObject items = (GameObject)Instantiate(Resources.Load("Maps/Chest", typeof(GameObject)));
                items.name = "Chest";
                items.transform.parent = chest;
                items.transform.localPosition = new Vector3(0, 0, -5);
                // The 0.003 scale offsets the parent's scale of 100.
                items.transform.localScale = new Vector3(0.003f, 0.003f, 1f);

                int stars = 0;
                // Sums best stars over the zone's levels; levels without statistics add 0.
                foreach (int l in lib.levels)
                {
                    CompletedLevelStatisticsStruct statistics = UserData.instance.levelStatistics.GetStatistics(l);
                    if (statistics != null)
                    {
                        stars += statistics.bestStarCount;
                    }
                }

                // Finds the chest library entry whose pointId equals this child's name; the rest
                // of the setup only runs for that entry.
                foreach (int chestID in lib.chests)
                {
                    ChestLibItem cLib = ChestLibrary.instance.GetItem(chestID);
                    if (cLib.pointId == obj.name)
                    {
                        if (UserData.instance.viewChest != 0)
                        {
                            if (UserData.instance.viewChest == chestID)
                            {
                                // Only x comes from the chest, so the later jump keeps the
                                // camera's current y and z.
                                chestPos = new Vector3(chest.localPosition.x, mainCamera.gameObject.transform.localPosition.y, mainCamera.gameObject.transform.localPosition.z);
                            }
                        }

                        Chest ch = chest.gameObject.GetComponent<Chest>();
                        ch.Init(items);
                        ch.id = chestID;
                        ch.countStar = cLib.needs.GetStarTotalCountNeedItem().starZone.count;
                        ch.addMoney = cLib.drops.GetCurrency2Count();
                        ch.fortuneTurn = cLib.drops.GetFortuneTune();

                        // While short of the requirement the label shows the zone count over the
                        // requirement, e.g. 7/15, using GetZoneStarCount rather than the local
                        // sum; otherwise it shows the requirement alone.
                        if (stars < cLib.needs.GetStarTotalCountNeedItem().starZone.count)
                        {
                            items.transform.Find("StarCount").Find("Count").GetComponent<UILabel>().text = UserData.instance.levelStatistics.GetZoneStarCount(lib) + "/" + ch.countStar;
                        }
                        else
                        {
                            items.transform.Find("StarCount").Find("Count").GetComponent<UILabel>().text = ch.countStar.ToString();
                        }

                        // Chests already in UserData.chests start in the opened animation state
                        // with their counter hidden.
                        if (UserData.instance.chests.Contains(chestID))
                        {
                            Animator anim = chest.GetComponent<Animator>();
                            anim.SetBool("isClick", true);
                            chest.Find("Chest").Find("StarCount").gameObject.SetActive(false);
                        }

                        break;
                    }
                }

                // Shifts the star icon and count left by half their combined width to centre the
                // pair. Example: widths 40 and 60 move both by 50. This runs even when no library
                // entry matched.
                float offset = (items.transform.Find("StarCount").Find("Stars").GetComponent<UISprite>().width + items.transform.Find("StarCount").Find("Count").GetComponent<UILabel>().width) / 2;
                var pos1 = items.transform.Find("StarCount").Find("Stars").localPosition;
                items.transform.Find("StarCount").Find("Stars").localPosition = new Vector3(pos1.x - offset, pos1.y);
                var pos2 = items.transform.Find("StarCount").Find("Count").localPosition;
                items.transform.Find("StarCount").Find("Count").localPosition = new Vector3(pos2.x - offset, pos2.y);
            }
            else if (obj.name.StartsWith(charsPrefix + "_"))
            {
                // Characters appear only when their cropped name is in currentCharacterTags, which
                // LoadMap's triggers updated earlier.
                if (currentCharacterTags.Contains(CropCharNameForTrigger(obj.name)))
                {
                    // Add char pos for query object
                    if (!charactersPos.ContainsKey(obj.name))
                        charactersPos.Add(obj.name, pos);

                    Transform charPref = Character.GetPrefab(order, obj.name);
                    if (charPref != null)
                    {
                        charPref.parent = charactersTransform;
                        // Characters sit at z -1, pillows at -2.
                        charPref.transform.localPosition = pos + new Vector3(0, 0, -pos.z - 1);

                        MeshRenderer mr = charPref.GetComponent<MeshRenderer>();
                        SetSortingLayer(ref mr, "Map characters");

                        charactersList.Add(charPref.gameObject);

                        MovieClipBehaviour mcB = charPref.GetComponent<MovieClipBehaviour>();

                        if (mcB != null)
                        {
                            mcB.setFps(20);
                        } 
                    }
                    else
                    {
                        // With no prefab, the character comes from the bundle
                        // map_{zone}_{name}.swf, using the child name as linkage.
                        String swfName = String.Format("map_{0}_{1}.swf", currentZoneID, obj.name);
                        InitCharacter(swfName, obj.name, obj.name);
                    }
                } 
            }
        }

        foreach (Pillow pillow in pillowsList)
        {
            // All pillows are switched on; the next CheckVisible turns off those outside the
            // camera.
            pillow.gameObject.SetActive(true);
        }

        // Runs after placement because FindPillow searches pillowsList.
        GenerateFogOfWar();

        TouchMove.FocusOn(GetCurrentLevelPos());

        DLCManager.hasErrorDownloadBundle = false;
        // Reached only after every child is processed, so the splash covers the one-frame delay
        // and the placement.
        SceneManager.instance.HideSplash();
    }

    /// <summary>
    /// Crops the inclusions to charac's name, making it suitable for trigger; for example:
    /// char_17p1_1 -> char_17p1
    /// Purpose of this method is to give back character on map when the trigger changes
    /// </summary>
    /// <param name="charName">the name of the character to crop</param>
    string CropCharNameForTrigger(string charName)
    {
        // A name ending in a digit is returned whole; otherwise the last two characters are
        // dropped. Example: char_17p1_a becomes char_17p1, while char_17p1_1 is unchanged.
        string name = charName;
        string lastChar = name[name.Length - 1] + "";

        int digit;
        if (int.TryParse(lastChar, out digit))
        {
            return name;
        }

        return name.Substring(0, name.Length - 2);
    }
    #region if (bugfix)
    /// <summary>
    /// Initialize one character on current map layer
    /// </summary>
    /// <param name="swfName">Name of the swf holding the character</param>
    /// <param name="linkageName">Linkage name of the character clip</param>
    /// <param name="charName">Character name on current map layer</param>
    private void InitCharacter(string swfName, string linkageName, string charName)
    {
        // TryGetValue leaves pos as the zero vector when the name was not recorded.
        Vector3 pos;
        charactersPos.TryGetValue(charName, out pos);

        // Null when the swf is not in any bundle; nothing is added then.
        GameObject charObject = InstantiateMovieClipBehaviourGameObject(swfName, linkageName, charName, "Default");

        if (charObject != null)
        {
            charObject.transform.parent = charactersTransform;
            charObject.transform.localPosition = pos + new Vector3(0, 0, -pos.z - 1);

            SetSortingLayer(ref charObject, "Map characters");

            charactersList.Add(charObject);

            MovieClipBehaviour mcBehaviour = charObject.GetComponent<MovieClipBehaviour>();

            if (mcBehaviour != null)
            {
                mcBehaviour.setFps(20);
            }
        }
    }
    #endregion

    /// <summary>
    /// Create a fog of war on current level
    /// </summary>
    private void GenerateFogOfWar()
    {
        Pillow start, end;

        // Fog starts at the under-construction trigger dot, raised to the zone's first usual dot,
        // and runs to the zone's last dot. Example: zone dots 40-59 with trigger 35 start at 40; a
        // trigger of 70 creates no fog. FindPillow returns null for a dot with no pillow.
        int currentLevelDotID = Controls.instance.underConstructionTriggerLevel;
        int minLevelDotIDOfZone = ZoneLibrary.instance.FindMinUsualLevelDotIdOfZone(currentZoneID);
        int maxLevelDotIDOfZone = ZoneLibrary.instance.FindMaxLevelDotIdOfZone(currentZoneID);

        if (minLevelDotIDOfZone > currentLevelDotID)
            currentLevelDotID = minLevelDotIDOfZone;

        if (currentLevelDotID >= minLevelDotIDOfZone && currentLevelDotID <= maxLevelDotIDOfZone)
        {
            start = FindPillow(currentLevelDotID);
            end = FindPillow(maxLevelDotIDOfZone);

            FogOfWar.instance.CreateFog(start, end);
        }
    }

    private Rect GetCamRect()
    {
        Vector3 pos = mainCamera.GetComponent<Camera>().transform.position;
        // Height is twice the orthographic size and is doubled again in portrait; width is height
        // times aspect. Example: size 384 and aspect 0.5 in portrait give 1536 by 768, centred on
        // the camera.
        float targetHeight = 2 * mainCamera.GetComponent<Camera>().orthographicSize;

        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            targetHeight *= 2;
        }

        float targetWidth = targetHeight * mainCamera.GetComponent<Camera>().aspect;
        return new Rect(pos.x - (targetWidth * 0.5f), pos.y - (targetHeight * 0.5f), targetWidth, targetHeight);
    }

    private Vector2 GetCurrentLevelPos()
    {
        var currentLevelDotID = Controls.instance.underConstructionTriggerLevel;

        // The level on the dot before the trigger. If the unlocked level id has reached it, that
        // level's position is used, otherwise the unlocked level's.
        var nextUnlockedLevel = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, currentLevelDotID - 1);

        if(UserData.instance.CurrentUnlockedLevel.id >= nextUnlockedLevel.id)
        {
            return GetLevelPos(nextUnlockedLevel.id);
        }

        return GetLevelPos(UserData.instance.CurrentUnlockedLevel.id);
    }

    private Vector2 GetLevelPos(int levelId)
    {
        Vector2 pos = Vector2.zero;

        int order = currentZoneID;

        pumpkin.display.MovieClip mc = null;
        if (!mapsOrder.TryGetValue(order, out mc))
        {
            // Throws until InitMap has registered the current zone's clip.
            throw new Exception("Can't get map order value");
        }

        pillowsList.Sort(delegate (Pillow x, Pillow y) {
            int dotIdCompare = x.level.dotID.CompareTo(y.level.dotID);
            return dotIdCompare;
            });

        // After sorting by dotID the loop stops at the matching level id. With no match it ends on
        // the last pillow's position, and an empty list gives zero.
        foreach (Pillow pillow in pillowsList)
        {
            pos.x = pillow.transform.localPosition.x;
            pos.y = pillow.transform.localPosition.y;

            if (pillow.level.id == levelId)
            {
                break;
            }
        }

        return pos;
    }

    /// <summary>
    /// Coordinates are truncated to int and compared strictly, so an object exactly on an edge
    /// counts as outside.
    /// </summary>
    private bool isObjectVisible(GameObject go, Rect camRect, Axis checkByAxis = Axis.X)
    {
        if (checkByAxis == Axis.X)
        {
            int objX = (int)go.transform.position.x;
            return (camRect.xMax > objX && camRect.xMin < objX);
        }
        else if (checkByAxis == Axis.Y)
        {
            int objY = (int)go.transform.position.y;
            return (camRect.yMax > objY && camRect.yMin < objY);
        }
        else
        {
            int objX = (int)go.transform.position.x;
            int objY = (int)go.transform.position.y;
            return (camRect.xMax > objX && camRect.xMin < objX && camRect.yMax > objY && camRect.yMin < objY);
        }
    }

    public void ScrollToCurrentLevel()
    {
        Vector3 pos = mainCamera.transform.localPosition;

        // Get current map 
        int order = currentZoneID;
        pumpkin.display.MovieClip mc = null;

        // Before the map is initialised this returns without moving the camera.
        if (!mapsOrder.TryGetValue(order, out mc))
        {
            return;
        }

        pillowsList.Sort(delegate (Pillow x, Pillow y) {
                int dotIdCompare = x.level.dotID.CompareTo(y.level.dotID);
                return dotIdCompare;
            });

        foreach (Pillow pillow in pillowsList)
        {
            // Only x is halved; y is copied and z keeps the camera's value. With no match the last
            // pillow in dotID order is used.
            pos.x = pillow.transform.localPosition.x / 2;
            pos.y = pillow.transform.localPosition.y;

            if (pillow.level.id == UserData.instance.CurrentUnlockedLevel.id)
            {
                break;
            }
        }

        mainCamera.transform.localPosition = pos;
    }
    
    private void CheckVisible()
    {
        Rect camRect = GetCamRect();

        // Only the horizontal extent is tested, so objects above or below the view stay active.
        foreach (Pillow pillow in pillowsList)
        {
            UpdateVisible(pillow.gameObject, camRect);
        }

        foreach (GameObject character in charactersList)
        {
            UpdateVisible(character, camRect);
        }
    }

    private void UpdateVisible(GameObject go, Rect camRect)
    {
        if (isObjectVisible(go, camRect, Axis.X))
        {
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }
    }

    private void AnimatePillow(bool isPressed)
    {
        RaycastHit hit;
        // Raycasts from the pointer; only a hit carrying a Pillow counts.
        Ray ray = mainCamera.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);

        Pillow pillow = null;
        if (Physics.Raycast(ray, out hit))
        {
            pillow = hit.transform.GetComponent<Pillow>();
        }

        // Off every pillow, the last pressed one has its animation stopped.
        if (pillow == null)
        {
            if (lastOverPillow != null)
            {
                OnPillowOut(lastOverPillow);
            }
            return;
        }

        if (lastOverPillow != null)
        {
            if (lastOverPillow != pillow)
            {
                OnPillowOut(lastOverPillow);
            }
        }

        // A press starts the animation and remembers the pillow; a release stops it.
        if (isPressed)
        {
            lastOverPillow = pillow;
            OnPillowOver(pillow);
        }
        else
        {
            OnPillowOut(pillow);
        }
    }

    private void OnPillowOver(Pillow pillow)
    {
        if (pillow == null) return;
        pillow.StartAnim();
    }

    private void OnPillowOut(Pillow pillow)
    {
        if (pillow == null) return;
        pillow.StopAnim();
    }

    private void OnClick()
    {
        // The first click while the map tutorial is shown only dismisses it.
        if (TryHideMapTutorial())
            return;

        RaycastHit hit;
        Ray ray = mainCamera.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out hit))
        {
            Pillow pillow = hit.transform.GetComponent<Pillow>();
            if (pillow != null)
            {
                pillow.OnClick();
            }
            else
            {
                // Handles only chests whose id is not yet in UserData.chests.
                if (hit.transform.gameObject.name.Contains("chest_") && !UserData.instance.chests.Contains(hit.transform.GetComponent<Chest>().id))
                {
                    if (TutorialNguiHider.IsActive)
                        return;

                    ZoneLibItem lib = ZoneLibrary.instance.items.Find(i => i.id == zoneID);

                    if (lib != null)
                    {
                        // Example: a chest needing 15 stars with 9 in the zone gives 6 for
                        // {count}.
                        int lack = hit.transform.GetComponent<Chest>().countStar - UserData.instance.levelStatistics.GetZoneStarCount(lib);
                        if (UserData.instance.levelStatistics.GetZoneStarCount(lib) < hit.transform.GetComponent<Chest>().countStar)
                        {
                            WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("need-stars-title"), LocaleManager.instance.GetItem("need-stars-desc").Replace("{count}", lack.ToString()));
                            return;
                        }

                        // Chests open only when the synchronized setting is "true"; otherwise the
                        // auth window is shown.
                        string check = SettingsManager.GetSettingValue(SettingsManager.SETTINGS.isSynchronized);

                        if (check == "true")
                        {
                            OpenChest(hit);
                        }
                        else
                        {
                            WindowsManager.instance.ShowAuth();
                        }
                    }
                }
            }
        }
    }

    private void OpenChest(RaycastHit hit)
    {
        // Hides the counter and plays the open animation. Adding the id to UserData.chests makes
        // later loads show the chest as opened, and the timestamp with isAnimCoins is left for
        // Chest to use.
        hit.transform.Find("Chest").Find("StarCount").gameObject.SetActive(false);

        Animator anim = hit.transform.GetComponent<Animator>();
        anim.SetBool("isClick", true);

        currentChest = hit.transform.GetComponent<Chest>();

        UserData.instance.chests.Add(currentChest.id);
        UserData.instance.ViralityCount--;

        currentChest.isAnimCoins = true;
        currentChest.timeStamp = Time.time;
    }

    private void OnPress(bool isPressed)
    {
        // Presses are ignored while the tutorial hider is active.
        if (TutorialNguiHider.IsActive)
            return;

        AnimatePillow(isPressed);
    }
}
