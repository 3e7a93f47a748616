/*
 * Plays fighter voice and sword sounds, each call picking a random clip from arrays held in two
 * asset types. Start splits the object's AudioSource components into voice, collision and attack
 * channels. SelectMaleSet or SelectFemaleSet must run before the voice methods, which read the
 * chosen set.
 */
using System;
using UnityEngine;


[CreateAssetMenu]
public class GladiatorFx : ScriptableObject
{
	public AudioClip[] attacks;		// attack effort
	public AudioClip[] ko;			// character ko effort
	public AudioClip[] reactions;	// character react (hit) effort
}

[CreateAssetMenu]
public class SwordFx : ScriptableObject
{
	public AudioClip[] woodInpacts;
	public AudioClip[] metalInpacts;
	public AudioClip[] swingsSmall;
	public AudioClip[] swingsNormal;
	public AudioClip[] swingsLarge;
	public AudioClip[] clash;		// weapons collision
}

public class GladiatorAudio : MonoBehaviour
{
	/// <summary>
	/// Only one of these sets is active at a time, copied into fxData by the Select methods.
	/// </summary>
	[SerializeField] GladiatorFx maleData;
	[SerializeField] GladiatorFx femaleData;
	[SerializeField] SwordFx swordFx;
	
	// channels
	AudioSource voice;
	AudioSource collision;
	AudioSource attacks;
	
	GladiatorFx fxData;
	
	void Start()
	{
		AudioSource[] sources = GetComponents<AudioSource>();
		// With three or more sources the first three become separate channels; otherwise every
		// channel shares the first source.
		if(sources.Length > 2)
		{
			voice = sources[0];
			collision = sources[1];
			attacks = sources[2];
		}
		else
		{
			voice = sources[0];
			collision = sources[0];
			attacks = sources[0];
		}
	}
	
	public void SelectMaleSet()
	{
		fxData = maleData;
	}
	
	public void SelectFemaleSet()
	{
		fxData = femaleData;
	}

	/// <summary>
	/// Voice methods skip playback when the chosen clip array is null or empty or when no voice
	/// channel was set.
	/// </summary>
	public void PlayAttackFx()
	{
		if(voice == null || fxData.attacks == null || fxData.attacks.Length == 0)
			return;
		
		voice.PlayOneShot(fxData.attacks[UnityEngine.Random.Range(0, fxData.attacks.Length)]);
	}
	
	public void PlayHitFx()
	{
		if(voice == null || fxData.reactions == null || fxData.reactions.Length == 0)
			return;
		
		voice.PlayOneShot(fxData.reactions[UnityEngine.Random.Range(0, fxData.reactions.Length)]);
	}
	
	public void PlayKoHitFx()
	{
		if(voice == null || fxData.ko == null || fxData.ko.Length == 0)
			return;
		
		voice.PlayOneShot(fxData.ko[UnityEngine.Random.Range(0, fxData.ko.Length)], 1.0f);
	}
	
	/// <summary>
	/// Small and Normal have their own swing arrays; every other size plays from swingsLarge.
	/// </summary>
	public void PlaySwing(ItemProperties.Dimension swordSize)
	{
		if(swordSize == ItemProperties.Dimension.Small)
		{
			AudioClip c = swordFx.swingsSmall[UnityEngine.Random.Range(0, swordFx.swingsSmall.Length)];
			attacks.PlayOneShot(c);
		}
		else if(swordSize == ItemProperties.Dimension.Normal)
		{
			AudioClip c = swordFx.swingsNormal[UnityEngine.Random.Range(0, swordFx.swingsNormal.Length)];
			attacks.PlayOneShot(c);			
		}
		else
		{
			AudioClip c = swordFx.swingsLarge[UnityEngine.Random.Range(0, swordFx.swingsLarge.Length)];
			attacks.PlayOneShot(c);			
		}
	}
	
	/// <summary>
	/// Attack impact on opponent shield
	/// </summary>
	/// <param name="shieldMat">
	/// A <see cref="ItemProperties.PropMaterial"/>
	/// </param>
	public void PlayImpact(ItemProperties.PropMaterial shieldMat)
	{
		// Wood shields play wood impacts; every other material plays a metal impact, on the
		// collision channel.
		if(shieldMat == ItemProperties.PropMaterial.Wood)
		{
			AudioClip c = swordFx.woodInpacts[UnityEngine.Random.Range(0, swordFx.woodInpacts.Length)];
			collision.PlayOneShot(c);
		}
		else
		{
			AudioClip c = swordFx.metalInpacts[UnityEngine.Random.Range(0, swordFx.metalInpacts.Length)];
			collision.PlayOneShot(c);			
		}
	}
	
	/// <summary>
	/// Clash sounds share the collision channel with impacts and are skipped when the clash array
	/// is null or empty.
	/// </summary>
	public void PlayClash()
	{
		if(collision == null || swordFx.clash == null || swordFx.clash.Length == 0)
			return;
		
		collision.PlayOneShot(swordFx.clash[UnityEngine.Random.Range(0, swordFx.clash.Length)]);
	}
}
