/*
 * A scene-surviving singleton that builds and owns the pooled content for the level. It holds one
 * ColorContent per colour, one RuneContent per guidable gem id, and the shared effect, cell and
 * garbage contents. Init must run before GetColor or GetRune, and it clears any earlier content
 * first.
 */
using System.Collections.Generic;
using UnityEngine;
using ZalmeNex;

public class ContentHelper : MonoBehaviour {

	Dictionary<int, ColorContent> colorDict = new Dictionary<int, ColorContent>();
    Dictionary<int, RuneContent> runeDict = new Dictionary<int, RuneContent>();

	public SpecialEffectsContent specialEffect { get; private set; }
    public CellContent cellContent { get; private set; }
	public MovableGarbageContent movableGarbageContent { get; private set; }
	public AntilineGarbageContent antilineGarbageContent { get; private set; }

    public static ContentHelper instance {get; private set;}

	#region Monobehaviour

	void Awake(){
		// The last instance to wake becomes instance, and DontDestroyOnLoad keeps it alive across
		// scene loads.
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	#endregion
	
	public void Init(){
		// Clear empties the pools but leaves the dictionary entries in place; the loops below then
		// overwrite them by id.
		Clear();

        ColorContent colorContent = null;
		foreach (var item in ColorLibrary.instance.items) {
            colorContent = new ColorContent(item);
            colorDict[item.id] = colorContent;
		}
		
		var prefab = Resources.Load<GameObject>("Gems/gems");
		RuneContent runeContent = null;
		foreach (var item in GemLibrary.instance.guidableGemList)   {
            runeContent = new RuneContent(prefab, GetRuneID(item));
            runeDict[item] = runeContent;
		}

		specialEffect = new SpecialEffectsContent();
		cellContent = new CellContent();
		movableGarbageContent = new MovableGarbageContent();
		antilineGarbageContent = new AntilineGarbageContent();
	}

	public void PreloadGems(int count){
	}

    /// <summary>
    /// Maps a gem id to a clip id; other ids give an empty string.
    /// </summary>
    string GetRuneID(int id){  
        switch(id){
            case 6:
                return "1";
            case 10:
                return "2";
            case 11:
                return "3";
            default:
            return string.Empty;
        }
    }

	public ColorContent GetColor(ColorLibItem color) {
        foreach (var item in colorDict) {
            if(item.Key == color.id){
                return item.Value;
            }
        }
        return null;
	}

    /// <summary>
    /// Uses the indexer, so an id without a rune entry throws KeyNotFoundException, while GetColor
    /// returns null for an unknown colour.
    /// </summary>
    public RuneContent GetRune(int gemID) {
        return runeDict[gemID];
    }

	public void Clear(){
        foreach (var item in colorDict.Values) {
            item.Clear();
        }
        foreach (var item in runeDict.Values) {
            item.Clear();
        }
		// The null checks cover a Clear that runs before the first Init has created these objects.
		if (specialEffect != null) {
			specialEffect.Clear();
		}
		if (cellContent != null) {
			cellContent.Clear();
		}
		if (movableGarbageContent != null) {
			movableGarbageContent.Clear();
		}
		if (antilineGarbageContent != null) {
			antilineGarbageContent.Clear();
		}
	}
}
