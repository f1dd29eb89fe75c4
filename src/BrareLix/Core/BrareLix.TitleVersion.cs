/*
 * Describes one title version: its status, a serialized table of per-bundle cache numbers, a
 * server script version and a binary version. The cache table is parsed on first use and then
 * kept. Versions are ordered by Bin alone, through VersionInfo's comparison operators. VersionInfo
 * converts to and from dotted "major.minor.build" strings.
 */
using System;
using System.Collections.Generic;
using BrareLix.Tools;

namespace BrareLix.Core
{
	[Serializable]
	public class TitleVersion : IComparable<TitleVersion>
	{
		public TitleVersionStatus				Status;
		public string 							SerializedCacheInfos;
		public int								ServerScriptVersion;
		public VersionInfo						Bin;

		/// <summary>
		/// Parsed once on the first GetCacheInfos call, so later edits to SerializedCacheInfos are
		/// not seen.
		/// </summary>
		private Dictionary<string, int>			_cacheInfos;

		// Deserialize if needed
		public Dictionary<string, int> GetCacheInfos()
		{
			if (_cacheInfos == null)
				_cacheInfos = Utils.DeserializeDictionary<int>(SerializedCacheInfos, new Utils.ParsingMethod<int>(int.Parse));

			return _cacheInfos;
		}

		/*
		 * IComparable
		 */
		public int CompareTo (TitleVersion other) 
		{
			// Compare Bins
			if (Bin < other.Bin)
				return -1;
			else if (Bin > other.Bin)
				return 1;

			// Equal Bins compare as 0, whatever the other fields hold.
			return 0;
		}
	}

	[Serializable]
	public class VersionInfo
	{
		public int	Major = 0;
		public int	Minor = 0;
		public int	Build = 0;

		public override string ToString()
		{
			return string.Format("{0}.{1}.{2}", Major, Minor, Build);
		}

		public static implicit operator VersionInfo(string pVersionString)
		{
			string[]	infos = pVersionString.Split('.');
			VersionInfo	res = new VersionInfo();
			// Missing or empty parts become 0 and extra parts are ignored, so "2..7.9" gives
			// 2.0.7; a non-numeric part makes int.Parse throw.
			if (infos.Length >= 1) res.Major = string.IsNullOrEmpty(infos[0]) ? 0 : int.Parse(infos[0]);
			if (infos.Length >= 2) res.Minor = string.IsNullOrEmpty(infos[1]) ? 0 : int.Parse(infos[1]);
			if (infos.Length >= 3) res.Build = string.IsNullOrEmpty(infos[2]) ? 0 : int.Parse(infos[2]);

			return res;
		}

		public static implicit operator string(VersionInfo pVersionInfo)
		{
			return pVersionInfo.ToString();
		}

		public static bool operator <(VersionInfo v0, VersionInfo v1)
		{
			return (v0.Major < v1.Major || (v0.Major == v1.Major && v0.Minor < v1.Minor) || (v0.Major == v1.Major && v0.Minor == v1.Minor && v0.Build < v1.Build));
		}

		public static bool operator >(VersionInfo v0, VersionInfo v1)
		{
			return (v0.Major > v1.Major || (v0.Major == v1.Major && v0.Minor > v1.Minor) || (v0.Major == v1.Major && v0.Minor == v1.Minor && v0.Build > v1.Build));
		}

		public bool IsCompatible(VersionInfo minRequired)
		{
			// Build is ignored: 2.3.0 meets 2.1.9, while 1.9.0 does not meet 2.0.0.
			return (Major > minRequired.Major || (Major == minRequired.Major && Minor >= minRequired.Minor));
		}
	}
}
