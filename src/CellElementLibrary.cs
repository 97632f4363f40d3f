using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// A thing that lies on a cell. Shells, pearl shells, blocks and ravels break in stages: hitting
/// one turns it into its nextCellElement, and 0 means it is gone.
/// </summary>
[Serializable]
public class CellElementLibItem : LibItem
{
	public int nextCellElement;
	public bool isColored;
	public bool isShell;
	public bool isShellPearl;
	public bool isBlock;
	public bool isRavel;

	public CellElementLibItem(JToken source) : base(source)
	{
		nextCellElement = source.Value<int>("next");
		isColored = source.Value<bool>("colored");
		isShell = source.Value<bool>("shell");
		isShellPearl = source.Value<bool>("shell_pearl");
		isBlock = source.Value<bool>("block");
		isRavel = source.Value<bool>("ravel");
	}
}

/// <summary>
/// The cell elements, from the library's "cell_elements" section. Each single element has a fixed
/// id; the staged ones are found by their flags.
/// </summary>
public class CellElementLibrary : LibraryBase<CellElementLibItem>
{
	public static CellElementLibrary instance;

	private const int ID_FETTER = 5;
	private const int ID_GENERATOR = 6;
	private const int ID_FLOOR = 8;
	private const int ID_FOG = 11;
	private const int ID_TORNADO = 12;
	private const int ID_RUNE_RECIEVER = 13;
	private const int ID_PEARL = 15;
	private const int ID_MOVABLE_GARBAGE_START_POSITION = 18;
	private const int ID_ANTILINE_GARBAGE_START_POSITION = 19;
	private const int ID_BIRD_START_POSITION = 20;
	private const int ID_COLOR_CONVERTER_PORTAL = 21;
	private const int ID_TIMER_BOMB_START_POSITION = 22;
	private const int ID_IVY = 23;
	private const int ID_GOOD = 24;
	private const int ID_BAD = 25;
	private const int ID_SPHERE = 26;
	private const int ID_CRYSTALL = 27;
	private const int ID_CHAMELEON = 30;

	public CellElementLibItem generatorItem;
	public CellElementLibItem floorItem;
	public CellElementLibItem fetterItem;
	public CellElementLibItem fogItem;
	public CellElementLibItem tornadoItem;
	public CellElementLibItem runeRecieverItem;
	public CellElementLibItem movableGarbageStartPositionItem;
	public CellElementLibItem antilineGarbageStartPositionItem;
	public CellElementLibItem birdStartPosition;
	public CellElementLibItem colorConverterPortalItem;
	public CellElementLibItem timerBombStartPosition;
	public CellElementLibItem ivy;
	public CellElementLibItem good;
	public CellElementLibItem bad;
	public CellElementLibItem sphere;
	public CellElementLibItem crystall;
	public CellElementLibItem chameleonItem;
	public CellElementLibItem pearlItem;

	/// <summary>
	/// Shells without a colour, shells that take the cell's shell colour, shells over a pearl and
	/// blocks, every stage of each.
	/// </summary>
	public List<CellElementLibItem> shellItems;
	public List<CellElementLibItem> colorShellItems;
	public List<CellElementLibItem> shellPearlItems;
	public List<CellElementLibItem> blockItems;

	public CellElementLibrary(JToken source) : base(source, i => new CellElementLibItem(i))
	{
		generatorItem = GetItem(ID_GENERATOR);
		floorItem = GetItem(ID_FLOOR);
		fetterItem = GetItem(ID_FETTER);
		fogItem = GetItem(ID_FOG);
		tornadoItem = GetItem(ID_TORNADO);
		runeRecieverItem = GetItem(ID_RUNE_RECIEVER);
		movableGarbageStartPositionItem = GetItem(ID_MOVABLE_GARBAGE_START_POSITION);
		antilineGarbageStartPositionItem = GetItem(ID_ANTILINE_GARBAGE_START_POSITION);
		birdStartPosition = GetItem(ID_BIRD_START_POSITION);
		colorConverterPortalItem = GetItem(ID_COLOR_CONVERTER_PORTAL);
		timerBombStartPosition = GetItem(ID_TIMER_BOMB_START_POSITION);
		ivy = GetItem(ID_IVY);
		good = GetItem(ID_GOOD);
		bad = GetItem(ID_BAD);
		sphere = GetItem(ID_SPHERE);
		crystall = GetItem(ID_CRYSTALL);
		chameleonItem = GetItem(ID_CHAMELEON);
		pearlItem = GetItem(ID_PEARL);

		shellItems = items.FindAll(i => i.isShell && !i.isColored);
		colorShellItems = items.FindAll(i => i.isShell && i.isColored);
		shellPearlItems = items.FindAll(i => i.isShellPearl);
		blockItems = items.FindAll(i => i.isBlock);
	}
}
