using UnityEngine;

namespace TouchScript.Utils {
	/// <summary>
	/// Contains some utility methods for transform manipulation.
	/// </summary>
	internal static class TransformUtils {
		/// <summary>
		/// Converts a global point to a local point using the given transform.
		/// </summary>
		/// <param name="transform">The transform.</param>
		/// <param name="global">The global point.</param>
		/// <returns>Local point.</returns>
		public static Vector3 GlobalToLocalPosition(Transform transform, Vector3 global) {
			if (transform.parent == null) return global;
			return transform.parent.InverseTransformPoint(global);
		}

		/// <summary>
		/// Converts a global direction to a local direction using the given transform.
		/// </summary>
		/// <param name="transform">The transform.</param>
		/// <param name="global">The global direction.</param>
		/// <returns>Local direction.</returns>
		public static Vector3 GlobalToLocalDirection(Transform transform, Vector3 global) {
			if (transform.parent == null) return global;
			return transform.parent.InverseTransformDirection(global);
		}
		
		/// <summary>
		/// Converts a global vector to a local vector using the given transform.
		/// </summary>
		/// <param name="transform">The transform.</param>
		/// <param name="global">The global vector.</param>
		/// <returns>Local vector.</returns>
		public static Vector3 GlobalToLocalVector(Transform transform, Vector3 global) {
			var parent = transform.parent;
			if (parent == null) return global;
			
			var localScale = parent.localScale;
			var vector = GlobalToLocalVector(parent, global);
			vector = Quaternion.Inverse(parent.localRotation)*vector;

			vector.x = Mathf.Approximately(localScale.x, 0f) ? 0f : vector.x/localScale.x;
			vector.y = Mathf.Approximately(localScale.y, 0f) ? 0f : vector.y/localScale.y;
			vector.z = Mathf.Approximately(localScale.z, 0f) ? 0f : vector.z/localScale.z;

			return vector;
		}
	}
}
