#region

using System;
using System.Collections.Generic;
using System.Linq;


#endregion


/// <summary>
/// A class containing informations about all assetbundles.
/// </summary>
[Serializable]
public class AssetBundleInfos
{
    // List of all references assetbundles
    public List<AssetBundleInfoEntry> Infos = new List<AssetBundleInfoEntry>();


    /// <summary>
    /// Get a package name for a assetbundle.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public string GetPackageName(string name)
    {
        if (Infos == null) return name;
        var entr = Infos.Find(e => e.AssetBundleName == name);

        if (entr == null) return name;
        return string.IsNullOrEmpty(entr.PackageName) ? name : entr.PackageName;
    }


    /// <summary>
    /// Get if a packge is required.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public bool IsRequired(string name)
    {
        var entr = Infos.Find(e => e.AssetBundleName == name);

        return entr != null && (entr.LoadingMode & AssetBundleLoadingOptions.OPTIONAL) == 0;
    }

    /// <summary>
    /// Get all assetbundles of a package.
    /// </summary>
    /// <param name="pPkgName"></param>
    /// <returns></returns>
    public string[] GetAllAssetBundlesOfPackage(string pPkgName)
    {
        return Infos.FindAll(e => e.PackageName == pPkgName).Select(e => e.AssetBundleName).ToArray();
    }
}

[Serializable]
public class AssetBundleInfoEntry
{
    public string AssetBundleName;
    public string PackageName;
    public AssetBundleLoadingOptions LoadingMode;
}
