/*
 * Plays the pre-fight intro as a chain of camera path animations. Both fighters enter the ring,
 * and each one warms up when the camera path named after them is reached. The component listens to
 * a static animation-finished event and follows each animator's nextAnimation link. When the chain
 * ends, it stops every path and sends OnIntroCompleted to its own GameObject. Play starts the
 * chain and Stop cancels it.
 */
using UnityEngine;
using BoxingRules;

public class CombatIntro : MonoBehaviour
{
    public float shadowDistance = 12.0f;
    public Transform player_target;
    public Transform opponent_target;
    public CameraPathBezierAnimator pathAnimatorIntro1;
    public CameraPathBezierAnimator pathAnimatorIntro2;
    public CameraPathBezierAnimator pathAnimatorClosePlayer;
    public CameraPathBezierAnimator pathAnimatorCloseOpponent;

    public FighterController player;
    public FighterController opponent;
    public CameraManager cameraManager;

    private CameraPathBezierAnimator currentAnimator;


    void Start()
    {
        // The event is static, so it is subscribed here and removed in OnDestroy; this keeps a
        // destroyed intro from being called.
        CameraPathEvent.animatonFinished += OnAnimationCompleted;
    }

    void OnDestroy()
    {
        CameraPathEvent.animatonFinished -= OnAnimationCompleted;
    }

    void OnAnimationCompleted()
    {
        // Every finished path animation raises this event. The null and enabled checks ignore any
        // event that arrives after Stop or while the component is disabled.
        if (currentAnimator != null && enabled == true)
        {
            if (currentAnimator.nextAnimation != null)
            {
                currentAnimator = currentAnimator.nextAnimation;
                if (currentAnimator.name == "ClosePlayer")
                    player.Warmup();
                else if (currentAnimator.name == "CloseOpponent")
                    opponent.Warmup();
            }
            else
            {
                Stop();
                SendMessage("OnIntroCompleted");
            }
        }
    }

    public void Play()
    {
        pathAnimatorClosePlayer.Stop();
        pathAnimatorCloseOpponent.Stop();
        pathAnimatorIntro1.Play();

        currentAnimator = pathAnimatorIntro1;
        cameraManager.ActivateCamera("Intro");
        player.EnterRing();
        opponent.EnterRing();

        QualitySettings.shadowDistance = shadowDistance;
        QualitySettings.shadowProjection = ShadowProjection.CloseFit;

        // This is needed because OnAnimationCompleted ignores events unless the component is
        // enabled.
        enabled = true;
    }

    public void Test_CloseOpponent()
    {
        // Stop clears currentAnimator, so these test paths play without advancing the chain or
        // completing the intro.
        Stop();
        opponent.Warmup();
        pathAnimatorCloseOpponent.Play();
    }


    public void Test_ClosePlayer()
    {
        Stop();
        player.Warmup();
        pathAnimatorClosePlayer.Play();
    }

    public void Test_IntroPath()
    {
        Stop();
        player.EnterRing();
        opponent.EnterRing();

        cameraManager.ActivateCamera("Intro");
        pathAnimatorIntro1.Play();
    }

    public void Stop()
    {
        if (currentAnimator != null)
        {
            currentAnimator.Stop();
            currentAnimator = null;
        }
        pathAnimatorIntro1.Stop();
        pathAnimatorIntro2.Stop();
        pathAnimatorClosePlayer.Stop();
        pathAnimatorCloseOpponent.Stop();

    }
}
