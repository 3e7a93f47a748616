/*
 * Writes a log message when Unity reports a 2D trigger entry, a 3D trigger entry or a particle
 * collision on this object.
 */
using UnityEngine;

public class BloodTaint : MonoBehaviour {
	
	
		
	// Use this for initialization
	void Start () {
		
	}
	
	void OnTriggerEnter2D(Collider2D other){
		
		Debug.Log("OnTriggerEnter2D");
	}
	
	void OnTriggerEnter(Collider other){
		Debug.Log("OnTriggerEnter");
	}
	
	void OnParticleCollision(GameObject other){
		Debug.Log("OnParticleCollision");
	}
}
