/*
 * Makes a fake teammate say a random line from Lines, using a copy of the game's TTS voice prefab
 * placed at the given mouth transform. Find locates that prefab and its mixer group once and
 * caches them, or records a failure so later calls return null right away. Speak also returns null
 * when the TeammateVoice setting is off or the copy lacks a TTSVoice or AudioSource. Otherwise it
 * starts the speech and a matching FakeSpeechText subtitle.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Paranoia
{
    internal static class FakeVoice
    {
        internal static readonly string[] Lines =
        {
            "I'm not him.",
            "You've strayed too far off.",
            "Why did you leave me?",
            "They can't hear you down here.",
            "Come closer.",
            "Don't turn around.",
            "We're all still in the truck.",
            "You should have stayed with us.",
            "It's so quiet here.",
            "I've been waiting for you."
        };

        private static GameObject ttsPrefab;
        /// <summary>
        /// Set once lookup fails and never cleared, so Find does not search again.
        /// </summary>
        private static bool missing;
        private static AudioMixerGroup mixer;

        internal static TTSVoice Speak(Transform mouth, PlayerAvatar source)
        {
            if (!Plugin.TeammateVoice.Value || !Find()) return null;

            // Instantiating under the mouth makes the voice move with the figure's head or root.
            GameObject go = Object.Instantiate(ttsPrefab, mouth);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            TTSVoice voice = go.GetComponent<TTSVoice>();
            AudioSource audio = go.GetComponent<AudioSource>();
            if (voice == null || audio == null)
            {
                Object.Destroy(go);
                return null;
            }
            AudioLowPassLogic low = go.GetComponent<AudioLowPassLogic>();
            if (low != null)
            {
                low.Fetch = true;
                low.Setup();
            }
            if (mixer != null) audio.outputAudioMixerGroup = mixer;
            // Fully 3D so the voice seems to come from the figure's mouth.
            audio.spatialBlend = 1f;
            audio.volume = 1f;
            // Copies the pitch of the imitated teammate's TTS voice when available, so the fake
            // sounds like them.
            AudioSource sourceAudio = source != null && source.voiceChat != null ? source.voiceChat.ttsAudioSource : null;
            if (sourceAudio != null) audio.pitch = sourceAudio.pitch;

            // The int overload of Random.Range excludes its maximum, so any index into Lines can
            // be chosen.
            string line = Lines[Random.Range(0, Lines.Length)];
            voice.TTSSpeakNow(line, false, "en-US");
            Plugin.Log.LogInfo("Hallucination säger: \"" + line + "\"");
            FakeSpeechText.Create(voice, mouth);
            return voice;
        }

        /// <summary>
        /// Prefers a PlayerVoiceChat in the scene and falls back to the one on the "Voice" resource
        /// prefab; the prefab and mixer group are cached on success.
        /// </summary>
        private static bool Find()
        {
            if (ttsPrefab != null) return true;
            if (missing) return false;

            PlayerVoiceChat voice = Object.FindAnyObjectByType<PlayerVoiceChat>();
            if (voice == null)
            {
                GameObject prefab = Resources.Load<GameObject>("Voice");
                voice = prefab != null ? prefab.GetComponent<PlayerVoiceChat>() : null;
            }
            if (voice == null || voice.TTSprefab == null)
            {
                Plugin.Log.LogWarning("Hittade ingen TTS-röst; falska lagkamrater blir tysta.");
                missing = true;
                return false;
            }
            ttsPrefab = voice.TTSprefab;
            mixer = voice.mixerTTSSound;
            return true;
        }
    }
}
