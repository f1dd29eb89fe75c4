/*
 * Exception whose message names an asset bundle that could not be found and points to the
 * application version.
 */
namespace BrareLix.Error
{
    public class AssetBundleNotFoundException : BrarelixCustomException
    {
        public AssetBundleNotFoundException(string assetBundleName) : base(
            string.Format("[AssetBundleNotFoundException] Couldn't not find the asset bundle '{0}'. Check your application version", assetBundleName)
            )
        {
        }
    }
}
