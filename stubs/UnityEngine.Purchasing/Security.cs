// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security) and for the
// GooglePlayTangle / AppleTangle classes its obfuscator tool generates into a project. No store key is
// held here, so every receipt is refused.
using System;

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
        string productID { get; }
        DateTime purchaseDate { get; }
        string transactionID { get; }
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public string productID { get; private set; }
        public DateTime purchaseDate { get; private set; }
        public string transactionID { get; private set; }
        public int purchaseState { get; private set; }
        public string purchaseToken { get; private set; }
    }

    public class AppleInAppPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; private set; }
        public DateTime purchaseDate { get; private set; }
        public string transactionID { get; private set; }
        public string originalTransactionIdentifier { get; private set; }
        public DateTime cancellationDate { get; private set; }
        public int quantity { get; private set; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string pMessage) : base(pMessage) { }
    }

    public class CrossPlatformValidator
    {
        /// <summary>
        /// The keys and bundle id are ignored.
        /// </summary>
        public CrossPlatformValidator(byte[] pGooglePublicKey, byte[] pAppleRootCert, string pAppBundleId) { }

        public IPurchaseReceipt[] Validate(string pUnityIAPReceipt)
        {
            // Unlike Unity IAP, every receipt throws, whatever its content.
            throw new IAPSecurityException("Receipt refused: no store key to validate it against");
        }
    }

    public static class GooglePlayTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }

    public static class AppleTangle
    {
        public static byte[] Data() { return new byte[0]; }
    }
}
