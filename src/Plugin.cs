/*
 * Registers the Paranoia plugin with BepInEx, binds every setting the other classes read, and
 * applies the Harmony patches. The patch below adds a ParanoiaController to the RoundDirector's
 * object when RoundDirector starts, and that controller drives the rest of the mod. Settings are
 * stored as static ConfigEntry fields, and the other classes read their .Value while running.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace Paranoia
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("obridor.core")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Used as the plugin GUID and as the Harmony instance id.
        /// </summary>
        public const string Guid = "obridor.paranoia";
        public const string Name = "Paranoia";
        public const string Version = "0.2.0";

        /// <summary>
        /// Set in Awake; other classes log through it, so they must not run before the plugin has
        /// loaded.
        /// </summary>
        internal static ManualLogSource Log;
        internal static ConfigEntry<float> DrainAlone;
        internal static ConfigEntry<float> DrainDark;
        internal static ConfigEntry<float> DrainHurt;
        internal static ConfigEntry<float> RecoverNearFriends;
        internal static ConfigEntry<float> Threshold;
        internal static ConfigEntry<float> IntervalAtThreshold;
        internal static ConfigEntry<float> IntervalAtZero;
        internal static ConfigEntry<bool> FakeSounds;
        internal static ConfigEntry<bool> FakeEnemies;
        internal static ConfigEntry<bool> FakeTeammates;
        internal static ConfigEntry<bool> ScareEffect;
        internal static ConfigEntry<float> ScareCooldown;
        internal static ConfigEntry<bool> TeammateVoice;
        internal static ConfigEntry<bool> TestHallucinations;

        private void Awake()
        {
            Log = Logger;
            // The 12 m in the description matches ParanoiaController.AloneDistance, which is not
            // linked to it; changing one means editing the other by hand.
            DrainAlone = Config.Bind("Sanity", "DrainAlone", 0.6f, "Hur mycket sinnesnärvaron (0-100) sjunker per sekund när ingen lagkamrat är inom 12 m.");
            DrainDark = Config.Bind("Sanity", "DrainDark", 0.3f, "Extra minskning per sekund när ficklampan är släckt.");
            DrainHurt = Config.Bind("Sanity", "DrainHurt", 0.3f, "Extra minskning per sekund när hälsan är under hälften.");
            // The 6 m here matches ParanoiaController.NearDistance in the same way.
            RecoverNearFriends = Config.Bind("Sanity", "RecoverNearFriends", 1.5f, "Hur mycket den stiger per sekund med en lagkamrat inom 6 m (i lastbilen återställs den helt).");
            // Also the cut-off for the banner's green colour; half of it is the cut-off between
            // yellow and red.
            Threshold = Config.Bind("Sanity", "Threshold", 70f, "Under denna nivå börjar hallucinationerna.");
            IntervalAtThreshold = Config.Bind("Sanity", "IntervalAtThreshold", 45f, "Ungefärlig tid (s) mellan hallucinationer precis under gränsen.");
            // IntervalAtZero is shorter than IntervalAtThreshold by default, so hallucinations
            // come faster as sanity falls; intervals get a random ±30% on top.
            IntervalAtZero = Config.Bind("Sanity", "IntervalAtZero", 8f, "Ungefärlig tid (s) mellan hallucinationer vid noll.");
            FakeSounds = Config.Bind("Hallucinations", "FakeSounds", true, "Fiendeljud bakom eller bredvid spelaren.");
            FakeEnemies = Config.Bind("Hallucinations", "FakeEnemies", true, "En fiende syns en kort stund och försvinner när man tittar på den eller går närmare.");
            FakeTeammates = Config.Bind("Hallucinations", "FakeTeammates", true, "En kopia av en lagkamrat (eller av dig själv) står med sidan mot dig, vänder sig långsamt om när du tittar och säger något.");
            TeammateVoice = Config.Bind("Hallucinations", "TeammateVoice", true, "Den falska lagkamraten säger en slumpad replik med spelets TTS-röst.");
            ScareEffect = Config.Bind("Hallucinations", "ScareEffect", true, "Spelets skräckeffekt (skak, vinjett, ljud) när en synlig hallucination avslöjar sig.");
            ScareCooldown = Config.Bind("Hallucinations", "ScareCooldown", 15f, "Minsta tid (s) mellan skräckeffekterna.");
            // When enabled, ParanoiaController pins sanity at 0 on every frame, except that it
            // does not run while the player is in the truck.
            TestHallucinations = Config.Bind("Debug", "TestHallucinations", false, "Endast för test: sinnesnärvaron står på 0, så hallucinationerna kommer ofta.");

            // PatchAll applies every Harmony patch class in this assembly, which includes
            // RoundDirectorStartPatch.
            new Harmony(Guid).PatchAll();
            Log.LogInfo($"Paranoia {Version} laddad.");
        }
    }

    /// <summary>
    /// Lägger till controllern på RoundDirector när den startar, om den inte redan finns där.
    /// </summary>
    [HarmonyPatch(typeof(RoundDirector), "Start")]
    internal static class RoundDirectorStartPatch
    {
        private static void Postfix(RoundDirector __instance)
        {
            // Avoids a second controller if Start runs again on an object that already has one.
            if (__instance.GetComponent<ParanoiaController>() == null)
            {
                __instance.gameObject.AddComponent<ParanoiaController>();
            }
        }
    }
}
