// Stand-in for Photon PUN classic's networked objects: PhotonView (a view id, found again by
// PhotonView.Find), the [PunRPC] attribute, Photon.MonoBehaviour / Photon.PunBehaviour, PhotonPlayer,
// and the PhotonStream / PhotonMessageInfo types that the project's copy of IPunObservable names.
using System;
using System.Collections.Generic;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class PhotonView : UnityEngine.MonoBehaviour
{
    static readonly Dictionary<int, PhotonView> _views = new Dictionary<int, PhotonView>();
    int _viewID;

    public int viewID
    {
        get { return _viewID; }
        set
        {
            PhotonView known;
            if (_views.TryGetValue(_viewID, out known) && ReferenceEquals(known, this)) _views.Remove(_viewID);
            _viewID = value;
            if (value != 0) _views[value] = this;
        }
    }

    public static PhotonView Find(int pViewID)
    {
        PhotonView view;
        return _views.TryGetValue(pViewID, out view) && view != null ? view : null;
    }

    void OnDestroy() { viewID = 0; }
}

public class PhotonPlayer
{
    public PhotonPlayer(int pId) { ID = pId; }

    public int ID { get; private set; }
    public string name { get; set; }
}

public class PhotonStream { }

public struct PhotonMessageInfo { }

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }

    public class PunBehaviour : MonoBehaviour
    {
        /// <summary>Message sent when another player leaves the room; the offline room never has one.</summary>
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
    }
}
