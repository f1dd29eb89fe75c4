/*
 * Exception whose message names a missing asset and the bundle it was looked for in; the
 * constructor takes the bundle name first.
 */
namespace BrareLix.Error
{
    public class AssetNotFoundException : BrarelixCustomException
    {
        public AssetNotFoundException(string assetBundleName, string assetName) : base(
            string.Format("[AssetBundleNotFoundException] Couldn't not find the asset '{0}' in the bundle '{1}'. Check your application version", assetName, assetBundleName)
            )
        {
        }
    }
}
