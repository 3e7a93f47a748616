/*
 * Training bag that reacts when an attack lands on it. OnHit plays a random clip from hitClips, if
 * there are any, at hitVolume. It then sets the child Animator's direction, breaking and hit
 * parameters and plays a particle burst at a per-attack offset. SetConfiguration chooses whether
 * later hits use the breaking variant and clears wasHit.
 */
using UnityEngine;

public class BoxingBag : HitReceiver
{
    bool wasHit;
    public AudioClip[] hitClips;
    public ParticleSystem hitParticles;
    /// <summary>
    /// Indexed by the integer value of the AttackID, so it needs an entry for every attack value
    /// that can reach PlayHitAnim.
    /// </summary>
    public Vector3[] hitOffsets;
    public float breakVolume = 2f;
    public float hitVolume = 1f;
    AudioClip punchClip;
    Vector3 punchForce;
    public bool WasHit
    {
        get
        {
            return wasHit;
        }
    }
    bool isBreaking;
    private Animator animator;

    // Use this for initialization
    void Start()
    {
        wasHit = false;
        // Searched in children, so the Animator may sit on a child object; PlayHitAnim needs it
        // found before the first hit.
        animator = GetComponentInChildren<Animator>();
    }

    public void SetConfiguration(bool breaking)
    {
        isBreaking = breaking;
        wasHit = false;
    }

    public override void OnHit(AttackID attackID)
    {
        if (hitClips != null && hitClips.Length > 0)
        {
            GetComponent<AudioSource>().PlayOneShot(RandomUtils.sample(hitClips), hitVolume);
        }
        PlayHitAnim(attackID);
    }

    public void PlayHitAnim(AttackID currentAttack)
    {
        // Maps the attack to a side: left swings set -1, right swings +1, and smashes, thrusts and
        // any other attack set 0.
        switch (currentAttack)
        {
            case AttackID.SWORD_SMASH:
                animator.SetInteger("direction", 0);
                break;
            case AttackID.SWORD_SWING_HIGH_LEFT:
                animator.SetInteger("direction", -1);
                break;
            case AttackID.SWORD_SWING_HIGH_RIGHT:
                animator.SetInteger("direction", +1);
                break;
            case AttackID.SWORD_SWING_LOW_LEFT:
                animator.SetInteger("direction", -1);
                break;
            case AttackID.SWORD_SWING_LOW_RIGHT:
                animator.SetInteger("direction", +1);
                break;
            case AttackID.SWORD_THRUST_HIGH:
                animator.SetInteger("direction", 0);
                break;
            case AttackID.SWORD_THRUST_MID:
                animator.SetInteger("direction", 0);
                break;
            default:
                animator.SetInteger("direction", 0);
                break;
        }
        animator.SetBool("breaking", isBreaking);
        animator.SetTrigger("hit");
        // Moves the particle system to this attack's offset before playing, so the burst appears
        // where that attack strikes.
        hitParticles.transform.localPosition = hitOffsets[(int)currentAttack];
        hitParticles.Play();
    }
}
