/*
 * Plays announcer clips through the object's AudioSource. For a knockdown count, RefeerStartCount
 * resets the count, and RefeerCount is then called repeatedly with a running count so that each
 * whole number up to maxValue is announced once.
 */
using UnityEngine;

public class Referee : MonoBehaviour {
	
	public float koCount{ get; set;}
		
	public AudioClip roundClip;
	public AudioClip youWinClip;
	public AudioClip youLoseClip;
	public AudioClip koClip;
	public AudioClip[] counterClips;
	
	int prevCount;
	
	AudioSource audioSource;
	
	// Use this for initialization
	void Start () {
		audioSource = GetComponent<AudioSource>();
		audioSource.enabled = true;
		koCount = 0;
	}
	
	public void RoundStart(){
		audioSource.PlayOneShot(roundClip);
	}
	
	public void RoundNo(int round){
		// Round 1 plays counterClips[0].
		audioSource.PlayOneShot(counterClips[round-1]);
	}
	
	public void KO(){
		audioSource.PlayOneShot(koClip);
	}
	
	public void CountNo(int round){
		// A count of 0 plays nothing.
		if(round > 0){
			audioSource.PlayOneShot(counterClips[round-1]);
			
		}
		
	}
	
	public void YouWin(){
		audioSource.PlayOneShot(youWinClip);	
	}
	
	public void YouLose(){
		audioSource.PlayOneShot(youLoseClip);
	}
	
	public void RefeerStartCount(){
		prevCount = -1;
		koCount	= 0;
	}
	
	public void RefeerCount(float count, int maxValue){
		int trim = Mathf.FloorToInt(count);
		// Example: 0.4 floors to 0, which is above -1, so koCount becomes 0 and nothing is heard.
		// At 1.2 the count becomes 1 and counterClips[0] plays. At 1.9 the value is still 1, so
		// nothing is repeated. Values above maxValue are ignored.
		if(trim <= maxValue && trim > prevCount){
			prevCount = trim;
			koCount	= trim;
			CountNo(trim);
		}
	}
}
