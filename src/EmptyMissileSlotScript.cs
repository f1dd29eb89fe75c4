/*
 * Shows a missile slot as locked or open: IsLock activates Cadenas and deactivates Icone_Plus, or
 * the reverse, so one of the two is shown.
 */
using BrareLix.Core;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

public class EmptyMissileSlotScript : MonoBehaviour {

    private bool _isLock;
    public bool IsLock
    {
        get
        {
            return this._isLock;
        }
        set 
        {
            this._isLock = value;
            this.Cadenas.SetActive(this._isLock);
            this.Icone_Plus.SetActive(!this._isLock);
        }
    }

    public GameObject Cadenas, Icone_Plus;

    public void OnDestroy()
    {
        // Drops the click listeners of the first Button found under Cadenas.
        Cadenas.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
    }
}
