/*
 * Loads bundles from StreamingAssets: caching is always off, and SetURL ignores its argument and
 * builds streamingAssetsPath/AssetBundles/<platform>/.
 */
using UnityEngine; 
using BrareLix.Core; 
 
namespace BrareLix.Controller
{
	public class StreamedAssetBundleController : AssetBundleController
	{
		public override bool IgnoreCache
		{
			get { return true; }
			set {}
		}
		
		public override void SetURL(string absolutePath)
		{
			string		androidUrl = "";
			
			androidUrl          += Application.streamingAssetsPath + "/AssetBundles/";
			base.SetURL(androidUrl);
		}
	}
}
