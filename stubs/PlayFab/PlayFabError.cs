// Stand-in for the PlayFab client SDK: the error a call reports, its codes, the settings and the
// shared request/result bases (PlayFab.SharedModels) that the models derive from.
namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        NotAuthenticated,
        InvalidParams,
        AccountNotFound,
        AccountNotLinked,
        LinkedAccountAlreadyClaimed,
        NameNotAvailable,
        ItemNotFound,
        WrongPrice,
        InsufficientFunds,
        ReceiptNotPaid
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;

        public override string ToString()
        {
            return Error + ": " + ErrorMessage;
        }
    }

    public static class PlayFabSettings
    {
        public static string TitleId;
    }
}

namespace PlayFab.SharedModels
{
    public class PlayFabRequestCommon
    {
    }

    public class PlayFabResultCommon
    {
    }
}
