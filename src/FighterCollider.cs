/*
 * Handles this object's contacts: controller hits push non-kinematic rigidbodies horizontally, and
 * trigger entries move this object's capsule out along the other collider's right axis.
 */
using UnityEngine;
using BoxingRules;

public class FighterCollider : MonoBehaviour {

	public float pushForce;


	void Start () {
				
	}
	
	void OnControllerColliderHit(ControllerColliderHit hit) {
		Rigidbody rigidBody = hit.collider.attachedRigidbody;		
		
		if (rigidBody == null || rigidBody.isKinematic)
			return;
		
		// Hits moving steeply downward, below -0.3 in y such as landing on a body, push nothing.
		if (hit.moveDirection.y < -0.3f)
			return;
		
		Vector3 push = new Vector3 (hit.moveDirection.x, 0, hit.moveDirection.z);
			
		rigidBody.velocity = push * pushForce;
	}

	void OnTriggerEnter(Collider other)
	{
		if (enabled == false)
			return;
		
		// should not self detect collisions
		if(other.gameObject == this.gameObject)
			return;

		CapsuleCollider someCollider = GetComponent<CapsuleCollider>();

		Vector3 dirToOther = other.bounds.center - someCollider.transform.position;
		float dot = Vector3.Dot(other.transform.right, dirToOther);

		// Moves by radius minus the offset projected on the other's right axis; with radius 0.5
		// and dot 0.2 the capsule shifts 0.3 along that axis.
		Vector3 dirOut = other.transform.right * (someCollider.radius - dot);
		
		someCollider.transform.position += dirOut;
	}
}
