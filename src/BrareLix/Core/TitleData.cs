/*
 * Holds the title data fetched at startup: an availability flag and a list of title versions, each
 * pairing an app binary version with a status and cache infos. SetFromRawData fills it from a
 * string dictionary and Convert writes it back to one. Init must run after the versions are
 * loaded; it registers this object as the static Instance and picks the entry for the running app,
 * building one when none matches. GetCachesForVersion merges cache infos from every listed version
 * up to a given app version, with later versions overriding earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BrareLix.Tools;

namespace BrareLix.Core
{
    /// <summary>
    /// TitleData is the master
    /// This data if fetched at the very beginning of game initialization
    /// </summary>
    public class TitleData
    {
        private static TitleData _instance;
        public static TitleData Instance {
            get {
                return _instance;
            }
            private set {
                _instance = value;
            }
        }

        public bool available = false;
        public List<TitleVersion> AllVersions = new List<TitleVersion>();

        public TitleVersion Current {
            get;
            private set;
        }

        public void Init (VersionInfo pThisVersion)
        {
            Instance = this;
            // The match compares the versions' string forms, so two VersionInfo values match only
            // if they print identically.
            Current = AllVersions.Find(v => v.Bin.ToString() == pThisVersion.ToString());
            var backup = AllVersions.Find(v => v.Status == TitleVersionStatus.Current);
            // With no exact match but a Current-status entry, the app gets a built entry with no
            // cache infos and server script version -1. It is marked Deprecate if older than that
            // entry, Test if newer, and Current otherwise.
            if (Current == null && backup != null) {
                //We don't know this version but we sure know Current version
                    var status = TitleVersionStatus.Current;
                    if (pThisVersion < backup.Bin) status = TitleVersionStatus.Deprecate;
                    else if (pThisVersion > backup.Bin) status = TitleVersionStatus.Test;
                    Current = new TitleVersion
                    {
                        Bin = pThisVersion,
                        SerializedCacheInfos = "",
                        ServerScriptVersion = -1,
                        Status = status
                    };
                }
            else if (Current == null && backup == null)
            {
                // /!\ No title version in the TitleData.
                Current = new TitleVersion
                    {
                        Bin = pThisVersion,
                        SerializedCacheInfos = "",
                        ServerScriptVersion = -1,
                        Status = TitleVersionStatus.Current
                    };
            }
        }

        /// <summary>
        /// Each version's cache infos are serialized into SerializedCacheInfos before JsonUtility
        /// runs, which overwrites that field on the stored objects. The result holds one "versions"
        /// entry with a JSON array and no "available" entry.
        /// </summary>
        public Dictionary<string, string> Convert()
        {
            Dictionary<string, string> lResult = new Dictionary<string, string>();
            string[] lAllInJson = new string[AllVersions.Count];

            for (int i = 0; i < AllVersions.Count; ++i)
            {
                TitleVersion lCurrentVersion = AllVersions[i];
                lCurrentVersion.SerializedCacheInfos = Utils.SerializeDictionary(lCurrentVersion.GetCacheInfos());
                lAllInJson[i] = JsonUtility.ToJson(lCurrentVersion);
            }

            lResult.Add("versions", string.Format("[{0}]", string.Join(",", lAllInJson)));

            return lResult;
        }
        /// <summary>
        /// Convert a raw Dictionary into a TitleData object.
        /// </summary>
        /// <returns>The raw dict converted to title data.</returns>
        /// <param name="pRawData">An dictionary raw data object containing title data's fields.</param>
        public void SetFromRawData(Dictionary<string, string> pRawData)
        {
            string lAvailabilityRaw;
            // A missing "available" entry means false, while a value other than "True" or "False"
            // in any case makes bool.Parse throw.
            if (pRawData.TryGetValue("available", out lAvailabilityRaw))
                available = bool.Parse(lAvailabilityRaw);
            else
                available = false;

            string lVersionRaw;
            if (pRawData.TryGetValue("versions", out lVersionRaw))
            {
                // The list is cleared only when "versions" is present; otherwise the old versions
                // stay.
                AllVersions.Clear();
                //splitting and parsing the versions("[{...},{...},...,{...}]") into TitleVersion
                List<string> lAllJson = new List<string>();
                // The array is cut into top-level objects by counting braces: isOpen means outside
                // an object, start is the object's opening brace and closeCount is the depth of
                // nested braces inside it. Example: "[{a},{b{c}}]" yields "{a}" and "{b{c}}".
                int start = 0, closeCount = 0;
                bool isOpen = true;
                for (int i = 0; i < lVersionRaw.Length; ++i)
                {
                    switch(lVersionRaw[i])
                    {
                        case '{' :
                            if(isOpen) {
                                isOpen = false;
                                start = i;
                            } else closeCount++;
                            break;
                        case '}' :
                            // A closing brace at depth zero while outside any object makes the
                            // data count as corrupted.
                            if(closeCount == 0) {
                                if(!isOpen) {
                                    lAllJson.Add(lVersionRaw.Substring(start, i+1-start));
                                    isOpen = true;
                                } else throw new Exception("Data corrupted!");
                            } else closeCount--;
                            break;
                    }
                }
                foreach(string json in lAllJson)
                {
                    // Characters between objects, such as the brackets and commas, are never
                    // copied, so each slice given to JsonUtility is a single object.
                    AllVersions.Add(JsonUtility.FromJson<TitleVersion>(json));
                }
            }
        }

        public int GetHighestCache(VersionInfo pVersion)
        {
            // Returns the largest cache number among the merged entries for the version, or -1
            // when there are none.
            Dictionary<string, int>.ValueCollection lCachesForVersion = GetCachesForVersion(pVersion).Values;
            if (lCachesForVersion.Count == 0)
                return -1;
            return lCachesForVersion.Max();
        }

        public Dictionary<string, int> GetCacheInfos()
        {
            // Uses the entry chosen by Init, so Init must run first or Current is null.
            return GetCachesForVersion(Current.Bin);
        }

        public Dictionary<string, int> GetCachesForVersion(VersionInfo pVersion)
        {
            Dictionary<string, int> lResult = new Dictionary<string, int>();

            //forward from oldest to newest(ascending)
            AllVersions.Sort();
            foreach (TitleVersion lCurrentVersionInfo in AllVersions)
            {
                // Versions above pVersion are skipped, while an entry equal to it is included.
                if (pVersion < lCurrentVersionInfo.Bin) {
                    // Since titleVersions are in ascending order, there is no need to continue going through them once we've exceeded our game's current version.
                    break;
                }

                // We deserialize 
                var lDeserializedCacheInfo = lCurrentVersionInfo.GetCacheInfos();
                // Because versions are visited oldest first, a key set by several versions ends
                // with the newest value; e.g. {a:1, b:2} at an older version and {a:3} at a newer
                // one merge to {a:3, b:2}.
                foreach (var cacheVersion in lDeserializedCacheInfo)
                {
                    //if key is found, overwrite it. (the dictionnary doesn't allow to set the same key twice so we manually overwrite it if its value was not correct.)
                    if (lResult.ContainsKey(cacheVersion.Key))
                        lResult[cacheVersion.Key] = cacheVersion.Value;

                   //else simply add the new value and key.
                    else 
                        lResult.Add(cacheVersion.Key, cacheVersion.Value);
                }
            }

            return lResult;
        }
    }
}
