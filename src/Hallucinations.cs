/*
 * Picks and plays one hallucination for a player: a fake enemy sound behind them, a fake enemy
 * figure, or a fake teammate. Trigger lazily fills three shared static caches through Load, which
 * scans the game's enemy setups by reflection for usable positional Sound fields. It then makes a
 * weighted random choice among the options enabled in config. The figure options ask Placement for
 * a spot at the edge of view and fall back to FakeSound when none is found. Load reads from
 * EnemyDirector.instance and keeps trying on each Trigger until that instance exists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Paranoia
{
    /// <summary>
    /// Väljer och spelar upp hallucinationer: falska fiendeljud, fiender och lagkamrater.
    /// Ju lägre sinnesnärvaro, desto oftare syns något.
    /// </summary>
    internal static class Hallucinations
    {
        /// <summary>
        /// Set once the enemy scan has run, so the reflection work happens at most once per
        /// process, not once per round.
        /// </summary>
        private static bool loaded;

        /// <summary>
        /// severity is sanity divided by threshold, so lower values mean a worse state of mind and
        /// shift weight from sounds toward visible figures.
        /// </summary>
        internal static void Trigger(PlayerAvatar player, float severity)
        {
            // Until EnemyDirector exists, Load does nothing and the lists stay empty, so only the
            // teammate option can be offered.
            Load();
            List<Action> options = new List<Action>();
            List<float> weights = new List<float>();
            if (Plugin.FakeSounds.Value && enemySounds.Count > 0)
            {
                options.Add(() => FakeSound(player));
                weights.Add(5f);
            }

            if (Plugin.FakeEnemies.Value && enemyPrefabs.Count > 0)
            {
                options.Add(() => FakeEnemy(player));
                // At severity 0 the weights are sound 5, enemy 3.5 and teammate 2.5 (total 11); at
                // severity 1 they are 5, 1.5 and 1 (total 7.5).
                weights.Add(1.5f + 2f * (1f - severity));
            }

            if (Plugin.FakeTeammates.Value)
            {
                options.Add(() => FakeTeammate(player));
                weights.Add(1f + 1.5f * (1f - severity));
            }

            if (options.Count == 0)
            {
                return;
            }

            float total = 0f;
            foreach (float weight in weights)
            {
                total += weight;
            }

            // The roll is uniform over the summed weights and is walked down the list; for
            // example, with total 11 and roll 7.2, the sound takes 5, leaving 2.2, and the enemy
            // (3.5) is chosen.
            float roll = UnityEngine.Random.value * total;
            for (int i = 0; i < options.Count; i++)
            {
                roll -= weights[i];
                // The last-index check makes sure something fires even if rounding leaves a tiny
                // positive remainder after the final subtraction.
                if (roll <= 0f || i == options.Count - 1)
                {
                    options[i]();
                    return;
                }
            }
        }

        /// <summary>
        /// Spelar ett fiendeljud i världen vid <paramref name="at"/>. Källan kopplas bort först så att
        /// <see cref="Sound.Play(Vector3, float, float, float, float)"/> skapar en egen AudioSource för klippet.
        /// </summary>
        internal static AudioSource PlayAt(Sound sound, Vector3 at)
        {
            AudioSource source = sound.Source;
            sound.Source = null;
            try
            {
                // Factors at or below 0.05 are replaced by 1, so a zero cannot cause a division by
                // zero and a tiny value cannot become a huge factor; 0.5 becomes 2.
                float offscreen = sound.OffscreenVolume > 0.05f ? 1f / sound.OffscreenVolume : 1f;
                float falloff = sound.OffscreenFalloff > 0.05f ? 1f / sound.OffscreenFalloff : 1f;
                return sound.Play(at, 1f, 1f, offscreen, falloff);
            }
            finally
            {
                // Restored in finally so the shared Sound keeps its own source even if Play
                // throws.
                sound.Source = source;
            }
        }

        private static void FakeSound(PlayerAvatar player)
        {
            // FakeEnemy and FakeTeammate fall back here even when the sound option was not
            // offered, so an empty sound list must be handled.
            if (enemySounds.Count == 0)
            {
                return;
            }

            // Behind always returns a point, so a sound hallucination never fails for lack of
            // space.
            Vector3 at = Placement.Behind(player, 5f, 12f);
            AudioSource source = PlayAt(enemySounds[UnityEngine.Random.Range(0, enemySounds.Count)], at);
            Plugin.Log.LogInfo(source != null
                ? $"Hallucination: ljud ({source.clip?.name}) vid {at}."
                : "Hallucination: ljudet kunde inte spelas.");
        }

        private static void FakeEnemy(PlayerAvatar player)
        {
            GameObject prefab = enemyPrefabs[UnityEngine.Random.Range(0, enemyPrefabs.Count)];
            // Enemies appear 8–16 m away, slightly farther than fake teammates at 7–14 m.
            if (!Placement.InCornerOfEye(player, 8f, 16f, out Vector3 at))
            {
                Plugin.Log.LogInfo("Hallucination: ingen plats för fiende, ljud i stället.");
                FakeSound(player);
                return;
            }

            FakeFigure figure = FakeFigure.FromPrefab(prefab, at, AttackSound(prefab));
            if (figure != null)
            {
                Plugin.Log.LogInfo($"Hallucination: fiende ({prefab.name}) vid {at}.");
            }
        }

        private static void FakeTeammate(PlayerAvatar player)
        {
            List<PlayerAvatar> candidates = new List<PlayerAvatar>();
            foreach (PlayerAvatar avatar in GameDirector.instance.PlayerList)
            {
                if (avatar != null && avatar != player && !avatar.isDisabled && !avatar.deadSet)
                {
                    candidates.Add(avatar);
                }
            }

            // With no other live, enabled player, the player is copied instead, which gives the
            // doppelgänger case logged below.
            PlayerAvatar subject = candidates.Count > 0 ? candidates[UnityEngine.Random.Range(0, candidates.Count)] : player;
            if (subject.playerAvatarVisuals == null || !Placement.InCornerOfEye(player, 7f, 14f, out Vector3 at))
            {
                Plugin.Log.LogInfo("Hallucination: ingen plats för lagkamrat, ljud i stället.");
                FakeSound(player);
                return;
            }

            FakeFigure figure = FakeFigure.FromAvatar(subject, at);
            if (figure != null)
            {
                Plugin.Log.LogInfo(subject == player ? $"Hallucination: dubbelgångare vid {at}." : $"Hallucination: {subject.playerName} vid {at}.");
            }
        }

        /// <summary>
        /// The order sets priority: the first word that matches any field name wins, even if later
        /// words match more fields.
        /// </summary>
        private static readonly string[] AttackWords = { "attack", "bite", "lunge", "swing", "slash", "shoot", "grab", "scream", "aggro", "chase" };

        /// <summary>
        /// Picks a sound for a fake enemy from that prefab's own Sound fields. For example, with
        /// fields named "biteSound" and "attackLoop", "attack" is checked first, so attackLoop is
        /// returned. With no keyword match a random own sound is used; if the prefab has no usable
        /// sounds, null is returned.
        /// </summary>
        private static Sound AttackSound(GameObject prefab)
        {
            if (!soundsByPrefab.TryGetValue(prefab, out List<KeyValuePair<string, Sound>> sounds) || sounds.Count == 0)
            {
                return null;
            }

            foreach (string word in AttackWords)
            {
                // Field names are compared in lower case, so "AttackSound" and "attackSound" both
                // match "attack".
                List<KeyValuePair<string, Sound>> matches = sounds.FindAll(s => s.Key.ToLowerInvariant().Contains(word));
                if (matches.Count > 0)
                {
                    return matches[UnityEngine.Random.Range(0, matches.Count)].Value;
                }
            }

            return sounds[UnityEngine.Random.Range(0, sounds.Count)].Value;
        }

        /// <summary>
        /// Unique sounds across all enemies, used for the sound-only option.
        /// </summary>
        private static readonly List<Sound> enemySounds = new List<Sound>();
        private static readonly List<GameObject> enemyPrefabs = new List<GameObject>();
        /// <summary>
        /// Per-prefab pairs of field name and sound; a sound shared by several prefabs appears in
        /// each prefab's list but only once in enemySounds.
        /// </summary>
        private static readonly Dictionary<GameObject, List<KeyValuePair<string, Sound>>> soundsByPrefab = new Dictionary<GameObject, List<KeyValuePair<string, Sound>>>();

        /// <summary>Läser fiendeljud och -modeller från direktörens egna svårighetslistor.</summary>
        private static void Load()
        {
            if (loaded || EnemyDirector.instance == null)
            {
                return;
            }

            // Set before scanning, so a scan that finds nothing is not repeated later.
            loaded = true;
            List<EnemySetup> setups = new List<EnemySetup>();
            // A missing difficulty list counts as empty, so any combination of the three can be
            // null.
            setups.AddRange(EnemyDirector.instance.enemiesDifficulty1 ?? new List<EnemySetup>());
            setups.AddRange(EnemyDirector.instance.enemiesDifficulty2 ?? new List<EnemySetup>());
            setups.AddRange(EnemyDirector.instance.enemiesDifficulty3 ?? new List<EnemySetup>());

            HashSet<Sound> sounds = new HashSet<Sound>();
            foreach (EnemySetup setup in setups)
            {
                if (setup == null || setup.spawnObjects == null)
                {
                    continue;
                }

                foreach (PrefabRef spawn in setup.spawnObjects)
                {
                    GameObject prefab = spawn != null && spawn.IsValid() ? spawn.Prefab : null;
                    // Prefabs listed at several difficulties are scanned only once.
                    if (prefab == null || enemyPrefabs.Contains(prefab))
                    {
                        continue;
                    }

                    enemyPrefabs.Add(prefab);
                    List<KeyValuePair<string, Sound>> own = new List<KeyValuePair<string, Sound>>();
                    soundsByPrefab[prefab] = own;
                    // The true argument includes inactive children, so sounds on disabled parts of
                    // the prefab are found too.
                    foreach (MonoBehaviour script in prefab.GetComponentsInChildren<MonoBehaviour>(true))
                    {
                        if (script == null)
                        {
                            continue;
                        }

                        // Public and private instance fields of exactly type Sound are read;
                        // fields of derived types or collections of Sound are not matched.
                        foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                        {
                            if (field.FieldType != typeof(Sound))
                            {
                                continue;
                            }

                            if (!(field.GetValue(script) is Sound sound) || !Usable(sound))
                            {
                                continue;
                            }

                            own.Add(new KeyValuePair<string, Sound>(field.Name, sound));
                            if (sounds.Add(sound))
                            {
                                enemySounds.Add(sound);
                            }
                        }
                    }
                }
            }

            Plugin.Log.LogInfo($"Material för hallucinationer: {enemySounds.Count} fiendeljud, {enemyPrefabs.Count} fiendemodeller.");
        }

        /// <summary>
        /// Accepts a sound only if it has clips, is at least half 3D by SpatialBlend, is neither
        /// Detection nor Chatter, and every clip lasts 0.3–8 seconds; a single null or out-of-range
        /// clip rejects the whole sound.
        /// </summary>
        private static bool Usable(Sound sound)
        {
            if (sound.Sounds == null || sound.Sounds.Length == 0 || sound.SpatialBlend < 0.5f)
            {
                return false;
            }

            if (sound.Type == AudioManager.AudioType.Detection || sound.Type == AudioManager.AudioType.Chatter)
            {
                return false;
            }

            foreach (AudioClip clip in sound.Sounds)
            {
                if (clip == null || clip.length < 0.3f || clip.length > 8f)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
