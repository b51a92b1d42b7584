/*
 * Checks the sanity rules, the settings file, the controller added to RoundDirector and the
 * map-tool banner. Each test plays a round through Round and reads back the results. Sanity()
 * reads ParanoiaController's private sanity field by reflection, so drains and recoveries can be
 * checked as exact numbers over known seconds. Settings are changed through Plugin's static
 * entries in mid-round and show on the following frames.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Paranoia.Tests
{
    public class SanityTests
    {
        private static float Sanity()
        {
            // If the field is renamed, GetField returns null and the next line throws.
            FieldInfo sanity = typeof(ParanoiaController).GetField("sanity", BindingFlags.Instance | BindingFlags.NonPublic);
            return (float)sanity.GetValue(Object.FindAnyObjectByType<ParanoiaController>());
        }

        private static void AssertColor(Color expected, Color actual)
        {
            // Compares only red, green and blue within 0.01; alpha is ignored.
            Assert.True(Math.Abs(expected.r - actual.r) < 0.01f && Math.Abs(expected.g - actual.g) < 0.01f && Math.Abs(expected.b - actual.b) < 0.01f);
        }

        [Fact]
        public void LoadingReadsTheConfigFileAndWritesEverySetting()
        {
            // Only Threshold is given, so every other setting takes its default, such as a
            // DrainAlone of 0.6.
            Round.Start(1, "[Sanity]\nThreshold = 55\n");

            Assert.Equal(55f, Plugin.Threshold.Value);
            Assert.Equal(0.6f, Plugin.DrainAlone.Value);
            string written = File.ReadAllText(Round.ConfigPath);
            Assert.Contains("Threshold = 55", written);
            Assert.Contains("## Under denna nivå börjar hallucinationerna.", written);
            // One "key = value" line per setting, 14 in all.
            Assert.Equal(14, written.Split('\n').Count(line => line.Contains(" = ")));
            Assert.Contains("Paranoia 0.2.0 laddad.", Round.Log);
        }

        [Fact]
        public void RoundStartAddsOneControllerThatLogsEvery15Seconds()
        {
            Round.Start();
            RoundDirector director = Object.FindAnyObjectByType<RoundDirector>();

            Round.Play(0.05f);
            Assert.Single(director.GetComponents<ParanoiaController>());
            // Calling Start a second time by reflection must not add a second controller.
            typeof(RoundDirector).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(director, null);
            Assert.Single(director.GetComponents<ParanoiaController>());

            // About 31 s at sanity 100 gives three log lines, consistent with one line every 15 s.
            Round.Play(31f);
            Assert.Equal(3, Round.Count("Sinnesnärvaro: 100"));
        }

        [Fact]
        public void SanityFollowsItsRules()
        {
            PlayerAvatar player = Round.Start(1);
            PlayerAvatar teammate = GameDirector.instance.PlayerList[1];
            Round.Play(1f);
            Assert.Equal(100f, Sanity());

            // Alone, in the dark and hurt: 0.6 + 0.3 + 0.3 per second.
            player.transform.position += new Vector3(0f, 0f, 20f);
            player.flashlightController.LightActive = false;
            player.playerHealth.health = 40;
            // The drain is 1.2 per second over 10 s, so 100 falls by 12 to 88.
            Round.Play(10f);
            Assert.Equal(88f, Sanity(), 1);

            // In single player the loneliness drain is halved.
            GameDirector.instance.PlayerList.Remove(teammate);
            player.flashlightController.LightActive = true;
            player.playerHealth.health = 100;
            Round.Play(10f);
            Assert.Equal(85f, Sanity(), 1);

            // Between 6 and 12 m of a teammate nothing changes; within 6 m it recovers.
            GameDirector.instance.PlayerList.Add(teammate);
            // 9 m lies in the 6 to 12 m band, where sanity neither drains nor recovers.
            teammate.transform.position = player.transform.position + new Vector3(9f, 0f, 0f);
            Round.Play(2f);
            Assert.Equal(85f, Sanity(), 1);
            teammate.transform.position = player.transform.position + new Vector3(3f, 0f, 0f);
            Round.Play(2f);
            // At 3 m, 2 s raises sanity by 3, a rate of 1.5 per second.
            Assert.Equal(88f, Sanity(), 1);

            // No change while not eligible: dead, or the game not in its main state.
            player.flashlightController.LightActive = false;
            player.deadSet = true;
            Round.Play(2f);
            player.deadSet = false;
            GameDirector.instance.currentState = GameDirector.gameState.Load;
            Round.Play(2f);
            Assert.Equal(88f, Sanity(), 1);
            GameDirector.instance.currentState = GameDirector.gameState.Main;

            player.RoomVolumeCheck.inTruck = true;
            Round.Play(0.05f);
            // In the truck, sanity returns to 100 within a single 0.05 s frame.
            Assert.Equal(100f, Sanity());

            Plugin.TestHallucinations.Value = true;
            Round.Play(1f);
            // Test mode forces sanity to 0 within 1 s.
            Assert.Equal(0f, Sanity());
        }

        [Fact]
        public void BannerShowsWhileTheMapToolIsUpAndGoesWithTheController()
        {
            Round.Start(1);
            Round.Play(1f);
            Assert.True(Object.FindAnyObjectByType<CanvasGroup>() == null);

            MapToolController.instance.Active = true;
            Round.Play(2f);
            CanvasGroup banner = Object.FindAnyObjectByType<CanvasGroup>();
            RawImage text = Object.FindObjectsOfType<RawImage>().Single(image => image.name == "Text");
            Assert.Equal(1f, banner.alpha);
            // 420 wide, at the 420 x 140 image's aspect.
            Assert.Equal(140f, text.rectTransform.sizeDelta.y);
            // Green at sanity 100 with the default threshold.
            AssertColor(new Color(0.45f, 1f, 0.45f), text.color);

            // At 100: yellow from half the threshold, red below it.
            Plugin.Threshold.Value = 150f;
            Round.Play(2f);
            // Half of 150 is 75; 100 is below the threshold but not below half of it, so the text
            // turns yellow.
            AssertColor(new Color(1f, 0.88f, 0.3f), text.color);
            // Half of 250 is 125, and 100 is below that, so the text turns red.
            Plugin.Threshold.Value = 250f;
            Round.Play(2f);
            AssertColor(new Color(1f, 0.3f, 0.28f), text.color);

            MapToolController.instance.Active = false;
            Round.Play(0.1f);
            // The banner fades out: after 0.1 s alpha is between 0.3 and 0.5, and after 0.3 s in
            // all it is 0.
            Assert.InRange(banner.alpha, 0.3f, 0.5f);
            Round.Play(0.2f);
            Assert.Equal(0f, banner.alpha);

            Object.Destroy(Object.FindAnyObjectByType<ParanoiaController>());
            Round.Play(0.05f);
            // Unity's == operator reports destroyed objects as null, so this shows the banner went
            // with the controller.
            Assert.True(banner == null);
        }
    }
}
