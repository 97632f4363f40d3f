/*
 * Defines node kinds and a serializable root entry with its start-active flag.
 */
using System;
using UnityEngine;

namespace Garmerel.Log
{
	public enum NodeType
	{
        Toggle, 
        Button
    }

	[Serializable ()]
	public struct RootNode
	{
        public HUDNode node;
        public bool isActiveOnStart;
    }
}
