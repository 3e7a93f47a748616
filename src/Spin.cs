using UnityEngine;

/// <summary>
/// Rotate the transform.
/// </summary>

[AddComponentMenu("NGUI/Examples/Spin")]
public class Spin : MonoBehaviour
{
	public Vector3 rotationsPerSecond = new Vector3(0f, 0.1f, 0f);

	Rigidbody mRb;
	Transform mTrans;

	void Start ()
	{
		mTrans = transform;
		mRb = GetComponent<Rigidbody>();
	}

	void Update () { if (mRb == null) ApplyDelta(Time.deltaTime); }
	void FixedUpdate () { if (mRb != null) ApplyDelta(Time.deltaTime); }

	public void ApplyDelta (float delta)
	{
		// Turns are converted to degrees, for example 0.1 × 360 × 0.02 s = 0.72 degrees.
		delta *= 360f;
		Quaternion q = Quaternion.Euler(rotationsPerSecond * delta);
		if (mRb == null) mTrans.rotation = mTrans.rotation * q;
		else mRb.MoveRotation(mRb.rotation * q);
	}
}
