/*
 * Plays a short jump scare built from the game's own effects, limited by a global cooldown. Play
 * does the one-off camera shake and scare sound, then creates a temporary object with this
 * component. That object's Update renews the zoom, vignette, saturation and contrast overrides and
 * a small shake every frame for 2.5 s, then destroys itself.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace Paranoia
{
    /// <summary>
    /// Jump scare: spelets egen skräckeffekt – kameraskak och riktat ljud (deathHead.seenSound), följt av
    /// en kort stunds vinjett-, färg- och zoomöverskrivning med fortsatt skak. Begränsas av ScareCooldown.
    /// </summary>
    internal sealed class ScareEffect : MonoBehaviour
    {
        private const float Duration = 2.5f;

        /// <summary>
        /// Static and shared by all scares; the −999 start lets the first call pass the cooldown
        /// check.
        /// </summary>
        private static float lastScare = -999f;

        private float timer;

        internal static void Play()
        {
            if (!Plugin.ScareEffect.Value || Time.time - lastScare < Plugin.ScareCooldown.Value)
            {
                return;
            }

            // Set before the effects run, so calls made during the cooldown are ignored even while
            // a scare is still playing.
            lastScare = Time.time;
            GameDirector.instance.CameraImpact.Shake(2f, 0.5f);
            GameDirector.instance.CameraShake.Shake(2f, 1f);

            PlayerDeathHead deathHead = PlayerAvatar.instance != null ? PlayerAvatar.instance.playerDeathHead : null;
            // The sound is skipped if the local player, their death head, its seen sound or the
            // AudioScare instance is missing; the shake and overrides still play.
            if (deathHead != null && deathHead.seenSound != null && AudioScare.instance != null)
            {
                AudioScare.instance.PlayCustom(deathHead.seenSound, 0.3f, 60f);
            }

            new GameObject("Paranoia Scare").AddComponent<ScareEffect>().timer = Duration;
        }

        private void Update()
        {
            timer -= Time.deltaTime;
            if (timer <= 0f)
            {
                Object.Destroy(gameObject);
                return;
            }

            // The overrides use short times and are renewed every frame, so they end shortly after
            // this object is destroyed. The object itself is passed with each call.
            CameraZoom.Instance.OverrideZoomSet(75f, 0.1f, 0.25f, 0.25f, gameObject, 150);
            PostProcessing.Instance.VignetteOverride(Color.black, 0.4f, 1f, 1f, 0.5f, 0.1f, gameObject, 999);
            PostProcessing.Instance.SaturationOverride(-50f, 1f, 0.5f, 0.1f, gameObject, 999);
            PostProcessing.Instance.ContrastOverride(5f, 1f, 0.5f, 0.1f, gameObject, 999);
            // Scaled by deltaTime, so the total extra shake over the 2.5 s does not depend on
            // frame rate.
            GameDirector.instance.CameraImpact.Shake(10f * Time.deltaTime, 0.1f);
            GameDirector.instance.CameraShake.Shake(10f * Time.deltaTime, 1f);
        }
    }
}
