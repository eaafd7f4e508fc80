using UnityEngine;

namespace BeltezaGames
{
    /// <summary>
    /// Plays the music on one source and the sound effects on another, with the clips set in the scene.
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        public static SoundManager Instance { get; private set; }

        public AudioClip background_country;
        public AudioClip background_mountain;
        public AudioClip background_city;
        public AudioClip scored;
        public AudioClip button;
        public AudioClip coinCount;
        public AudioClip rewardedCoins;
        public AudioClip carImpact;

        private AudioSource musicSource;
        private AudioSource soundSource;

        private void Awake()
        {
            Instance = this;
            musicSource = gameObject.AddComponent<AudioSource>();
            soundSource = gameObject.AddComponent<AudioSource>();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void PlayMusic(AudioClip clip, bool loop)
        {
            musicSource.clip = clip;
            musicSource.loop = loop;
            musicSource.Play();
        }

        public void PauseMusic()
        {
            musicSource.Pause();
        }

        /// <summary>
        /// Paused music goes on; music that was stopped plays again.
        /// </summary>
        public void ResumeMusic()
        {
            musicSource.UnPause();
            if (!musicSource.isPlaying)
            {
                musicSource.Play();
            }
        }

        public void StopMusic()
        {
            musicSource.Stop();
        }

        /// <summary>
        /// A one-shot plays over the effect that is playing; otherwise the clip takes the effect source.
        /// </summary>
        public void PlaySound(AudioClip clip, bool oneShot = false, float volume = 1f)
        {
            if (oneShot)
            {
                soundSource.PlayOneShot(clip, volume);
            }
            else
            {
                soundSource.clip = clip;
                soundSource.volume = volume;
                soundSource.Play();
            }
        }
    }
}
