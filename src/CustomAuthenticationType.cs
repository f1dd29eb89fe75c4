#if NETFX_CORE
using Windows.Security.Cryptography.Core;
#else
using System.Security.Cryptography;
#endif

public enum CustomAuthenticationType : byte
{
    /// <summary>Use a custom authentification service. Currently the only implemented option.</summary>
    Custom = 0,

    /// <summary>Authenticates users by their Steam Account. Set auth values accordingly (you'll have to use Steam API to get a ticket).</summary>
    Steam = 1,

    /// <summary>Authenticates users by their Facebook Account. Set auth values accordingly (you'll have to use Facebook API to get a token).</summary>
    Facebook = 2,

    /// <summary>Disables custom authentification. They could be set otherwise (e.g. later on).</summary>
    None = byte.MaxValue
}
