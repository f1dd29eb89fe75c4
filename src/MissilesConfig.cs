/*
 * Unity asset that holds the list of missile definitions and is created from the editor's asset
 * menu.
 */
using BrareLix.Model;
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(fileName = "MissilesConfig", menuName = "Boomiz/Create Missile Definition")]
public class MissilesConfig : ScriptableObject
{
	public List<MissileDefinition> AllMissileDefinitions;
}
