/*
 * Tracks the local player's sanity on a 0–100 scale each frame while they are alive in a level's
 * main state, and turns low sanity into timed hallucinations. Update drives SanityBanner, then
 * UpdateSanity, then a timer that calls Hallucinations.Trigger. Drain and recovery rates, the
 * threshold and the intervals are read from Plugin's config entries on every frame.
 */
using UnityEngine;

namespace Paranoia
{
    /// <summary>
    /// Bär sinnesnärvaron (0–100) under en omgång: dräneras av ensamhet, mörker, reducerad hälsa och
    /// hämtas upp av lagkamrater och av att sitta i lastbilen. Triggar hallucinationerna och visar mätaren.
    /// </summary>
    internal sealed class ParanoiaController : MonoBehaviour
    {
        private const float AloneDistance = 12f;
        private const float NearDistance = 6f;

        /// <summary>
        /// Kept on the component, so it starts again at 100 whenever a new controller is added.
        /// </summary>
        private float sanity = 100f;
        /// <summary>
        /// Zero means no hallucination is scheduled; any other value is the time the next one
        /// fires.
        /// </summary>
        private float nextHallucination;
        private float nextLog;

        private void Update()
        {
            PlayerAvatar player = PlayerAvatar.instance;
            bool eligible = player != null && SemiFunc.RunIsLevel() && GameDirector.instance.currentState == GameDirector.gameState.Main
                && !player.deadSet && !player.isDisabled;
            bool banner = MapToolController.instance != null && MapToolController.instance.Active;
            // Ticked before the eligibility check, so the banner can still fade out when the
            // player dies or leaves the level.
            SanityBanner.Tick(eligible && banner, sanity, Plugin.Threshold.Value);

            if (!eligible)
            {
                return;
            }

            UpdateSanity(player);

            if (Time.time >= nextLog)
            {
                nextLog = Time.time + 15f;
                Plugin.Log.LogInfo($"Sinnesnärvaro: {sanity:0}");
            }

            float threshold = Plugin.Threshold.Value;
            if (sanity >= threshold)
            {
                // Climbing back to the threshold disarms the timer, so dropping below it again
                // restarts the full wait.
                nextHallucination = 0f;
                return;
            }

            if (nextHallucination <= 0f)
            {
                // Inte direkt vid passering – den första hallucinationen väntar ett helt intervall.
                nextHallucination = Time.time + NextInterval(threshold);
                return;
            }

            if (Time.time >= nextHallucination)
            {
                nextHallucination = Time.time + NextInterval(threshold);
                // Triggered only below the threshold, so the severity passed in is under 1.
                Hallucinations.Trigger(player, sanity / threshold);
            }
        }

        private void UpdateSanity(PlayerAvatar player)
        {
            if (Plugin.TestHallucinations.Value)
            {
                sanity = 0f;
                return;
            }

            // Being in the truck resets sanity to full at once instead of recovering it gradually.
            if (player.RoomVolumeCheck != null && player.RoomVolumeCheck.inTruck)
            {
                sanity = 100f;
                return;
            }

            // Stays at MaxValue when there is no other live player, which counts as alone.
            float nearest = float.MaxValue;
            foreach (PlayerAvatar other in GameDirector.instance.PlayerList)
            {
                if (other != null && other != player && !other.isDisabled && !other.deadSet)
                {
                    nearest = Mathf.Min(nearest, Vector3.Distance(other.transform.position, player.transform.position));
                }
            }

            float rate = 0f;
            // Between 6 and 12 m a teammate neither restores nor drains sanity.
            if (nearest <= NearDistance)
            {
                rate += Plugin.RecoverNearFriends.Value;
            }
            else if (nearest > AloneDistance)
            {
                // Drain from being alone is halved outside multiplayer, where the player is always
                // alone.
                rate -= Plugin.DrainAlone.Value * (SemiFunc.IsMultiplayer() ? 1f : 0.5f);
            }

            if (player.flashlightController != null && !player.flashlightController.LightActive)
            {
                rate -= Plugin.DrainDark.Value;
            }

            var health = player.playerHealth;
            if (health != null && health.maxHealth > 0 && health.health < health.maxHealth / 2)
            {
                rate -= Plugin.DrainHurt.Value;
            }

            // Rates are per second; for example, alone in multiplayer with the light off, the rate
            // is −0.9/s, so falling from 100 to 70 takes about 33 s.
            sanity = Mathf.Clamp(sanity + rate * Time.deltaTime, 0f, 100f);
        }

        private void OnDestroy()
        {
            // The banner is static and lives on its own canvas, so it has to be removed explicitly
            // when this component goes away.
            SanityBanner.Destroy();
        }

        /// <summary>
        /// For example, with threshold 70 and sanity 35, severity is 0.5 and lerp(8, 45, 0.5) =
        /// 26.5 s; jitter then gives an interval of about 18.6–34.5 s.
        /// </summary>
        private float NextInterval(float threshold)
        {
            float severity = Mathf.Clamp01(sanity / threshold);
            float interval = Mathf.Lerp(Plugin.IntervalAtZero.Value, Plugin.IntervalAtThreshold.Value, severity);
            return interval * UnityEngine.Random.Range(0.7f, 1.3f);
        }
    }
}
