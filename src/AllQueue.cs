/*
 * Keeps, for each value of QueueEnum, one Queue holding two ordered lists of QueueData entries,
 * simple and special. Callers append entries with AddSimple or AddSpecial and read back the newest
 * with GetLastSimple or GetLastSpecial. QueueData bundles a delay with one of several payload
 * shapes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class AllQueue {
	
	public AllQueue() {
		// Each index is cast to QueueEnum, so lookups find a Queue only for enum values that run 0
		// to n-1.
		for(int i = 0; i < Enum.GetNames(typeof(QueueEnum)).Length; i++) {
			QueueList.Add(new Queue((QueueEnum)i));
		}
	}

	List<Queue> QueueList = new List<Queue>();

	public Queue GetQueue(QueueEnum type) {
		return QueueList.Find(o => o.Type == type);
	}
	public void AddSimple(QueueEnum type, QueueData q) {
		// Find returns null for a type with no Queue, and the Add call below then throws.
		var queue = QueueList.Find(o => o.Type == type);
		queue.Simple.Add(q);
	}
	public void AddSpecial(QueueEnum type, QueueData q) {
		var queue = QueueList.Find(o => o.Type == type);
		queue.Special.Add(q);
	}
	public List<Queue> GetAll() {
		return QueueList;
	}
}

public class Queue {

	public Queue(QueueEnum type) {
		Type = type;
		Simple = new List<QueueData>();
		Special = new List<QueueData>();
	}
	
	public QueueEnum Type { get; set; }
	public List<QueueData> Simple { get; set; }
	public List<QueueData> Special { get; set; }

	public QueueData GetLastSimple() {
		if(Simple.Count > 0)
			return Simple[Simple.Count-1];
		else
			return null;
	}
	
	public QueueData GetLastSpecial() {
		if(Special.Count > 0)
			return Special[Special.Count-1];
		else
			return null;
	}
}


public class QueueData {

	public QueueData(float t, Action<CellData> act, CellData c, float other = -1f) {
		TimeToInvoke = t;
		Act = act;
		Cell = c;
		OtherParam = other;
		SimpleAct = null;
		Gem = null;
	}

	public QueueData(float t, CellData c, float other, string method) {
		TimeToInvoke = t;
		Cell = c;
		OtherParam = other;
		Method = method;
		Gem = null;
		Act = null;
		SimpleAct = null;
	}

	/// <summary>
	/// OtherParam stays 0 here, not the -1 default of the first constructor, and Cell, Act and
	/// Method stay null.
	/// </summary>
	public QueueData(float t, Action act) {
		TimeToInvoke = t;
		SimpleAct = act;
		Gem = null;
	}

	/// <summary>
	/// Pairs a cell with a gem, leaving TimeToInvoke at 0 and every action field null.
	/// </summary>
	public QueueData(CellData c, GemData d) {
		Cell = c;
		Gem = d;
	}

	public float TimeToInvoke { get; set; }

	public string Method { get; set; }
	public Action SimpleAct { get; set; }
	public Action<CellData> Act { get; set;}
	public CellData Cell { get; set; }
	public GemData Gem { get; set; }
	public float OtherParam { get; set; }
}
