/*
 * Plays decaying bounce effects on transforms. Each queued description records a target's rest
 * position, rotation and scale, and a coroutine adds a shrinking, oscillating offset to the
 * flagged axes every frame until the longest duration has elapsed. AddAnimation queues
 * descriptions and StartAnimation runs them together. StopAnimation halts the coroutine, restores
 * each target's flagged axes to their rest values and empties the queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BounceAnimation : MonoBehaviour
{
	/// <summary>
	/// Bit flags, so one value can select any mix of position, rotation and scale axes.
	/// </summary>
	[Flags]
	public enum TargetedProperty
	{
		X		= (1 << 0),
		Y		= (1 << 1),
		Z		= (1 << 2),
		RotationX	= (1 << 3),
		RotationY	= (1 << 4),
		RotationZ	= (1 << 5),
		ScaleX		= (1 << 6),
		ScaleY		= (1 << 7),
		ScaleZ		= (1 << 8)
	}

	private const TargetedProperty Position = TargetedProperty.X | TargetedProperty.Y | TargetedProperty.Z;
	private const TargetedProperty Rotation = TargetedProperty.RotationX | TargetedProperty.RotationY | TargetedProperty.RotationZ;
	private const TargetedProperty Scale = TargetedProperty.ScaleX | TargetedProperty.ScaleY | TargetedProperty.ScaleZ;

	/// <summary>
	/// Serializable so it can serve as an inspector-edited template whose settings Create copies
	/// onto new targets.
	/// </summary>
	[Serializable]
	public class BounceDescription
	{
		public Transform Target;
		public Vector3 InitRotation;
		public Vector3 InitScale;
		public Vector3 InitLocalPosition;

		[Range(1, 10)]
		public int NbBounces = 3;
		[Range(0.2f, 1.5f)]
		public float Duration = 0.5f;
		public float Strength = 0.3f;

		[UnityMask]
		public TargetedProperty TargetedProperties = TargetedProperty.ScaleX | TargetedProperty.ScaleY;

		public BounceDescription()
		{
		}

		/// <summary>
		/// Captures the target's current local transform as the rest state, so the object should be
		/// at rest when this runs.
		/// </summary>
		public BounceDescription(GameObject pTarget)
		{
			Target = pTarget.transform;

			InitRotation		= Target.localEulerAngles;
			InitScale			= Target.localScale;
			InitLocalPosition	= Target.localPosition;
		}

		/// <summary>
		/// Copies this description's settings onto a new one whose rest state comes from pTarget;
		/// this description's own Target and rest values are not used.
		/// </summary>
		public BounceDescription Create(GameObject pTarget)
		{
			return new BounceDescription(pTarget)
			{
				NbBounces			= NbBounces,
				Duration			= Duration,
				Strength			= Strength,
				TargetedProperties	= TargetedProperties
			};
		}

		/// <summary>
		/// Restores only the axes flagged in pTP to their rest values and leaves the other
		/// components as they currently are.
		/// </summary>
		public void Reset(TargetedProperty pTP)
		{
			if ((pTP & Position) != 0) {
				Vector3 pos = Target.localPosition;

				Target.localPosition = new Vector3(
					((pTP & TargetedProperty.X) != 0) ? InitLocalPosition.x : pos.x,
					((pTP & TargetedProperty.Y) != 0) ? InitLocalPosition.y : pos.y,
					((pTP & TargetedProperty.Z) != 0) ? InitLocalPosition.z : pos.z);
			}
			if ((pTP & Rotation) != 0) {
				Vector3 pos = Target.localEulerAngles;

				Target.localEulerAngles = new Vector3(
					((pTP & TargetedProperty.RotationX) != 0) ? InitRotation.x : pos.x,
					((pTP & TargetedProperty.RotationY) != 0) ? InitRotation.y : pos.y,
					((pTP & TargetedProperty.RotationZ) != 0) ? InitRotation.z : pos.z);
			}
			if ((pTP & Scale) != 0) {
				Vector3 pos = Target.localScale;

				Target.localScale = new Vector3(
					((pTP & TargetedProperty.ScaleX) != 0) ? InitScale.x : pos.x,
					((pTP & TargetedProperty.ScaleY) != 0) ? InitScale.y : pos.y,
					((pTP & TargetedProperty.ScaleZ) != 0) ? InitScale.z : pos.z);
			}
		}

		public void Reset()
		{
			Reset(TargetedProperties);
		}
	}

	// LISTS
	private List<BounceDescription> _animations = new List<BounceDescription>();

	/// <summary>
	/// Handle of the running coroutine, so StopAnimation can stop it; null before StartAnimation
	/// and after StopAnimation.
	/// </summary>
	private Coroutine _animationCoroutine;

	// METHODS
	public void AddAnimation(GameObject pGObj, TargetedProperty pProperties, float pDuration = 0.5f, int pBounce = 3, float pStrength = 0.3f)
	{
		BounceDescription desc = new BounceDescription(pGObj);

		desc.Duration		= pDuration;
		desc.NbBounces		= pBounce;
		desc.Strength		= pStrength;
		desc.TargetedProperties	= pProperties;

		AddAnimation(desc);
	}

	public void AddAnimation(BounceDescription pDesc)
	{
		_animations.Add(pDesc);
	}

	/// <summary>
	/// Starts the animation.
	/// </summary>
	public void StartAnimation()
	{
		// Returning here also means the coroutine's longest-duration search always has at least
		// one value.
		if (_animations.Count == 0) {
			return;
		}
		// Then play the animation
		_animationCoroutine = StartCoroutine(AnimationCoroutine());
	}

	/// <summary>
	/// Stops the animation.
	/// </summary>
	/// <param name="InvokeDelegate">If set to <c>true</c> invoke delegate.</param>
	public void StopAnimation(bool InvokeDelegate = true)
	{
		if (_animationCoroutine != null) {
			StopCoroutine(_animationCoroutine);
			_animationCoroutine = null;
		}

		if (_animations.Count > 0) {
			// Reset transform
			foreach (BounceDescription desc in _animations) {
				// Puts every flagged axis back to its rest value, so an interrupted bounce leaves
				// no offset.
				desc.Reset();
			}
		}

		// Finally clear the list
		_animations.Clear();
	}

	public static float EvaluateBounce(float pProgress, float pProgressMax)
	{
		// With x = progress - max running from -max to 0, |sin x · x| / max is zero at both ends
		// and its humps shrink linearly. For example, with 3 bounces max = 3π ≈ 9.42: at progress
		// π/2, x = -2.5π, giving 7.85 / 9.42 ≈ 0.83; at progress 2.5π, x = -0.5π, giving 1.57 /
		// 9.42 ≈ 0.17.
		return Mathf.Abs(Mathf.Sin(pProgress - pProgressMax) * (pProgress - pProgressMax)) / pProgressMax;
	}

	// COROUTINE
	/// <summary>
	/// Animations the coroutine.
	/// </summary>
	private System.Collections.IEnumerator AnimationCoroutine()
	{
		float t = 0;
		float tMax = float.MinValue;

		// Longest duration of all bounces
		foreach (BounceDescription desc in _animations) {
			if (desc.Duration > tMax) {
				tMax = desc.Duration;
			}
		}

		while (t < tMax) {
			foreach (BounceDescription desc in _animations) {
				// Where are we ?
				float phase = desc.NbBounces * Mathf.PI;
				// Maps elapsed time onto 0..NbBounces·π over this description's Duration, then
				// holds at the end, where the bounce is zero, while longer descriptions finish.
				float progress = Mathf.Min(t * phase / desc.Duration, phase);

				// Evaluate
				float bounce = EvaluateBounce(progress, phase);

				// Check flags
				//-- Position
				if ((desc.TargetedProperties & Position) != 0) {
					Vector3 initPos = desc.InitLocalPosition;
					// A per-axis 0 or 1 mask, so only flagged axes get the offset; unflagged axes
					// in this group are written back at their rest value.
					Vector3 tPos	= new Vector3(
						((desc.TargetedProperties & TargetedProperty.X) != 0) ? 1 : 0,
						((desc.TargetedProperties & TargetedProperty.Y) != 0) ? 1 : 0,
						((desc.TargetedProperties & TargetedProperty.Z) != 0) ? 1 : 0);

					Vector3 pos = new Vector3((tPos.x * bounce * desc.Strength) + initPos.x,
						(tPos.y * bounce * desc.Strength) + initPos.y,
						(tPos.z * bounce * desc.Strength) + initPos.z);

					desc.Target.localPosition = pos;
				}

				//-- Rotation
				if ((desc.TargetedProperties & Rotation) != 0) {
					Vector3 initRot = desc.InitRotation;
					Vector3 tRot	= new Vector3(
						((desc.TargetedProperties & TargetedProperty.RotationX) != 0) ? 1 : 0,
						((desc.TargetedProperties & TargetedProperty.RotationY) != 0) ? 1 : 0,
						((desc.TargetedProperties & TargetedProperty.RotationZ) != 0) ? 1 : 0);
					Vector3 rot = new Vector3(
						(tRot.x * bounce * desc.Strength) + initRot.x,
						(tRot.y * bounce * desc.Strength) + initRot.y,
						(tRot.z * bounce * desc.Strength) + initRot.z);

					// The offset bounce · Strength is added in degrees here, so a Strength of 0.3
					// tilts by at most 0.3 degrees.
					desc.Target.localEulerAngles = rot;
				}

				//-- Scale
				if ((desc.TargetedProperties & Scale) != 0) {
					Vector3 initScale = desc.InitScale;
					Vector3 tScale	= new Vector3(
						((desc.TargetedProperties & TargetedProperty.ScaleX) != 0) ? 1 : 0,
						((desc.TargetedProperties & TargetedProperty.ScaleY) != 0) ? 1 : 0,
						((desc.TargetedProperties & TargetedProperty.ScaleZ) != 0) ? 1 : 0);

					Vector3 scale = new Vector3(
						(tScale.x * bounce * desc.Strength) + initScale.x,
						(tScale.y * bounce * desc.Strength) + initScale.y,
						(tScale.z * bounce * desc.Strength) + initScale.z);

					desc.Target.localScale = scale;
				}
			}

			// Wait next frame
			yield return null;
			// Time advances after the yield, so the first frame applies t = 0, where the bounce is
			// effectively zero.
			t += Time.deltaTime;
		}
	}
}
