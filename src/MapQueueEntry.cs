/*
 * Pairs a map name with a game mode. Two entries are equal when both fields match, and None is the
 * entry with an empty name and Mode set to Gamemode.Count.
 */
using UnityEngine;
using System;

[Serializable]
public struct MapQueueEntry
{
	public string Name;
	public Gamemode Mode;

	public static MapQueueEntry None {
		get {
			return new MapQueueEntry(){
				Name = string.Empty,
				Mode = Gamemode.Count			
			};
		}
	}

	public override bool Equals(object obj)
	{
		if(obj is MapQueueEntry)
		{
			MapQueueEntry _mapQueueEntry = (MapQueueEntry)obj;
			return (Name == _mapQueueEntry.Name &&
				Mode == _mapQueueEntry.Mode);
		}
		
		return false;
	}
	
	public override int GetHashCode()
	{
		return (this.Name == null ? 0 : this.Name.GetHashCode()) + this.Mode.GetHashCode();
	}
	
	public override string ToString()
	{
		return Name + " (" + Mode.ToString() + ")";
	}
}
