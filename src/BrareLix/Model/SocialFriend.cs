/*
 * Stores a friend's profile through Unity's IUserProfile interface. The copy constructor copies
 * the five interface properties, but not facebookInfo. facebookInfo can only be set from inside
 * this assembly.
 */
using UnityEngine.SocialPlatforms;

namespace BrareLix.Model
{
    using PlayFab.ClientModels;
    using UnityEngine;

    public class SocialFriend : IUserProfile
    {
        public SocialFriend(IUserProfile toClone)
        {
            this.id = toClone.id;
            this.image = toClone.image;
            this.isFriend = toClone.isFriend;
            this.state = toClone.state;
            this.userName = toClone.userName;
        }

        public SocialFriend()
        {
        }

        public string id { get; set; }

        public Texture2D image { get; set; }

        public bool isFriend { get; set; }

        public UserState state { get; set; }

        public string userName { get; set; }

        public UserFacebookInfo facebookInfo { get; internal set; }
    }
}
