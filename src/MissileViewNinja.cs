/*
 * Hides a missile while it flies between two scene markers that Awake finds by name and throws on
 * if either is missing. Entering the band spawns a one-shot effect. The owner's client then sees
 * the body and flame at half opacity, while other clients lose them and the trail entirely.
 */
using UnityEngine;

public class MissileViewNinja : MissileView
{
    private Transform _topHidingLine;
    private Transform _botHidingLine;

    private TrailRenderer _trailRenderer;

    bool _isVisibleByOpponent = true;

    protected override void Awake()
    {
        base.Awake();

        _topHidingLine = findNinjaHidingLine("NinjaTopHidingLine");
        _botHidingLine = findNinjaHidingLine("NinjaBotHidingLine");
        
        _trailRenderer = GetComponent<TrailRenderer>();
    }

    /// <summary>
    /// Camouflage starts only while visible and between the lines, and ends only below the bottom
    /// line, so a missile that leaves above the top line stays hidden.
    /// </summary>
    protected override void Update()
    {
        if (_isVisibleByOpponent) {
            if(transform.position.y <= _topHidingLine.position.y) {
                if(transform.position.y >= _botHidingLine.position.y) {
                    startCamouflage();
                }
            }
        }
        else {
            if(transform.position.y < _botHidingLine.position.y) {
                stopCamouflage();
            }
        }
		
		base.Update();
    }

    void startCamouflage()
    {
        GameObject go = fightView.Context.InstantiateMissileEffect(this.gameObject, Owner);
        go.GetComponent<BaseAnimTexture>().PlayOnce = true;

        if(Owner.IsLocalPlayer) {
            Color alpha = new Color(1f, 1f, 1f, 0.5f);
            BodyMissile.GetComponent<MeshRenderer>().material.color = alpha;
            FlameMissile.GetComponent<MeshRenderer>().material.color = alpha;
        }
        else {
            BodyMissile.SetActive(false);
            FlameMissile.SetActive(false);

            if (_trailRenderer != null)
            {
                _trailRenderer.enabled = false;
            }
        }

        _isVisibleByOpponent = false;
    }

    void stopCamouflage()
    {
        if(Owner.IsLocalPlayer) {
            BodyMissile.GetComponent<MeshRenderer>().material.color = Color.white;
            FlameMissile.GetComponent<MeshRenderer>().material.color = Color.white;
        }
        else {
            BodyMissile.SetActive(true);
            FlameMissile.SetActive(true);

            if (_trailRenderer != null)
            {
                _trailRenderer.enabled = true;
            }
        }       

        _isVisibleByOpponent = true;
    }

    Transform findNinjaHidingLine(string pGameObjectNameToFind)
    {
        GameObject gameObject = GameObject.Find(pGameObjectNameToFind);
        if (gameObject == null)
        {
            throw new BrareLix.Error.BoomizGameLogicException(string.Format("[MissileViewNinja] couldn't find the {0}.", pGameObjectNameToFind));
        }

        return gameObject.transform;
    }

	/// <summary>
	/// On other clients, keeps the speed effect hidden whenever the missile is camouflaged and
	/// shown when it is visible.
	/// </summary>
	protected override void handleSpeedFeedback()
	{
		base.handleSpeedFeedback();
		if(!Owner.IsLocalPlayer && speedFeedbackGO != null && _isVisibleByOpponent != speedFeedbackGO.activeSelf) {
			speedFeedbackGO.SetActive(_isVisibleByOpponent);
		}
	}
}
