/*
 * Plain serializable holder for the same missile definition list as MissilesConfig.
 */
using System;
using BrareLix.Model;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MissilesConfigJSON
{
	public List<MissileDefinition> AllMissileDefinitions;
}
