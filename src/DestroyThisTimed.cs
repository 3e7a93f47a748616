using UnityEngine;

/// <summary>
/// Destroys its GameObject destroyTime seconds after Start.
/// </summary>
public class DestroyThisTimed : MonoBehaviour {



	public float destroyTime = 3;
	// Use this for initialization
	void Start () {
		Destroy(this.gameObject, destroyTime);
	}
	
}
