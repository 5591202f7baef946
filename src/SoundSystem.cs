/*
 * Plays audio clips when game events are raised. Awake registers one listener per configured
 * effect. A raised event either plays its clip at once or, for a pooled effect, adds the clip to a
 * set that Update plays and then empties each frame. Pressing 4 and then 2 within about a second
 * switches every effect between its real and secret clip, and plays a random clip from the new set
 * as confirmation.
 */
using System.Collections.Generic;
using UnityEngine;
using HitchLib;

[RequireComponent(typeof(AudioSource))]
public class SoundSystem : MonoBehaviour
{
    [System.Serializable]
    public struct SoundEffect
    {
        public GameEvent gameEvent;
        public AudioClip realSound;
        [UnityEngine.Serialization.FormerlySerializedAs("sound")]
        public AudioClip secretSound;
        public bool poolEffect;
    }

    public SoundEffect[] soundEffects;

    private AudioSource audioSource;
    
    /// <summary>
    /// Because this is a set, several raises of the same pooled clip before the next Update play it
    /// only once.
    /// </summary>
    private HashSet<AudioClip> pooledSounds = new HashSet<AudioClip>();

    /// <summary>
    /// Each event is paired with its listener, so OnDestroy can unregister exactly the objects
    /// Awake registered.
    /// </summary>
    private List<(GameEvent, MethodEvent)> listeners = new List<(GameEvent, MethodEvent)>();

    private float codeCooldown;
    private bool specialMode;
    
    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        foreach (SoundEffect sfx in soundEffects)
        {
            // The lambda captures this iteration's own copy of sfx, but it reads specialMode when
            // the event is raised, so a mode switch also changes listeners that are already
            // registered.
            MethodEvent listener = new MethodEvent(() =>
            {
                if (sfx.poolEffect)
                {
                    if (specialMode)
                    {
                        if (sfx.secretSound != null)
                        {
                            pooledSounds.Add(sfx.secretSound);
                        }
                    }
                    else
                    {
                        if (sfx.realSound != null)
                        {
                            pooledSounds.Add(sfx.realSound);
                        }
                    }
                }
                else
                {
                    if (specialMode)
                    {
                        if (sfx.secretSound != null)
                        {
                            audioSource.PlayOneShot(sfx.secretSound);
                        }
                    }
                    else
                    {
                        if (sfx.realSound != null)
                        {
                            audioSource.PlayOneShot(sfx.realSound);
                        }
                    }
                }
            });
            sfx.gameEvent.RegisterListener(listener);
            listeners.Add((sfx.gameEvent, listener));
        }
    }

    /// <summary>
    /// The event assets outlive this object, so what Awake registered leaves them with it.
    /// </summary>
    void OnDestroy()
    {
        foreach ((GameEvent gameEvent, MethodEvent listener) in listeners)
        {
            gameEvent.UnregisterListener(listener);
        }
    }

    void Update()
    {
        // A pooled clip added after this Update has run is played on the next frame.
        foreach (AudioClip sound in pooledSounds)
        {
            audioSource.PlayOneShot(sound);
        }

        pooledSounds.Clear();

        // Pressing 4 opens a one-second window; pressing it again restarts the window, and 2 is
        // not checked on that frame.
        if(Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4))
        {
            codeCooldown = 1f;
        }
        else if(codeCooldown > 0)
        {
            // The timer is checked before it is decremented, so a 2 pressed on the frame it drops
            // below zero still counts; for example, 0.01 minus a 0.02 frame gives -0.01, and the
            // press is accepted.
            codeCooldown -= Time.deltaTime;
            if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2))
            {
                specialMode = !specialMode;
                // Clearing the timer means another toggle needs 4 pressed again first.
                codeCooldown = 0;
                AudioClip testClip = null;
                // Keeps picking random entries until one has a clip for the new mode; if no entry
                // has one, nothing plays.
                bool hasClip = System.Array.Exists(soundEffects, s => (specialMode ? s.secretSound : s.realSound) != null);
                while(hasClip && testClip == null)
                {
                    if (specialMode)
                    {
                        testClip = soundEffects[Random.Range(0, soundEffects.Length)].secretSound;
                    }
                    else
                    {
                        testClip = soundEffects[Random.Range(0, soundEffects.Length)].realSound;
                    }
                }
                if (hasClip)
                {
                    audioSource.PlayOneShot(testClip);
                }
            }
        }
    }

    /// <summary>
    /// Wraps one closure per effect as an IGameEventListener; the instances are kept in listeners
    /// so they can be removed later.
    /// </summary>
    private class MethodEvent : IGameEventListener
    {
        private readonly System.Action method;

        public MethodEvent(System.Action method)
        {
            this.method = method;
        }

        public void OnEventRaised()
        {
            method();
        }
    }
}
