using TouchScript.Layers;
using UnityEngine;
using TouchScript.Hit;

namespace TouchScript.Utils {
	/// <summary>
	/// Contains some utility methods for touch point.
	/// </summary>
	public static class TouchUtils {
		/// <summary>
		/// Check is the touch point is on a given target.
		/// </summary>
		/// <param name="touch">Touch to check</param>
		/// <param name="target">Target to check.</param>
		/// <returns>true if the touch is on the given target; false otherwise.</returns>
		public static bool IsTouchOnTarget(TouchPoint touch, Transform target) {
			if (touch == null || touch.Layer == null || target == null) return false;
			TouchHit hit;
			if (touch.Layer.Hit(touch.Position, out hit) == TouchLayer.LayerHitResult.Hit) {
				if (target == hit.Transform || hit.Transform.IsChildOf(target)) return true;
			}
			return false;
		}
		
		/// <summary>
		/// Check is the touch point is on its target.
		/// </summary>
		/// <param name="touch">Touch to check</param>
		/// <returns>true if the touch point is on its target; false otherwise.</returns>
		public static bool IsTouchOnTarget(TouchPoint touch) {
			if (touch == null) return false;
			return IsTouchOnTarget(touch, touch.Target);
		}
	}
}
