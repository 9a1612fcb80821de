using UnityEngine;

// The base the Dynamic Bone colliders share: which axis and side they keep particles on.
public class DynamicBoneColliderBase : MonoBehaviour {
	public enum Direction {
		X, Y, Z
	}

	public enum Bound {
		Outside,
		Inside
	}

	public Direction m_Direction = Direction.Y;
	public Vector3 m_Center = Vector3.zero;
	public Bound m_Bound = Bound.Outside;

	public virtual void Prepare() {
	}

	// Moves the particle out of the collider; true when it was moved.
	public virtual bool Collide(ref Vector3 particlePosition, float particleRadius) {
		return false;
	}
}
