/*
 * Downloads the platform manifest and then each selected asset bundle one at a time, driven from
 * Unity's Update while a controller is attached. LoadManifest builds the manifest URL and starts a
 * WWW request. UpdateLoading polls that request, stores the manifest's bundle list in the
 * controller's static AllAssetBundleName and calls LoadBundles, which asks the controller which
 * bundles to fetch and queues them. Each queued bundle is then downloaded, named and handed to the
 * controller's AssignBundle before the next one starts. When the queue drains, IsDone turns true
 * and OnLoadingDone fires.
 */
using UnityEngine; 
using System.Collections.Generic; 
using System.Linq; 
using System; 
using BrareLix.Core; 
using BrareLix.Error; 
 
namespace BrareLix.Behaviour
{
		public class BundleLoader : MonoBehaviour
		{
			/// <summary>
			/// Thrown by LoadManifest and LoadBundles when Controller is unset; one instance is
			/// built per loader and reused.
			/// </summary>
			readonly BrarelixCustomException	CONTROLLER_NOT_REFERENCED_EXCEPTION = new BrarelixCustomException("[BundleLoader] the reference to the assetbundle is null make sure to fill the AssetBundleController property first");
			
			/// <summary>
			/// The single in-flight request, shared by the manifest and bundle phases; null between
			/// bundle downloads, which UpdateLoading reads as a signal to start the next one.
			/// </summary>
			private WWW														_loading;
			
			public event Action												OnLoadingDone
			{
				add { _onLoadingDone += value; }
				remove { _onLoadingDone -= value; }
			}
			public BrareLix.Controller.AssetBundleController	Controller;

			private bool														_isLoadingManifest = false;
			private List<AssetBundleToLoadData> 								_pendingLoading = new List<AssetBundleToLoadData>();
			private Action														_onLoadingDone;

			/// <summary>
			/// Starts true, turns false when a load starts, and turns true again only when the
			/// bundle queue is empty.
			/// </summary>
			private bool														_isDone = true;
			
			private struct AssetBundleToLoadData
			{
				internal string							uri;
				internal string							fullname;
				internal int							cache;
			}
			
			/// <summary>
			/// Number of bundles queued by the last LoadBundles call, used as the denominator of
			/// GetGlobalProgress.
			/// </summary>
			private int															_length;
			
			private void Update()
			{
				if ( Controller != null)
					UpdateLoading();
			}
			
			public void				LoadManifest()
			{
				_isLoadingManifest = true;
				_isDone = false;
				
				string		cacheId	= "";
				string		plateform = "";
				
				if (Controller == null)
					throw CONTROLLER_NOT_REFERENCED_EXCEPTION;
				
				plateform = Controller.GetPlatformName();
				if (!Controller.IgnoreCache)
				{
					int			highestCache = -1;
					
					highestCache = TitleData.Instance.GetHighestCache(TitleData.Instance.Current.Bin);
					if (highestCache > -1)
						cacheId = highestCache.ToString("x") + "/";
				}
				_loading = new WWW(string.Format("{0}{1}{2}", Controller.BaseDownloadingURL, cacheId, plateform));
				
				Debug.LogFormat("Download URL: {0}", _loading.url);
			}
			
			public void				LoadBundles()
			{
				_isDone = false;
 	
 				if (Controller == null)
					throw CONTROLLER_NOT_REFERENCED_EXCEPTION;

				List<string>		toLoad = Controller.SelectAssetBundleToLoad(BrareLix.Controller.AssetBundleController.AllAssetBundleName);
				
				_length = toLoad.Count;
				foreach (string iBundleName in toLoad)
				{
					// A value of -1 means there is no usable cache version: the URL gets no
					// version segment, and UpdateLoading downloads the bundle without Unity's
					// cache.
					int					cache = Controller.GetVersionInfos(iBundleName);
					string				uri = string.Format("{0}{1}{2}", Controller.BaseDownloadingURL, (cache == -1) ? "" : cache.ToString("x") + "/", iBundleName);
					
					AssetBundleToLoadData		abtl = new AssetBundleToLoadData
					{
						uri = uri,
						cache = cache,
						fullname = iBundleName
					};
					_pendingLoading.Add(abtl);
				}
			}
			
			public float			GetGlobalProgress()
			{
				if (_isLoadingManifest)
					return 0.0f;
				
				if (_length == 0)
					return 1.0f;
				
				// The entry being downloaded stays in _pendingLoading until it finishes, so
				// finished bundles = _length - Count, and the current request adds its fraction.
				// With 4 bundles, 2 pending and the current one at 0.5, this gives (2 + 0.5) / 4 =
				// 0.625.
				return ((_length - _pendingLoading.Count) + ((_loading == null) ? 0.0f : _loading.progress)) / _length;
			}
			
			public void				UpdateLoading()
			{
				if (_isLoadingManifest)
				{
					if (_loading.isDone)
					{
						if (string.IsNullOrEmpty(_loading.error))
						{
							// Get informations over available bundles
							AssetBundleManifest		mnfst = (AssetBundleManifest)_loading.assetBundle.LoadAsset("AssetBundleManifest");
							BrareLix.Controller.AssetBundleController.AllAssetBundleName = mnfst.GetAllAssetBundles().ToList();
							
							_isLoadingManifest = false;
							// Release Memory
							_loading.assetBundle.Unload(true);
							_loading.Dispose();
							_loading = null;
							
							LoadBundles();
						}
						else
						{
							Debug.LogErrorFormat("Error while loading URL:'{0}' Message: '{1}'", _loading.url, _loading.error);
							_loading.Dispose();
							_loading = null;
							// A failed manifest download is restarted, so the next Update polls
							// the new request.
							LoadManifest();
						}
					}
				}
				else
				{
					if (_loading == null)
					{
						if (_pendingLoading.Count > 0)
						{
							// With a cache version of -1 the bundle is downloaded directly;
							// otherwise Unity's cache, keyed by URL and version, is used.
							if (_pendingLoading[0].cache == -1)
								_loading = new WWW(_pendingLoading[0].uri);
							else
								_loading = WWW.LoadFromCacheOrDownload(_pendingLoading[0].uri, _pendingLoading[0].cache);
							
							Debug.LogFormat("[BundleLoader] start loading {0}", _loading.url);
						}
						else
						{
							_isDone = true;
							if (_onLoadingDone != null)
								_onLoadingDone();
						}
					}
					else
					{
						if (_loading.isDone)
						{
							if (!string.IsNullOrEmpty(_loading.error))
							{
								Debug.LogErrorFormat("Error while loading URL:'{0}' Message: '{1}'", _loading.url, _loading.error);
								_loading.Dispose();
								_loading = null;
								// The failed entry stays at the front of the queue, so the next
								// Update starts it again.
								return;
							}
							// The bundle is renamed to its manifest name first, because the
							// controller groups bundles by this name and GetLoadedAssetBundles
							// reports it.
							_loading.assetBundle.name = _pendingLoading[0].fullname;
							Controller.AssignBundle(_loading.assetBundle);
							
							// The entry is removed only after AssignBundle, so progress counts it
							// as finished only at that point.
							_pendingLoading.RemoveAt(0);
							
							_loading.Dispose();
							_loading = null;
						}
					}
				}
			}

			public bool 		IsDone()
			{
				return _isDone;
			}
		}

}
