/*
 * Keeps particles on one side of an infinite plane through the transformed m_Center, whose normal
 * is the transform axis chosen by m_Direction.
 */
using UnityEngine;

[AddComponentMenu("Dynamic Bone/Dynamic Bone Plane Collider")]
public class DynamicBonePlaneCollider : DynamicBoneColliderBase {
	private Plane m_Plane;

	private void OnValidate() {
	}

	public override void Prepare() {
		Vector3 n = Vector3.up;
		switch (m_Direction) {
			case Direction.X: n = transform.right; break;
			case Direction.Y: n = transform.up; break;
			case Direction.Z: n = transform.forward; break;
		}
		Vector3 p = transform.TransformPoint(m_Center);
		m_Plane.SetNormalAndPosition(n, p);
	}

	public override bool Collide(ref Vector3 particlePosition, float particleRadius) {
		// d is signed and positive on the side the normal points to. Subtracting normal × d drops
		// the particle straight onto the plane; for example, d = -0.2 moves it 0.2 along the
		// normal.
		float d = m_Plane.GetDistanceToPoint(particlePosition);
		if (m_Bound == Bound.Outside) {
			if (d < 0.0f) {
				particlePosition -= m_Plane.normal * d;
				return true;
			}
		} else {
			if (d > 0.0f) {
				particlePosition -= m_Plane.normal * d;
				return true;
			}
		}
		return false;
	}

	private void OnDrawGizmosSelected() {
		if (!enabled)
			return;
		Prepare();  // set m_Plane
		if (m_Bound == Bound.Outside) {
			Gizmos.color = Color.yellow;
		} else {
			Gizmos.color = Color.magenta;
		}
		Vector3 c = transform.TransformPoint(m_Center);
		Gizmos.DrawLine(c, c + m_Plane.normal);
	}
}
