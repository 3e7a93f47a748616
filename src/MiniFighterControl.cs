/*
 * Hosts a swappable fighter model and plays its attacks against a target. SetFighter parents the
 * model under this object, gives it animController and registers this object for its animation
 * events. ThrowPunchToTarget sets the animator parameters. The model's start-frame and hit-frame
 * events call back here to play swing audio, drive the weapon trail and pass the attack to the
 * target's HitReceiver. LateUpdate turns this object toward the target on the horizontal plane.
 */
using UnityEngine;

public class MiniFighterControl : MonoBehaviour, FighterAnimEventDelegate
{
    public Transform target;
    public Transform matchingTargetMid, matchingTargetHi;
    public RuntimeAnimatorController animController;
    public float rotationSpeed = 6.0f;
    public bool autoRotate = true;
    public float targetTime;
    public float deltaXRot = 0;
    GameObject fighter;
    public GladiatorAudio fx;
    Animator animator;
    ItemProperties.Dimension swordKind;
    MeleeWeaponTrail trail;

	void Awake () {
        fighter = null;
        animator = null;
	}

    void OnDestroy()
    {
        ResetFighter();
    }

    public GameObject ResetFighter()
    {
        if ( fighter != null )
        {
		    GameObject fig = fighter;
            // Stops the model and clears its controller before returning it; the method returns
            // null when no fighter is set.
            animator.Stop();
            animator.runtimeAnimatorController = null;
		    fighter.GetComponent<FighterAnimEvents>().eventDelegate = this;
		    fighter = null;
	        return fig;
	    }
        return null;
    }

    public void SetFighter(GameObject newFighter)
    {

        if ( newFighter != null )
        {
		    fighter = newFighter;
		    animator = fighter.GetComponent<Animator>();
		    animator.runtimeAnimatorController = animController;
		    fighter.GetComponent<FighterAnimEvents>().eventDelegate = this;
		    newFighter.transform.parent = transform;
		    newFighter.transform.localScale = Vector3.one;
		    newFighter.transform.localPosition = Vector3.zero;
		    newFighter.transform.localRotation = Quaternion.identity;
		    
		    GameObject weapon = newFighter.GetComponent<GladiatorAvatar>().GetItem(EquipmentClass.WEAPON);
		    trail = GetComponent<MeleeWeaponTrail>();
		    if ( trail )
		    {
		    	trail.SetTarget(weapon);
		    }
		    
		    swordKind = weapon.GetComponent<ItemProperties>().dimension;
		    // The voice set comes from the model's name: names starting with M get the male set,
		    // and all others get the female set.
		    if ( fighter.name.StartsWith("M") ) {
		        fx.SelectMaleSet();	
		    }else
		    {
		        fx.SelectFemaleSet();
		    }
		}
	}

    public void ThrowPunchToTarget(AttackID attack, Transform newTarget, float animSpeed)
    {
        fx.PlayAttackFx();
        target = newTarget;
        animator.SetFloat("attackSpeed", animSpeed);
        animator.SetInteger("attack", (int)attack);
        animator.SetTrigger("attackTrigger");
    }
    
    public void OnAttackStartFrame()
    {
    	fx.PlaySwing(swordKind);
    	if ( trail )
    	{
    		trail.Emit = true;
    	}
    }

    public void OnAttackHitFrame()
    {
        // Reads back the attack parameter set in ThrowPunchToTarget, so the receiver gets the
        // attack that was started; the target needs a HitReceiver component.
        if ( target != null ) target.GetComponent<HitReceiver>().OnHit( (AttackID)(animator.GetInteger("attack")) );
        if ( trail )
    	{
    		trail.emitTime = 0.1f;
    	}
    }
    
    public bool IsIdle 
    {
    	get{
			if (animator != null) {
				// Idle means layer 0 is in the Combat state and not mid-transition; with no
				// animator, the fighter counts as idle.
				return !animator.IsInTransition (0) && animator.GetCurrentAnimatorStateInfo (0).IsName ("Combat");
			}
    		return true;
    	}
    }

    void LateUpdate()
    {
		if ( target != null )
		{
			Vector3 view = target.transform.position - transform.position;
            view.y = 0;
            if ( view.x < 0 ) {
                // Only targets on the negative x side get the extra deltaXRot, which shifts the
                // facing direction before it is normalized.
                view.x -= deltaXRot;
            }
			view.Normalize();
			if ( autoRotate ) 
			{
				// Each frame, turns rotationSpeed times the frame time of the way toward the
				// target; at 6 and 60 fps that is 0.1 of the remaining turn per frame.
				Quaternion rot = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(view), rotationSpeed * Time.deltaTime);
				transform.rotation = rot;
			}
		}
    }
}
