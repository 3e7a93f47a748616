/*
 * Fades a covering UISprite's alpha along an animation curve. EnterScene starts at 1 and fades
 * toward finalAlpha, and Start runs it to reveal the scene. ExitScene starts at 0 and fades toward
 * finalAlpha. In Update, FadeOut handles entering and FadeIn handles exiting. IsFading is true
 * while either fade is running.
 */
using UnityEngine;

public class SceneFader : MonoBehaviour {

	public float fadeToClearTime;
	public float fadeToBlackTime;
	
	public AnimationCurve curve;
		
	public UISprite widget;
	
	bool enterScene;
	bool exitScene;
	
	float fadeTime;
	float fadingTime;
	float finalAlpha;
	
	void Start(){
		EnterScene();
	}
	
	void OnDisable(){
		GetComponent<UIPanel>().enabled	= false;
	}
	public bool IsFading{
		get{
			return enabled && (enterScene || exitScene);
		}
	}
	
	/// <summary>
	/// A time of 0 or less falls back to the inspector value fadeToClearTime; ExitScene does the
	/// same with fadeToBlackTime.
	/// </summary>
	public void EnterScene(float fadeInTime = 0, float alphaTarget = 0){
		enabled			= true;
		enterScene 		= true;
		exitScene		= false;
		GetComponent<UIPanel>().enabled = true;
		widget.alpha	= 1;
		fadeTime 		= 0;
		finalAlpha		= alphaTarget;
		if(fadeInTime > 0){
			fadingTime = fadeInTime;
		}else{
			fadingTime = fadeToClearTime;
		}
	}
	
	public void ExitScene(float fadeOutTime = 0, float alphaTarget = 1){
		enabled			= true;
		exitScene		= true;
		enterScene		= false;
		GetComponent<UIPanel>().enabled = true;
		widget.alpha	= 0;
		fadeTime		= 0;
		finalAlpha		= alphaTarget;
		if(fadeOutTime > 0){
			fadingTime = fadeOutTime;
		}else{
			fadingTime = fadeToBlackTime;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(enterScene){
			FadeOut();	
		}else if(exitScene){
			FadeIn();
		}
	}
	
	void FadeToClear(){
		// Example: with fadingTime 2 after 1 second, the curve is sampled at 0.5. A linear curve
		// gives 0.5, so alpha is Lerp(1, 0, 0.5) = 0.5.
		float t  		= curve.Evaluate(fadeTime / fadingTime);
		widget.alpha	= Mathf.Lerp(1, finalAlpha, t);
	}
	
	void FadeToBlack(){
		float t			= curve.Evaluate(fadeTime / fadingTime);
		widget.alpha	= Mathf.Lerp(0, finalAlpha, t);
	}
	
	void FadeOut(){
		fadeTime += Time.deltaTime;
		FadeToClear();
		// Entering ends within 0.05 of the target and turns the panel off. Exiting ends the same
		// way but leaves the panel on, so the screen stays covered.
		if(widget.alpha <= finalAlpha + 0.05f){
			enterScene	= false;
			GetComponent<UIPanel>().enabled = false;
		}
	}
	
	void FadeIn(){
		fadeTime += Time.deltaTime;
		FadeToBlack();
		if(widget.alpha >= finalAlpha -0.05f){
			exitScene	= false;
		}
	}
}
