/*
 * Makes the missile explode at targetPoint once its height crosses that of the trajectory's last
 * point: at or above it for a defender, below it otherwise.
 */
using UnityEngine;

public class MissileViewPepper : MissileView
{
	private Vector3 _targetExplosionPoint;

	private void pepperBlowingUp()
	{
		transform.position = targetPoint;
		Explode();
	}

	private void Start()
	{
		Vector2 penultiPoint = base.trajectory[base.trajectory.Count - 1];

		_targetExplosionPoint = (Vector3)penultiPoint;
		_targetExplosionPoint.z = transform.position.z;
	}
	
	protected override void MoveMissile()
	{
		base.MoveMissile();
		
		if(Owner.IsDefending == transform.position.y >= _targetExplosionPoint.y)
		{
			pepperBlowingUp();
		}
	}
}
