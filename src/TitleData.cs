/*
 * Holds title settings such as availability, a base URL for secondary assets and numbers per
 * bundle. It also holds a version type that is parsed from, and written as, major.minor.build
 * strings. Versions compare in order of major, minor, then build, but compatibility looks only at
 * major and minor.
 */
using System.Collections.Generic;

public class TitleData
{

    public VersionInfo version = new VersionInfo();

    public bool available = false;

    public string secondaryAssetsURL = "http://192.168.1.29/";

    //Key represent the version number of an assets bundle.
    public Dictionary<string, int> BundlesVersion;

}

[System.Serializable]
public class VersionInfo
{
  public int Major = 1;
  public int Minor = 1;
  public int Build = 1;

  public override string ToString()
  {
    return $"{Major}.{Minor}.{Build}";
  }

  /// <summary>
  /// Build is ignored: 2.0 is compatible with a required 1.5, while 1.4 is not.
  /// </summary>
  public bool IsCompatible(VersionInfo minRequired)
  {
    return Major > minRequired.Major ||
      (Major == minRequired.Major && Minor >= minRequired.Minor);
  }
  /// <summary>
  /// Needs at least two dot-separated integers or it throws. A missing build keeps the default of
  /// 1, so "2.3" becomes 2.3.1.
  /// </summary>
  public static implicit operator VersionInfo(string v) {
    var numbers = v.Split('.');
    VersionInfo versionInfo = new VersionInfo();
    versionInfo.Major = int.Parse(numbers[0]);
    versionInfo.Minor = int.Parse(numbers[1]);
    if (numbers.Length >= 3)
      versionInfo.Build = int.Parse(numbers[2]);
    return versionInfo;
  }

  public static implicit operator string (VersionInfo v) {
    return v.ToString();
  }

  /// <summary>
  /// == is not overloaded, so equal versions give false for both &lt; and &gt;, and == compares
  /// references.
  /// </summary>
  public static bool operator < (VersionInfo v0, VersionInfo v1) {
    if (v0.Major < v1.Major) return true;
    if (v0.Major == v1.Major && v0.Minor < v1.Minor) return true;
    return v0.Major == v1.Major && v0.Minor == v1.Minor && v0.Build < v1.Build;
  }

  public static bool operator > (VersionInfo v0, VersionInfo v1) {
    if (v0.Major > v1.Major) return true;
    if (v0.Major == v1.Major && v0.Minor > v1.Minor) return true;
    return v0.Major == v1.Major && v0.Minor == v1.Minor && v0.Build > v1.Build;
  }
}
