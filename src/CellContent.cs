/*
 * Builds and owns pooled visuals for cell elements: generator, fog and fetter clips from the
 * special tiles prefab, three portal transforms, and one ShellContent per shell, shell-pearl and
 * block library item. Shells and shell pearls share one dictionary keyed by library id, and blocks
 * have their own. GetShell and GetBlock look entries up. Preload warms the front-part pools and
 * Clear releases every helper.
 */
using System.Collections.Generic;
using UnityEngine;

public class CellContent
{
    /// <summary>
    /// Suffixes appended to "shell_" and "parts_front_" when naming clips in the special tiles
    /// prefab.
    /// </summary>
    private static int GENERATOR_ID = 10;
    private static int FOG_ID = 6;
    private static int FETTER_ID = 5;

    private Dictionary<int, ShellContent> shellDict = new Dictionary<int, ShellContent>();
    private Dictionary<int, ShellContent> blockDict = new Dictionary<int, ShellContent>();

    public MovieClipPoolHelper gemGenerator { get; private set; }
    public MovieClipPoolHelper fogShell { get; private set; }
    public Transform inputPortal { get; private set; }
    public Transform outputPortal { get; private set; }
    public Transform outputColorConverterPortal { get; private set; }
    public MovieClipPoolHelper fetterShell { get; private set; }
    public MovieClipPoolHelper fetterPartsFront { get; private set; }

    public CellContent()
    {
        var library = CellElementLibrary.instance;

        var prefab = Resources.Load<GameObject>("SpecialTiles/specialTiles");
        gemGenerator = new MovieClipPoolHelper(prefab, "shell_" + GENERATOR_ID);
        fogShell = new MovieClipPoolHelper(prefab, "shell_" + FOG_ID);
        inputPortal = Resources.Load<GameObject>("SpecialTiles/portal_blue").transform;
        outputPortal = Resources.Load<GameObject>("SpecialTiles/portal_red").transform;
        outputColorConverterPortal = Resources.Load<GameObject>("SpecialTiles/portal_grey").transform;
        fetterShell = new MovieClipPoolHelper(prefab, "shell_" + FETTER_ID);
        fetterPartsFront = new MovieClipPoolHelper(prefab, "parts_front_" + FETTER_ID);

        ShellContent shellHelper = null;

        foreach (CellElementLibItem lib in library.shellItems)
        {
            shellHelper = new ShellContent(prefab, GetCellID(lib));
            shellDict[lib.id] = shellHelper;
        }

        // Shell-pearl items go into the same dictionary as shells, so a pearl item whose id
        // matches a shell item replaces that shell's content.
        foreach (CellElementLibItem lib in library.shellPearlItems)
        {
            shellHelper = new ShellContent(prefab, GetCellID(lib));
            shellDict[lib.id] = shellHelper;
        }

        foreach (CellElementLibItem lib in library.blockItems)
        {
            shellHelper = new ShellContent(prefab, GetCellID(lib));
            blockDict[lib.id] = shellHelper;
        }
    }

    public void Preload()
    {
        // Fill counts are per pool: 20 for the fetter front parts, and 30 for each shell and block
        // front-part pool.
        fetterPartsFront.Fill(20);
        
        foreach (ShellContent content in shellDict.Values)
        {
            content.partsFront.Fill(30);
        }
        
        foreach (ShellContent content in blockDict.Values)
        {
            content.partsFront.Fill(30);
        }
    }

    /// <summary>
    /// Maps a library id to the suffix ShellContent is built with, and the suffix need not equal
    /// the id. For example, id 3 gives "5" and id 6 gives "10", while an unlisted id such as 5
    /// gives string.Empty.
    /// </summary>
    private string GetCellID(CellElementLibItem lib)
    {
        switch (lib.id)
        {
            case    1: return  "1";
            case    2: return  "2";
            case    3: return  "5";
            case    4: return  "4";
            case    6: return "10";
            case    7: return  "3";
            case    9: return  "6";
            case   10: return  "7";
            case   11: return  "8";
            case   12: return "12";
            case   14: return "13";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// Returns null when no content was built for this id, because TryGetValue leaves content at
    /// its default.
    /// </summary>
    public ShellContent GetShell(CellElementLibItem lib)
	{
        ShellContent content = null;
        shellDict.TryGetValue(lib.id, out content);
        return content;
	}

    public ShellContent GetBlock(CellElementLibItem lib)
    {
        ShellContent content = null;
        blockDict.TryGetValue(lib.id, out content);
        return content;
	}

    /// <summary>
    /// Loads the resource on every call; GetRuneReceiver loads the same path.
    /// </summary>
    public GameObject GetFloor()
	{
        return Resources.Load<GameObject>("CellElements/special_tile/special_tile");
	}

    public GameObject GetRuneReceiver()
	{
        return Resources.Load<GameObject>("CellElements/special_tile/special_tile");
	}

    /// <summary>
    /// Every pool built in the constructor is cleared, and the portal transforms are left alone.
    /// </summary>
    public void Clear()
	{
        gemGenerator.Clear();
        fogShell.Clear();
        fetterShell.Clear();
        fetterPartsFront.Clear();

        foreach (ShellContent content in shellDict.Values)
        {
            content.Clear();
        }

        foreach (ShellContent content in blockDict.Values)
        {
            content.Clear();
        }
	}
}
