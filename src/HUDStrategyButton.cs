/*
 * Drives one HUD button that switches its background, icon, frame and energy gauge between a ready
 * look and a waiting look, and reports presses through onPressed. Sprites are found in the
 * background's atlas under the GameObject's name plus a suffix, so the atlas must contain matching
 * entries. Look changes are deferred: SetState only records wantedState, and Update applies it
 * only while the button is not held. OnPress receives true on press and false on release, changes
 * the look at once, and forwards the event.
 */
using UnityEngine;
using System;

public class HUDStrategyButton : MonoBehaviour {

	public const int STATE_READY	=0;
	public const int STATE_WAITING	=1;
	
	public Action<bool> onPressed;
	
	public UISprite targetBG;
	
	/// <summary>
	/// The target icon. This icon can be UISprite or a UITexture
	/// </summary>
	public UISprite targetIcon;

	public UISprite targetFrame;
	
	public Color pressedColor;
		
	public HUDStrategyEnergy energy;
	
	private UIAtlas.Sprite waitingBG;
	private UIAtlas.Sprite normalBG;
	
	private UIAtlas.Sprite normalIcon;
	private UIAtlas.Sprite waitingIcon;
		
	/// <summary>
	/// state is the look currently shown; wantedState is the look most recently requested.
	/// </summary>
	private int state;
	private int wantedState;
	
	private bool _pressed;
	// Use this for initialization
	void Start () {
		// For a button named X, the lookups are X_Waiting, X_Ready, X_Icon and X_Icon_Waiting.
		// Only the waiting icon is allowed to be missing.
		waitingBG = targetBG.atlas.GetSprite(name + "_Waiting");
		normalBG = targetBG.atlas.GetSprite(name + "_Ready");

		normalIcon = targetBG.atlas.GetSprite(name + "_Icon");
		waitingIcon = targetBG.atlas.GetSprite(name + "_Icon_Waiting");

		
		// Start marks the button as ready without applying any sprites, so the art set up in the
		// scene is taken to be the ready look.
		state = STATE_READY;
		wantedState = STATE_READY;
		
		_pressed = false;		
	}
	
	void OnEnable(){
		_pressed = false;	
	}
	
	public void SetState(int s){
		wantedState = s;
	}
	
	void SetReady(){
		// The early return stops the sprites and colours from being reapplied on every call.
		if(state == STATE_READY){return;}
		
		if(targetBG != null){
			targetBG.spriteName = normalBG.name;
			targetBG.MakePixelPerfect();
		}
		
		if(targetIcon != null){
			targetIcon.spriteName = normalIcon.name;
			targetIcon.color = Color.white;
			targetIcon.alpha = 1;
		}
		
		if(targetFrame != null){
			targetFrame.color = Color.white;
			targetFrame.alpha = 1;
		}
		energy.SetAlpha(1);
		
		state = STATE_READY;
	}
	
	void SetWaiting(){
		if(state == STATE_WAITING){return;}
		
		if(targetBG != null){
			targetBG.spriteName = waitingBG.name;
			targetBG.MakePixelPerfect();
		}
		
		if(targetIcon != null){
			if(waitingIcon != null){
				targetIcon.spriteName = waitingIcon.name;
			}else{
				// When there is no waiting icon sprite, the normal icon is dimmed to
				// half-transparent gray instead.
				targetIcon.color = Color.gray;
				targetIcon.alpha = 0.5f;
			}
		}
		
		if(targetFrame != null){
			targetFrame.color = Color.gray;
			targetFrame.alpha = 0.5f;
		}

		state = STATE_WAITING;
		energy.SetAlpha(0.5f);
	}
	
	void Update(){
		// Look changes are held off while the button is pressed so the art does not switch under
		// the finger. Copying state back into wantedState turns any value other than the two
		// constants into no change.
		if(!_pressed && wantedState != state){
			if(wantedState == STATE_READY){
				SetReady();
			}else if(wantedState == STATE_WAITING){
				SetWaiting();				
			}
			
			wantedState = state;
		}
	}
	
	void OnPress(bool pressed){
		SetPressed(pressed);
		
		// A press is forwarded only when the button is ready, but a release is always forwarded.
		// This lets a receiver that saw a press also see its release.
		if(wantedState == STATE_READY || !pressed){
			if(onPressed != null){ onPressed(pressed); }
		}
	}
	
	void SetPressed(bool pressed){
		_pressed = pressed;
		if(pressed){
			if(targetBG != null){
				targetBG.spriteName	= waitingBG.name;
			}
			
			if(targetIcon != null){
				if(waitingIcon != null){
					targetIcon.spriteName = waitingIcon.name;
				}else{
					targetIcon.color = pressedColor;	
				}
			}
		}else{
			// On release, the ready art is restored directly without changing state. A waiting
			// button goes through SetWaiting, which does nothing if state is already waiting.
			if(wantedState == STATE_READY){
				if(targetBG != null){
					targetBG.spriteName	= normalBG.name;
				}
				if(targetIcon != null){
					targetIcon.spriteName = normalIcon.name;
					targetIcon.color = Color.white;
				}
			}else{
				SetWaiting();	
			}
		}
	}
}
