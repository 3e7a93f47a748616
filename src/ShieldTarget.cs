/*
 * A shield that receives hits: it plays a random hit clip if any are set and fires the "hit"
 * trigger. It can be moved to a world position and reset to the local position captured in Start.
 */
using UnityEngine;

public class ShieldTarget : HitReceiver {
	
	private Animator animator;
	public AudioClip[] hitClips;
	
	public bool resetOnHit = true;
	public Vector3 startPosition = Vector3.zero;
	public float hitVolume = 1f;

	public void Start()
	{
		startPosition = transform.localPosition;
		animator = GetComponent<Animator>();
	}

	public override void OnHit(AttackID attackId)
	{
		if(hitClips != null && hitClips.Length > 0)
		{
			AudioClip clip = RandomUtils.sample(hitClips);
			GetComponent<AudioSource>().PlayOneShot(clip, hitVolume);
		}

		animator.SetTrigger("hit");
	}
	
	public void SetNewConfiguration(Vector3 pos)
	{		
		transform.position = pos;
	}
	
	public void ResetPosition()
	{
		transform.localPosition = startPosition;
	}

}
