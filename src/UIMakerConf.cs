/*
 * Project asset holding path strings and a list of named element descriptions; the attribute adds
 * a menu entry that creates it as UIMakerConf.asset.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "UIMakerConf.asset", menuName = "UIMaker/Create Custom Config File")]
public class UIMakerConf : ScriptableObject {
    public string UIMakerPath;
    public string SavePrefabDirectoryPath;
    public string SaveAnimatorDirectoryPath;
    public string BaseAnimatorPath;
    public List<UIMakerElementDescription> Elements;
}

[System.Serializable]
public class UIMakerElementDescription {
    public string name;
}
