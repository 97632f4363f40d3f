using System;
using UnityEngine;

/// <summary>
/// One widget of the IMGUI debug menus (HUDMenu, Fiches), set up in the inspector: its prefab,
/// button caption, the scenes it is offered in, and whether it is open.
/// </summary>
[Serializable]
public class HUDComponents
{
	public bool isActive;
	public Transform prefab;
	public string button_name;
	public TypeShowWidget typeShowWidget;
}

/// <summary>
/// Where Fiches offers a widget: on the map, in a level, or everywhere.
/// </summary>
public enum TypeShowWidget
{
	MAP,
	LEVEL,
	ALL
}
