using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in is one world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Paranoia.Tests
{
    /// <summary>The host's part for the tests: loads the plugin as the loader does and plays a round.</summary>
    internal static class Round
    {
        internal const string ConfigPath = "BepInEx/config/obridor.paranoia.cfg";
        private const float Step = 0.05f;
        private static readonly StringWriter log = new StringWriter();
        private static int start;

        static Round()
        {
            Console.SetOut(log);
        }

        /// <summary>The whole log of this test run.</summary>
        internal static string AllLog => log.ToString();

        /// <summary>The log since the last <see cref="Start"/>.</summary>
        internal static string Log => AllLog.Substring(start);

        /// <summary>Loads the plugin (with this .cfg text, else none) and builds a level; returns the local player.</summary>
        internal static PlayerAvatar Start(int teammates = 1, string config = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.Delete(ConfigPath);
            if (config != null)
            {
                File.WriteAllText(ConfigPath, config);
            }

            start = AllLog.Length;
            GameObject manager = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(manager);
            manager.AddComponent<Plugin>();
            StandInLevel.Build(teammates);
            return PlayerAvatar.instance;
        }

        internal static void Play(float seconds)
        {
            for (int frame = 0; frame < Math.Round(seconds / Step); frame++)
            {
                Engine.PlayFrame(Step);
            }
        }

        /// <summary>Plays frames until <paramref name="done"/> holds, for at most <paramref name="seconds"/>.</summary>
        internal static bool PlayUntil(Func<bool> done, float seconds)
        {
            for (float played = 0f; played < seconds; played += Step)
            {
                Engine.PlayFrame(Step);
                if (done())
                {
                    return true;
                }
            }

            return false;
        }

        internal static int Count(string text)
        {
            return Regex.Matches(Log, Regex.Escape(text)).Count;
        }

        internal static Transform Find(string name)
        {
            return Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == name);
        }

        /// <summary>Switches on the hallucinations of one kind only, and holds sanity at 0.</summary>
        internal static void Only(ConfigEntry<bool> kind)
        {
            foreach (ConfigEntry<bool> entry in new[] { Plugin.FakeSounds, Plugin.FakeEnemies, Plugin.FakeTeammates })
            {
                entry.Value = entry == kind;
            }

            Plugin.TestHallucinations.Value = true;
        }

        /// <summary>Plays until a figure of this kind stands in the level, then switches the kind off.</summary>
        internal static Transform Appear(ConfigEntry<bool> kind, string name)
        {
            Only(kind);
            Assert.True(PlayUntil(() => Find(name) != null, 11f));
            kind.Value = false;
            return Find(name);
        }

        /// <summary>Turns the player so that the view looks straight at a point.</summary>
        internal static void Look(PlayerAvatar player, Vector3 at)
        {
            player.transform.rotation = Quaternion.LookRotation(Flat(at - player.transform.position), Vector3.up);
        }

        internal static Vector3 Flat(Vector3 v)
        {
            return new Vector3(v.x, 0f, v.z);
        }
    }
}
