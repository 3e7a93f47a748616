/*
 * Detects weapon hits by sweeping rays: each physics step it places nCast points along the
 * weapon's forward axis, then casts a ray from each point's previous position to its current one.
 * The first collider hit whose transform isn't the weapon's own is passed to hitEventReceiver, and
 * the component can disable itself after that. Point spacing comes from the mesh length measured
 * when the component is enabled.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class Weapon : MonoBehaviour {
	public LayerMask layerMask;
	public int nCast;
	public float rayLineDist;
	public float gizmoSize;
	public float minRayCastExtent;
	public float size;
	public float startOffset;

	public RuntimeAnimatorController controller;

	public Action<Collider> hitEventReceiver = null;

	Vector3[] prevPos;
	Vector3[] rayPoints;
	Vector3[] gizmos;
	MountHandle handle;
	
	public bool disableAfterCollision = true;

	void Awake() {
		CreatePoints();
	}

	void Start () {
		SetupAxisExtents();
	}

	/// <summary>
	/// Re-enabling reseeds the current points, so the first sweep after a hit doesn't start from
	/// stale positions.
	/// </summary>
	void OnEnable() {
		SetupAxisExtents();
	}

	void FixedUpdate() {
		UpdateTrace ();
		TestCollision ();
	}

	Vector3 GetForwardAxis() {
		// InverseTransformDirection of transform.forward is local Z, so this returns the handle's
		// rotation applied to local Z, expressed in world space.
		Vector3 tmp = handle.rotation * transform.InverseTransformDirection(transform.forward); 
		return transform.TransformDirection(tmp);
	}

	Vector3 GetUpAxis() {
		Vector3 tmp = handle.rotation * transform.rotation * transform.up; 
		return transform.TransformDirection(tmp);
	}

	void SetupAxisExtents () {
		handle = GetComponent<MountHandle>();
		if(handle == null) {
			return;
		}

		MeshFilter mFilter;
		if(transform.childCount > 0) {
			mFilter = transform.GetChild(0).GetComponent<MeshFilter>();
		} else {
			mFilter = GetComponent<MeshFilter>();
		}

		if(mFilter != null) {
			Bounds b = mFilter.sharedMesh.bounds;
			Vector3 extents = b.extents;
			Vector3 center = b.max;
			Vector3 localMax = mFilter.transform.TransformVector(b.max);
			Vector3 localMin = mFilter.transform.TransformVector(b.min);
			Vector3 localSize = localMax - localMin;
			// size is the mesh's extent along the forward axis, taken as a positive length.
			size = Mathf.Abs(Vector3.Dot(localSize, GetForwardAxis()));
		}

		if(nCast != prevPos.Length) {
			CreatePoints ();
		}
		UpdateRayPoints (rayPoints);
	}

	public void CreatePoints() {
		prevPos = new Vector3[nCast];
		rayPoints = new Vector3[nCast];
		gizmos = new Vector3[nCast];
	}

	public void UpdateTrace () {
		for (int i = 0; i < prevPos.Length; i++) {
			prevPos [i] = rayPoints [i];
		}
		
		UpdateRayPoints (rayPoints);
	}

	public void UpdateRayPoints (Vector3[] points) {
		Rigidbody rb = GetComponent<Rigidbody> ();
		Vector3 axis = GetForwardAxis();
		
		Vector3 min = rb.position + axis * (startOffset);
		// Example: size 1.2 and rayLineDist 0.25 space the points 0.3 apart, starting startOffset
		// along the axis from the rigidbody.
		Vector3 vOff = axis * size * rayLineDist;
		for (int i = 0; i < nCast; i++) {
			points [i] = min;
			//spread points along forward vector
			min += vOff;
		}
	}

	public bool TestCollision ()
	{
		{
			RaycastHit hit;
			for (int i = 0; i < nCast; i++) {
				Vector3 tmp = rayPoints [i] - prevPos [i];
				// minRayCastExtent lengthens each ray, so points that barely moved still test a
				// short segment.
				float d = tmp.magnitude + minRayCastExtent;
				if (Physics.Raycast (prevPos [i], tmp, out hit, d, (int)layerMask)) {
					Transform t = hit.collider.transform;
					if (t != transform) {
						if(hitEventReceiver != null) {
							hitEventReceiver(hit.collider);
						}
						if(disableAfterCollision) {
							enabled = false;
						}
						return true;
					}
				}
			}
		}
		return false;
	}

	void OnDrawGizmos () {
		if (enabled && prevPos != null && prevPos.Length > 0) {
			// Writes into gizmos rather than rayPoints, so drawing doesn't change the trace.
			UpdateRayPoints (gizmos);
			Vector3 huge = GetUpAxis () * minRayCastExtent;
		
			for (int i = 0; i < gizmos.Length; i++) {
				Vector3 a = gizmos [i];
				Gizmos.DrawCube (rayPoints [i], new Vector3 (gizmoSize, gizmoSize, gizmoSize));
					Gizmos.color = Color.red;
					Gizmos.DrawCube (rayPoints [i], new Vector3 (gizmoSize, gizmoSize, gizmoSize));

					Gizmos.color = Color.blue;
					Gizmos.DrawLine (rayPoints [i], a);
					Gizmos.DrawLine (a, a - huge);
				
			}
		}
	}
}
