// Stand-in for the Unity engine's social API (UnityEngine.Social and UnityEngine.SocialPlatforms: the
// platform's local user and user profiles) on a device without Game Center or any other social
// platform: authentication and friend loading answer false, the local user stays anonymous and has no
// friends.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public enum UserState { Offline }

    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        bool isFriend { get; }
        UserState state { get; }
        Texture2D image { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        IUserProfile[] friends { get; }
        void Authenticate(Action<bool> callback);
        void LoadFriends(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    class NoSocialPlatform : ISocialPlatform, ILocalUser
    {
        public ILocalUser localUser { get { return this; } }
        public string userName { get { return ""; } }
        public string id { get { return ""; } }
        public bool isFriend { get { return false; } }
        public UserState state { get { return UserState.Offline; } }
        public Texture2D image { get { return null; } }
        public bool authenticated { get { return false; } }
        public IUserProfile[] friends { get { return new IUserProfile[0]; } }

        public void Authenticate(Action<bool> callback)
        {
            Debug.Log("[Social] Authenticate: no social platform on this device");
            callback(false);
        }

        public void LoadFriends(Action<bool> callback)
        {
            Debug.Log("[Social] LoadFriends: no social platform on this device");
            callback(false);
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active { get; } = new NoSocialPlatform();
        public static ILocalUser localUser { get { return Active.localUser; } }
    }
}
