using UnityEngine;

[AddComponentMenu("Camera-Control/Smooth Follow")]
public class smoothFollow : MonoBehaviour {

	public Transform target;
	public float distance = 10.0f;
	public float height = 5.0f;
	public float heightDamping = 2.0f;
	public float rotationDamping = 3.0f;

	void LateUpdate () {
		// Early out if we don't have a target
		if (!target) return;

		// Calculate the current rotation angles
		float wantedRotationAngle = target.eulerAngles.y;
		// Only yaw and height are damped; the distance on the x-z plane is set exactly every
		// frame.
		float wantedHeight = target.position.y + height;
		
		// LerpAngle takes the short way round, so going from 350° to 10° passes through 0°.
		float currentRotationAngle = transform.eulerAngles.y;
		// damping * deltaTime is a per-frame fraction; at rotationDamping 3 and 60 fps, each frame
		// closes 5% of the gap.
		float currentHeight = transform.position.y;
		
		// Damp the rotation around the y-axis
		currentRotationAngle = Mathf.LerpAngle (currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);

		// Damp the height
		currentHeight = Mathf.Lerp (currentHeight, wantedHeight, heightDamping * Time.deltaTime);

		// Convert the angle into a rotation
		var currentRotation = Quaternion.Euler (0, currentRotationAngle, 0);
		
		// Set the position of the camera on the x-z plane to:
		// distance meters behind the target
		transform.position = target.position;
		// The offset is flat, distance units behind the damped yaw, so the target's pitch never
		// tilts it.
		transform.position -= currentRotation * Vector3.forward * distance;

		// Set the height of the camera
		transform.position = new Vector3(transform.position.x,currentHeight,transform.position.z);
		
		// Always look at the target
		transform.LookAt (target);
	}
}
