/*
 * Holds an EMP stat entry and a list of shield stat entries. The same two fields appear twice:
 * once as an editor-created asset and once as a plain serializable class.
 */
using UnityEngine;
using System.Collections.Generic;
using BrareLix.Model;
using BrareLix.Tools;
using BrareLix.Controller;

[CreateAssetMenu(fileName = "BuildingDefenseConfig", menuName = "Boomiz/Create Building effect Definition")]
public class BuildingDefenseConfig : ScriptableObject {

	public Stats EMPData;
	public List<Stats> ShieldData;

}

[System.Serializable]
public class BuildingDefenseConfigJSON
{

	public Stats EMPData;
	public List<Stats> ShieldData;

}
