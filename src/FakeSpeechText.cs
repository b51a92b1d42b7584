/*
 * Shows a fake voice's words as a world-space subtitle that follows the speaker's mouth, built
 * from the game's own TTS label prefab. Create clones that prefab, removes its WorldSpaceUITTS
 * component and attaches this one in its place. LateUpdate flashes the text yellow on each new
 * word and then eases it to white, and sets its alpha from the camera distance. It fades out and
 * destroys the label once speech has started and stopped, or once the voice, target or camera is
 * gone.
 */
using TMPro;
using UnityEngine;

namespace Paranoia
{
    internal sealed class FakeSpeechText : MonoBehaviour
    {
        private static readonly Color Flash = Color.yellow;
        private Color color = Flash;
        private float flashTimer = 0.1f;
        /// <summary>
        /// Starts at −1 so the voice's first word time counts as new.
        /// </summary>
        private float lastWordTime = -1f;
        private TTSVoice voice;
        private Transform follow;
        private TextMeshProUGUI text;
        private RectTransform rect;
        private Vector3 position;
        private float alpha;
        private bool started;

        internal static void Create(TTSVoice voice, Transform follow)
        {
            WorldSpaceUIParent parent = WorldSpaceUIParent.instance;
            // Does nothing when any required piece is missing.
            if (voice == null || follow == null || parent == null || parent.TTSPrefab == null) return;

            GameObject go = Instantiate(parent.TTSPrefab, parent.transform.position, parent.transform.rotation, parent.transform);
            WorldSpaceUITTS own = go.GetComponent<WorldSpaceUITTS>();
            // Removed immediately so only this component updates the cloned label.
            if (own != null) DestroyImmediate(own);
            TextMeshProUGUI label = go.GetComponent<TextMeshProUGUI>();
            if (label == null)
            {
                Destroy(go);
                return;
            }

            FakeSpeechText speech = go.AddComponent<FakeSpeechText>();
            speech.voice = voice;
            speech.follow = follow;
            speech.text = label;
            speech.rect = go.GetComponent<RectTransform>();
            speech.position = follow.position;
            label.text = "";
            label.color = new Color(Flash.r, Flash.g, Flash.b, 0f);
        }

        private void LateUpdate()
        {
            Camera cam = Camera.main;
            if (voice == null || follow == null || cam == null)
            {
                FadeOut();
                return;
            }

            // The started latch keeps the label from fading out before the voice has begun
            // speaking.
            if (voice.isSpeaking) started = true;
            if (started && !voice.isSpeaking)
            {
                FadeOut();
                return;
            }

            // A changed currentWordTime marks a new word, which restarts the 0.1 s yellow flash.
            if (voice.currentWordTime != lastWordTime && !string.IsNullOrEmpty(voice.voiceText))
            {
                lastWordTime = voice.currentWordTime;
                text.text = voice.voiceText;
                color = Flash;
                flashTimer = 0.1f;
            }
            flashTimer -= Time.deltaTime;
            if (flashTimer <= 0f) color = Color.Lerp(color, Color.white, 20f * Time.deltaTime);

            // Distance is clamped to 5–20 and mapped so the label is fully opaque at 5 units or
            // less and invisible at 20 or more. For example, 12.5 units gives a target alpha of
            // 0.5.
            float distance = Mathf.Clamp(Vector3.Distance(cam.transform.position, follow.position), 5f, 20f);
            float target = started ? 1f - (distance - 5f) / 15f : 0f;
            alpha = Mathf.Lerp(alpha, target, 30f * Time.deltaTime);
            Apply();
        }

        private void FadeOut()
        {
            alpha = Mathf.Lerp(alpha, 0f, 30f * Time.deltaTime);
            // The label is destroyed once it is nearly transparent.
            if (alpha < 0.01f)
            {
                Destroy(gameObject);
                return;
            }
            Apply();
        }

        private void Apply()
        {
            // The label eases toward its target each frame and stays at its last position if the
            // target is gone.
            if (follow != null) position = Vector3.Lerp(position, follow.position, 10f * Time.deltaTime);
            rect.anchoredPosition = SemiFunc.UIWorldToCanvasPosition(position);
            text.color = new Color(color.r, color.g, color.b, alpha);
        }
    }
}
