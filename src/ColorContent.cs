/*
 * Gathers every pooled graphic for one colour: gem, clew, bird and timer bomb from the gems
 * prefab, plus one ShellContent for each colour shell item from the special tiles prefab.
 * ContentHelper creates one of these per colour and clears it through Clear.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorContent {

	public ColorContent(ColorLibItem color) {
		var gemsPrefab = Resources.Load<GameObject>("Gems/gems");
		gem = new GemContent(gemsPrefab, color.id);
		clew = new ClewContent(gemsPrefab, color.id);
		bird = new BirdContent(gemsPrefab, color.id);
		timerbomb = new TimerBombContent(gemsPrefab, color.id);

        ShellContent shellContent = null;
		var specialElementsPrefab = Resources.Load<GameObject>("SpecialTiles/specialTiles");
		// Shell contents are keyed by shell item id, so GetShell can find the right one for a
		// shell item.
		foreach (var shellItem in CellElementLibrary.instance.colorShellItems) {
            shellContent = new ShellContent(specialElementsPrefab, GetShellID(shellItem, color));
            shellDict[shellItem.id] = shellContent;
		}
	}

	public GemContent gem { get; private set; }
	public ClewContent clew { get; private set; }
	public BirdContent bird { get; private set; }
	public TimerBombContent timerbomb { get; private set; }
    Dictionary<int, ShellContent> shellDict = new Dictionary<int, ShellContent>();
   
    /// <summary>
    /// Maps a pair of colour id and shell item id to a clip id. Any pair not listed gives an empty
    /// string.
    /// </summary>
    string GetShellID(CellElementLibItem lib, ColorLibItem color){  
        if (color.id == 1){
            if(lib.id == 16){
                return "18";
            }
            else if(lib.id == 17){
                return "19";
            }
            else {
                return string.Empty;
            }
        }
        else if (color.id == 2){
            if(lib.id == 16){
                return "20";
            }
            else if(lib.id == 17){
                return "21";
            }
            else {
                return string.Empty;
            }
        }else if (color.id == 3){
            if(lib.id == 16){
                return "22";
            }
            else if(lib.id == 17){
                return "23";
            }
            else {
                return string.Empty;
            }
        }else if (color.id == 4){
            if(lib.id == 16){
                return "24";
            }
            else if(lib.id == 17){
                return "25";
            }
            else {
                return string.Empty;
            }
        }else if (color.id == 5){
            if(lib.id == 16){
                return "26";
            }
            else if(lib.id == 17){
                return "27";
            }
            else {
                return string.Empty;
            }
        }else if (color.id == 6){
            if(lib.id == 16){
                return "28";
            }
            else if(lib.id == 17){
                return "29";
            }
            else {
                return string.Empty;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Walks the dictionary instead of indexing it. It returns null for an unknown shell id instead
    /// of throwing.
    /// </summary>
    public ShellContent  GetShell(CellElementLibItem lib) {
        foreach (var item in shellDict) {
            if(item.Key == lib.id){
                return item.Value;
            }
        }
        return null;
    }

	/// <summary>
	/// Fills only the front-part pool of each shell with count clips.
	/// </summary>
	public void FillShells(int count) {
        foreach (var item in shellDict.Values) {
            item.partsFront.Fill(count);
		}
	}

	public void Clear() {
		gem.Clear();
		clew.Clear();
        bird.Clear();
        timerbomb.Clear();
        foreach (var item in shellDict.Values) {
            item.Clear();
        }
	}
}
