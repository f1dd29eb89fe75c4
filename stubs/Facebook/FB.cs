// Stand-in for the Facebook SDK for Unity (Facebook.Unity: FB, FB.Mobile, AccessToken and the result
// interfaces). It answers as a device on which nobody can log in to Facebook: Init succeeds, logins
// fail with an error and leave no access token, and the calls that need a login (Graph API, app link,
// app invite) answer with an error. Every call is logged.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IAppInviteResult : IResult { }

    public interface IAppLinkResult : IResult
    {
        string Url { get; }
        string TargetUrl { get; }
        string Ref { get; }
    }

    class ErrorResult : ILoginResult, IGraphResult, IAppInviteResult, IAppLinkResult
    {
        public ErrorResult(string pError) { Error = pError; }

        public string Error { get; private set; }
        public bool Cancelled { get { return false; } }
        public string RawResult { get { return "{\"error\":\"" + Error + "\"}"; } }
        public string Url { get { return null; } }
        public string TargetUrl { get { return null; } }
        public string Ref { get { return null; } }
    }

    public class AccessToken
    {
        /// <summary>Null: nobody is logged in.</summary>
        public static AccessToken CurrentAccessToken { get; private set; }

        public string TokenString { get; private set; }
    }

    public static class FB
    {
        const string NOT_LOGGED_IN = "Facebook: no user is logged in on this device";

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            Debug.Log("[FB] Init");
            IsInitialized = true;
            if (onInitComplete != null) onInitComplete();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback = null)
        {
            Debug.Log("[FB] LogInWithReadPermissions(" + string.Join(", ", permissions) + "): Facebook login is not available");
            answer(callback, "Facebook login is not available on this device");
        }

        public static void LogOut()
        {
            Debug.Log("[FB] LogOut");
        }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            Debug.Log("[FB] GetAppLink");
            answer(callback, NOT_LOGGED_IN);
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            Debug.Log("[FB] API " + method + " " + query);
            answer(callback, NOT_LOGGED_IN);
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                Debug.Log("[FB] AppInvite " + appLinkUrl);
                answer(callback, NOT_LOGGED_IN);
            }
        }

        static void answer<T>(FacebookDelegate<T> pCallback, string pError) where T : IResult
        {
            // Callbacks run before the calling method returns, whereas the SDK's Graph API and
            // dialog calls answer later, once the request or dialog ends. Code that sets state
            // after making the call therefore sees the callback first here.
            if (pCallback != null) pCallback((T)(IResult)new ErrorResult(pError));
        }
    }
}
