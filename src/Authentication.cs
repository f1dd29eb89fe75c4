public enum AuthModeOption
{
    /// <summary>Authentication mode "Auth" is basic authentication where the client provides credentials once and then uses a custom encryption method to secure further communication (if needed).</summary>
    Auth,
    /// <summary>Authentication mode "AuthOnce" sends credentials only after encryption is established (DiffieHellman).</summary>
    AuthOnce,
    /// <summary>Authentication mode "AuthOnce over WSS" sends credentials only after encryption is established (DiffieHellman) and per message encryption is done via WSS.</summary>
    AuthOnceWss
}

/// <summary>
/// Defines how the communication gets encrypted.
/// </summary>
public enum EncryptionMode
{
    PayloadEncryption,
    DatagramEncryption = 10
}

public static class EncryptionDataParameters
{
    /// <summary>(0) Used on server to decrypt shared secret. Clients should use AuthModeOption instead.</summary>
    public const byte Mode = 0;

    /// <summary>(1) Key for encryption mode "DiffieHellmanAuthOnce": Public key of the server.</summary>
    public const byte Secret1 = 1;

    /// <summary>(2) Key for encryption mode "DiffieHellmanAuthOnce":Client's encryption of shared secret.</summary>
    public const byte Secret2 = 2;
}
