/*
 * Watches Photon room events for the fight on this object and, when a player other than the local
 * one leaves, marks the PhotonFight as alone before passing the event on.
 */
using UnityEngine;
using BrareLix.Model;
using BrareLix.Controller;
using Photon;

[RequireComponent(typeof(PhotonFight))]
public class PhotonContextObserver: PunBehaviour {
	#region MB Overrides
	private void Start () {
		_photonFight = GetComponent<PhotonFight>();
	}
	#endregion

	#region Events
	/// <param name="otherPlayer">Player that left the Room</param>
	public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
		if(otherPlayer != PhotonNetwork.player){
			_photonFight.SetAsAlone();
		}
		base.OnPhotonPlayerDisconnected(otherPlayer);
	}
	#endregion

	#region Private and protected
	private PhotonFight _photonFight;
	#endregion
}
