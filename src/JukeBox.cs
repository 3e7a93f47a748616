/*
 * Plays background music from the object's AudioSource and fades or ducks it. AudioEffect keeps
 * one fade setting and steps the volume linearly each frame when JukeBox.Update calls Do.
 * Fade-ins, fade-outs and jingles all go through it. A jingle stops the fade, drops the music to
 * 0.1, waits for the clip to end, then fades back to full volume.
 */
using UnityEngine;
using System.Collections;

class AudioEffect
{
    enum Effect
    {
        FadeOut,
        FadeIn,
        None
    }

    private Effect effect;
    private float inVolume;
    private float outVolume;
    private float volumeInc;
    private bool stopOnFinished;

    public AudioEffect()
    {

    }

    public void Fadein(AudioSource audio, float startVol, float endVol, float fadeTime)
    {
        inVolume = startVol;
        outVolume = endVol;
        // This is a rate per second, so Do multiplies it by Time.deltaTime. Fading 0.1 to 1 over 1
        // second gives 0.9 per second, about 0.015 per frame at 60 fps. fadeTime must be positive.
        volumeInc = (endVol - startVol) / fadeTime;
        effect = Effect.FadeIn;
        audio.volume = inVolume;
        stopOnFinished = false;
    }

    public void Fadeout(AudioSource audio, float startVol, float endVol, float fadeTime, bool stopOnComplete)
    {
        inVolume = startVol;
        outVolume = endVol;
        volumeInc = (endVol - startVol) / fadeTime;
        effect = Effect.FadeOut;
        stopOnFinished = stopOnComplete;
        audio.volume = inVolume;
    }

    public void Do(AudioSource audio)
    {
        if (effect == Effect.None)
            return;

        if (effect == Effect.FadeIn)
        {
            audio.volume += volumeInc * Time.deltaTime;

            if (audio.volume >= outVolume)
            {
                //Final
                OnFinished(audio);
            }
        }
        else if (effect == Effect.FadeOut)
        {
            audio.volume += volumeInc * Time.deltaTime;
            if (audio.volume <= outVolume)
            {
                //Final
                OnFinished(audio);
            }
        }
    }

    public void Stop()
    {
        effect = Effect.None;
    }

    public void OnFinished(AudioSource audio)
    {
        // Snaps the volume to the end value so the last frame's overshoot is removed.
        audio.volume = outVolume;
        if (stopOnFinished)
        {
            audio.Stop();
        }
    }
}

public class JukeBox : MonoBehaviour
{
    public float musicFadeoutSec = 1;
    public AudioClip jingleWin;
    public AudioClip jingleLose;

    AudioEffect effect;
    AudioSource music;
    /// <summary>
    /// Set by the latest Awake, so Get returns null before any JukeBox has woken.
    /// </summary>
    static JukeBox _instance;

    void Awake()
    {
        effect = new AudioEffect();
        _instance = this;
    }

    void Start()
    {
        music = GetComponent<AudioSource>();
        music.Play();
    }

    public static JukeBox Get()
    {
        return _instance;
    }

    public void StopAll()
    {
        // StopAll, FadeOutMusic, FadeInMusic and PlayJingle all return early while the component
        // is disabled.
        if (!this.enabled)
            return;
        
        effect.Stop();
    }

    public void Update()
    {
        effect.Do(music);
    }

    public void FadeOutMusic(bool stopOnComplete)
    {
        if (!this.enabled)
            return;

        effect.Fadeout(music, music.volume, 0, musicFadeoutSec, stopOnComplete);
    }

    public void FadeInMusic()
    {
        if (!this.enabled)
            return;

        effect.Fadein(music, music.volume, 1, musicFadeoutSec);
    }

    public void PlayJingle(bool win)
    {
        if (!this.enabled)
            return;

        StartCoroutine(Jingle(win ? jingleWin : jingleLose));

    }

    IEnumerator Jingle(AudioClip jingleClip)
    {
        effect.Stop();
        music.volume = 0.1f;
        AudioSource source = NGUITools.PlaySound(jingleClip);

        // Polls once per frame until the jingle's source stops playing.
        while (source.isPlaying)
            yield return null;

        FadeInMusic();
    }
}
