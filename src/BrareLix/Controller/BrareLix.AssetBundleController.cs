/*
 * Owns the downloaded asset bundles and decides which ones a BundleLoader fetches. StartLoading
 * attaches the loader, starts the manifest download and waits for the first OnLoadingDone. That
 * handler marks the controller initialized, which raises OnInit, and then runs LoadBundles once
 * more. The loader calls SelectAssetBundleToLoad, GetVersionInfos and AssignBundle, which rely on
 * the static AllAssetBundleName list and on the AssetBundleInfos passed to StartLoading.
 * GetAssetInBundle then reads assets from the loaded bundles and falls back to Resources.
 */
using UnityEngine; 
using System.Collections.Generic; 
using System.Linq; 
using BrareLix.Behaviour; 
using BrareLix.Lang; 
using BrareLix.Core; 
 
namespace BrareLix.Controller
{
	public class AssetBundleController : InitializationControllerListener 
	{
		/// <summary>
		/// Filled by BundleLoader from the downloaded manifest; it is static, so every controller
		/// instance shares it.
		/// </summary>
		public static List<string>							AllAssetBundleName;
		
		public delegate bool AssetBundleDownloadRuleDelegate(string pAssetBundleName);
		/// <summary>
		/// Optional filter applied to bundles not marked required; when it is null, every such
		/// bundle loads.
		/// </summary>
		public AssetBundleDownloadRuleDelegate				Rule = null;
		
		public BundleLoader									BundleLoader {get; private set;}
		/// <summary>
		/// Keyed by the package name from AssetBundleInfos.GetPackageName, so several bundles can
		/// share one key.
		/// </summary>
		protected Dictionary<string, List<AssetBundle>>		_loadedBundles;
		
		private string										_baseDownloadingURL;
		private bool										_ignoreCache = false;
		/// <summary>
		/// Static, so a StartLoading call on any controller replaces the infos that every instance
		/// reads.
		/// </summary>
		private static AssetBundleInfos						_assetBundleInfos;

		public virtual bool IgnoreCache
		{
			get { return _ignoreCache; }
			set { _ignoreCache = value; }
		}
		
		public AssetBundleController()
		{
			_loadedBundles = new Dictionary<string, List<AssetBundle>>();
		}
		

		public bool HasCurrentLoading()
		{
			// Call only after StartLoading, because BundleLoader is null before then.
			return !BundleLoader.IsDone();
		}
		
		public void StartLoading(BundleLoader pBundleLoader, AssetBundleInfos pAssetBundleInfos)
		{
			_assetBundleInfos = pAssetBundleInfos;
			
			BundleLoader					= pBundleLoader;
			BundleLoader.Controller			= this;
 
			// LoadManifest only starts the request and the loader's Update does the polling, so
			// subscribing on the next line still catches the first completion.
			BundleLoader.LoadManifest();
 			BundleLoader.OnLoadingDone		+= onFirstLoadingDone;
		}

		private void onFirstLoadingDone()
		{
			BundleLoader.OnLoadingDone		-= onFirstLoadingDone;
			IsInitialized = true;
			// SelectAssetBundleToLoad skips names already assigned, so this pass queues only
			// bundles not yet loaded; with none left, the loader finishes on its next Update.
			BundleLoader.LoadBundles();
		}

		public int GetVersionInfos(string pVersionName)
		{
			int		cacheInfo = -1;

			// A cache version is returned only when caching is on, TitleData has an entry for the
			// name, and the bundle's info entry is absent or lacks FORCE_RELOAD; every other case
			// gives -1.
			if (!IgnoreCache && TitleData.Instance.GetCacheInfos().TryGetValue(pVersionName, out cacheInfo))
			{
				AssetBundleInfoEntry		entry = _assetBundleInfos.Infos.Find(e => e.AssetBundleName == pVersionName);
	
				if (entry == null || (entry.LoadingMode & AssetBundleLoadingOptions.FORCE_RELOAD) == 0)
					return cacheInfo;
			}
			return -1;
		}
		
		public void AssignBundle(AssetBundle pAssetBundle)
		{
			List<AssetBundle>		bundles;
			
			// pAssetBundle.name is the manifest name that BundleLoader set before this call.
			string					name = _assetBundleInfos.GetPackageName(pAssetBundle.name);
			
			if (_loadedBundles.ContainsKey(name))
				bundles = _loadedBundles[name];
			else
			{
				bundles = new List<AssetBundle>();
				_loadedBundles.Add(name, bundles);
			}

			bundles.Add(pAssetBundle);
		}

		public List<string> GetLoadedAssetBundles()
		{
			List<string>		res = new List<string>();

			foreach (KeyValuePair<string, List<AssetBundle>> kp in _loadedBundles)
			{
				if (kp.Value != null)
					res.AddRange(kp.Value.Select(ab => ab.name));
			}
			return res;
		}
		
		public float GetProgression()
		{
			return BundleLoader.GetGlobalProgress();
		}
		

		public bool IsLocalized(string bundleName)
		{
			AssetBundleInfoEntry		entry = _assetBundleInfos.Infos.Find(e => e.AssetBundleName == bundleName);
			
			// A bundle with no info entry counts as not localized.
			if (entry == null || (entry.LoadingMode & AssetBundleLoadingOptions.CHECK_LOCALIZATION) == 0)
				return false;
			else
				return true;
		}
		
		public virtual void SetURL(string absolutePath)
		{
			// An absolutePath of "X/" on Android gives "X/Android/"; LoadManifest then appends the
			// platform again, for example "X/Android/1a/Android".
			BaseDownloadingURL = absolutePath + GetPlatformName() + "/";
		}
		
		public string BaseDownloadingURL
		{
			get { return _baseDownloadingURL; }
			set { _baseDownloadingURL = value; }
		}
		
		public List<string> SelectAssetBundleToLoad(List<string> pAllAssetbundlesName)
		{
			List<string>						res = new List<string>();
			List<string>						loaded = GetLoadedAssetBundles();
			
			foreach (string iname in pAllAssetbundlesName)
			{
				// skip if we are already loading that bundle
				if (loaded.Contains(iname))
					continue;
				
				// skip if bundle is localized and we didn't find the language extension
				if (IsLocalized(iname) && !iname.EndsWith(LocalizationManager.Language))
					continue;

				// The checks run in order (already loaded, then language suffix, then required),
				// so required bundles skip Rule but not the two earlier checks.
				if (_assetBundleInfos.IsRequired(iname))
				{
					res.Add(iname);
					continue;
				}

				if (Rule == null || Rule(iname))
					res.Add(iname);
			}

			Debug.LogFormat("[AssetBundleController] Selected AssetBundles to Load : {0}", string.Join("\n", res.ToArray()));
			return res;
		}
		
		public virtual T GetAssetInBundle<T>(string pBundleName, string pAssetName) where T : Object
		{
			// Each bundle under the key is tried in insertion order, and the first non-null asset
			// is returned.
			if (_loadedBundles != null && _loadedBundles.ContainsKey(pBundleName))
			{
				foreach (AssetBundle ab in _loadedBundles[pBundleName])
				{
					T			obj = ab.LoadAsset<T>(pAssetName);
					if (obj != null)
						return obj;
				}
			}
			
			// The fallback is the Resources path "bundle/asset", for example "ui/button".
			string						asset = string.Format("{0}/{1}", pBundleName, pAssetName);
			T							objInResources = Resources.Load<T>(asset);
			
			if (objInResources != null)
				return objInResources;
			
			return null;
		}
		
		public override void Dispose()
		{
			Rule = null;
			
			foreach (List<AssetBundle> bundlesOfSameAsset in _loadedBundles.Values)
			{
				foreach (AssetBundle bundle in bundlesOfSameAsset)
					bundle.Unload(true);
				
				bundlesOfSameAsset.Clear();
			}
			
			_loadedBundles.Clear();
			// base.Dispose removes all OnInit subscribers.
			base.Dispose();
		}

		public virtual string GetPlatformName()
		{
			return GetPlatformForAssetBundles(Application.platform);
		}
		
		/// <summary>
		/// Platforms not listed, such as the editors, yield null.
		/// </summary>
		private string GetPlatformForAssetBundles(RuntimePlatform platform)
		{
			switch(platform)
			{
				case RuntimePlatform.Android:
					return "Android";
				case RuntimePlatform.IPhonePlayer:
					return "iOS";
				case RuntimePlatform.OSXPlayer:
					return "OSX";
				case RuntimePlatform.WindowsPlayer:
					return "Windows";
				case RuntimePlatform.WSAPlayerARM:
				case RuntimePlatform.WSAPlayerX64:
				case RuntimePlatform.WSAPlayerX86:
					return "WSA";
			}
			return null;
		}
	}
}
