/*
 * Plays a click sound through an AudioSource it adds to its own game object, whenever a Submit or
 * Cancel button goes down or PlayClick is called. Start must run before PlayClick, because it
 * creates the source and fetches the settings manager that gates the sound.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using UnityEngine;

namespace Sydenor.UI.Sounds
{
    public class SoundsController : MonoBehaviour
    {
        private static readonly Lazy<AudioClip> clickClip = new Lazy<AudioClip>(() => Resources.Load<AudioClip>("Sounds/multimedia_click"));

        private AudioSource audioSource;
        private AppSettingsManager appSettingsManager;

        public bool AllowsClickSound { get { return appSettingsManager.Load().SoundsEnabled; } }

        private void Start()
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.volume = 0.5f;
            audioSource.playOnAwake = false;

            appSettingsManager = IoC.Get<AppSettingsManager>();
            SetEnabled(appSettingsManager.Load().SoundsEnabled);
        }

        private void Update()
        {
            if (Input.GetButtonDown("Submit") || Input.GetButtonDown("Cancel"))
            {
                PlayClick();
            }
        }

        public void PlayClick()
        {
            // A click is skipped while one is still playing, so rapid presses don't restart the
            // clip.
            if (gameObject.activeSelf && !audioSource.isPlaying && AllowsClickSound)
            {
                audioSource.clip = clickClip.Value;
                audioSource.Play();
            }
        }

        public void SetEnabled(bool enabled)
        {
            // Disabling the component stops Update from polling buttons, but PlayClick can still
            // be called directly and checks the settings itself.
            this.enabled = enabled;
        }
    }
}
