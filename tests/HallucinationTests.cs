/*
 * Plays whole rounds through the hallucination system and checks what can be seen from outside:
 * log lines, objects found by name, audio sources, animator flags, camera zoom and saturation.
 * Each test starts a fresh round with Round.Start. It narrows the hallucinations to one kind with
 * Round.Only or Round.Appear, then advances time in 0.05 s frames and asserts on what appeared.
 * Round.Log holds only the output since the last Start, while Round.AllLog spans the whole run.
 * That difference matters where something should happen once per run rather than once per round.
 * Settings are static Plugin entries in one shared world, so the tests run one at a time.
 */
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Paranoia.Tests
{
    public class HallucinationTests
    {
        [Fact]
        public void FirstHallucinationWaitsAFullIntervalAndTheScheduleResetsAboveTheThreshold()
        {
            PlayerAvatar player = Round.Start(1);
            // With sanity held at 0 by Round.Only, this sets the wait between hallucinations to 10
            // s.
            Plugin.IntervalAtZero.Value = 10f;
            Round.Only(Plugin.FakeSounds);
            // 6.9 s is 138 frames of 0.05 s, short of the 10 s interval, so no sound has played
            // yet.
            Round.Play(6.9f);
            Assert.Equal(0, Round.Count("Hallucination: ljud"));
            // The total is now 13.1 s, past the first interval but short of a second at 20 s, so
            // exactly one sound has played.
            Round.Play(6.2f);
            Assert.Equal(1, Round.Count("Hallucination: ljud"));

            // Long in the truck, above the threshold; below it again, a fresh interval starts.
            Plugin.TestHallucinations.Value = false;
            // With test mode off, sanity is no longer held at 0, and the truck raises it to 100,
            // above the threshold.
            player.RoomVolumeCheck.inTruck = true;
            Round.Play(30f);
            player.RoomVolumeCheck.inTruck = false;
            Plugin.TestHallucinations.Value = true;
            // Only 6.9 s pass after sanity drops below the threshold again, less than 10 s, so a
            // count still at 1 shows the wait started over.
            Round.Play(6.9f);
            Assert.Equal(1, Round.Count("Hallucination: ljud"));
        }

        [Fact]
        public void MaterialIsReadOnceFromTheUsableSounds()
        {
            // Two rounds in one run, so reading the material a second time would show up as a
            // second log line.
            for (int round = 0; round < 2; round++)
            {
                Round.Start(1);
                Round.Only(Plugin.FakeSounds);
                Assert.True(Round.PlayUntil(() => Round.Log.Contains("Hallucination: ljud ("), 11f));
            }

            // Two prefabs with three usable sounds each, one of them shared; the notice sound is not usable.
            Assert.Single(Regex.Matches(Round.AllLog, "Material för hallucinationer"));
            // Three plus three sounds, minus the one the prefabs share, gives 5.
            Assert.Contains("Material för hallucinationer: 5 fiendeljud, 2 fiendemodeller.", Round.AllLog);
            Assert.DoesNotContain("notice", Round.AllLog);
        }

        [Fact]
        public void FakeSoundPlaysBehindTheView()
        {
            PlayerAvatar player = Round.Start(1);
            player.transform.position = Vector3.zero;
            Round.Only(Plugin.FakeSounds);
            Assert.True(Round.PlayUntil(() => Round.Find("Sound") != null, 11f));

            Transform view = Camera.main.transform;
            Vector3 offset = Round.Find("Sound").position - view.position;
            Assert.True(Round.Find("Sound").GetComponent<AudioSource>().isPlaying);
            // More than 100° from where the camera faces puts the source behind the player, not
            // merely to the side.
            Assert.True(Vector3.Angle(view.forward, offset) > 100f);
            Assert.InRange(offset.magnitude, 5f, 12f);
        }

        [Fact]
        public void FakeEnemyStandsInSightAndLungesWhenStaredAt()
        {
            PlayerAvatar player = Round.Start(1);
            player.transform.position = Vector3.zero;
            // A zero cooldown means nothing can hold back the scare checked below.
            Plugin.ScareCooldown.Value = 0f;
            Transform enemy = Round.Appear(Plugin.FakeEnemies, "Paranoia Enemy");

            Transform view = Camera.main.transform;
            // The figure stands at floor height and 20 to 45° off the flat view line, so it is in
            // sight but not dead ahead. The line of sight to half a metre above its feet is clear
            // on the Default layer.
            Assert.Equal(0f, enemy.position.y, 3);
            Assert.InRange(Vector3.Angle(view.forward, Round.Flat(enemy.position - view.position)), 20f, 45f);
            Assert.False(Physics.Linecast(view.position, enemy.position + Vector3.up * 0.5f, LayerMask.GetMask("Default"), QueryTriggerInteraction.Ignore));
            // A visual-only copy: its renderers and animator, no scripts but the figure's own, no colliders.
            Assert.Equal(2, enemy.GetComponentsInChildren<Renderer>(true).Length);
            Assert.Single(enemy.GetComponentsInChildren<MonoBehaviour>(true));
            Assert.Empty(enemy.GetComponentsInChildren<Collider>(true));

            // Facing the figure straight on counts as staring; the time is kept to measure the
            // delay before the scare.
            Round.Look(player, enemy.position);
            float looked = Time.time;
            Round.Play(0.3f);
            Animator animator = enemy.GetComponentsInChildren<Animator>(true).Single();
            Assert.True(animator.GetBool(Animator.StringToHash("Attack")));
            AudioSource attack = Round.Find("Sound").GetComponent<AudioSource>();
            Assert.True(attack.isPlaying);
            Assert.EndsWith(" attack", attack.clip.name);
            // The scare starts 0.15 to 0.3 s after the look, so it waits a moment instead of
            // firing on the first frame.
            Assert.InRange(AudioScare.instance.time, looked + 0.15f, looked + 0.3f);
            Assert.Equal(player.playerDeathHead.seenSound, AudioScare.instance.clip);

            // One second after the lunge, the figure is gone and has left a teleport effect, a
            // zoom of 75 and a saturation of -50.
            Round.Play(1f);
            Assert.True(enemy == null);
            Assert.NotNull(Round.Find("Teleport Effect(Clone)"));
            Assert.Equal(75f, CameraZoom.Instance.zoom);
            Assert.Equal(-50f, PostProcessing.Instance.saturation);
        }

        [Fact]
        public void EnemyRulesExpiryNoPlaceAndScareCooldown()
        {
            // Never looked at, an enemy goes after 10 s, without a scare or an effect.
            PlayerAvatar player = Round.Start(1);
            player.transform.position = Vector3.zero;
            Transform enemy = Round.Appear(Plugin.FakeEnemies, "Paranoia Enemy");
            // 9.8 s is 196 frames, just short of the 10 s lifetime; the next 0.4 s brings the
            // total to 10.2 s, past it.
            Round.Play(9.8f);
            Assert.False(enemy == null);
            Round.Play(0.4f);
            Assert.True(enemy == null);
            // Expiry leaves neither a teleport effect nor a scare clip.
            Assert.Null(Round.Find("Teleport Effect(Clone)"));
            Assert.Null(AudioScare.instance.clip);

            // Looking straight down leaves no place in view, so a sound plays instead.
            Round.Start(1);
            // A pitch of 90° points the camera straight down.
            Camera.main.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            Round.Only(Plugin.FakeEnemies);
            Assert.True(Round.PlayUntil(() => Round.Log.Contains("ingen plats för fiende, ljud i stället."), 11f));
            Assert.Contains("Hallucination: ljud (", Round.Log);
            Assert.Null(Round.Find("Paranoia Enemy"));

            // A second scare within ScareCooldown (15 s) does nothing.
            Round.Play(15.5f);
            ScareEffect.Play();
            float first = AudioScare.instance.time;
            // The first scare plays at once and stamps the current time.
            Assert.Equal(Time.time, first);
            // 14 s is inside the 15 s cooldown, so the second call leaves the scare time
            // unchanged.
            Round.Play(14f);
            ScareEffect.Play();
            Assert.Equal(first, AudioScare.instance.time);
            // Now 15.5 s have passed since the first scare, so the third call plays again.
            Round.Play(1.5f);
            ScareEffect.Play();
            Assert.Equal(Time.time, AudioScare.instance.time);
        }

        [Fact]
        public void FakeTeammateTurnsSpeaksAndVanishes()
        {
            PlayerAvatar player = Round.Start(1);
            // The figure copies this teammate's look and voice.
            PlayerAvatar teammate = GameDirector.instance.PlayerList[1];
            player.transform.position = Vector3.zero;
            Transform figure = Round.Appear(Plugin.FakeTeammates, "Paranoia Teammate");
            Transform view = Camera.main.transform;

            Assert.Contains("Hallucination: Teammate 1 vid", Round.Log);
            Assert.Equal(new[] { "Body", "Head", "Legs" }, figure.GetComponentsInChildren<MeshRenderer>(true).Select(r => r.name).OrderBy(n => n));
            // At first the figure stands side-on, 85 to 95° away from facing the camera.
            Assert.InRange(Vector3.Angle(figure.forward, Round.Flat(view.position - figure.position)), 85f, 95f);

            Round.Look(player, figure.position);
            // After 2.4 s of being looked at, it has turned to within 3° of the camera and has
            // spoken.
            Round.Play(2.4f);
            Assert.True(Vector3.Angle(figure.forward, Round.Flat(view.position - figure.position)) < 3f);
            TTSVoice voice = figure.GetComponentsInChildren<TTSVoice>(true).Single();
            Assert.Equal(teammate.voiceChat.ttsAudioSource.pitch, voice.audioSource.pitch);
            // Exactly one of FakeVoice.Lines must appear in the log as the spoken line.
            string line = FakeVoice.Lines.Single(l => Round.Log.Contains("Hallucination säger: \"" + l + "\""));
            TextMeshProUGUI subtitle = WorldSpaceUIParent.instance.GetComponentsInChildren<TextMeshProUGUI>(true).Single();
            // Assert.StartsWith takes the expected start first, so this checks that the subtitle
            // so far is a leading part of the line.
            Assert.StartsWith(subtitle.text, line);

            // Within 8 s the figure vanishes; by then the subtitle shows the whole line and the
            // voice has stopped.
            Assert.True(Round.PlayUntil(() => figure == null, 8f));
            Assert.Equal(line, subtitle.text);
            Assert.False(voice.isSpeaking);
            Assert.NotNull(Round.Find("Teleport Effect(Clone)"));
        }

        [Fact]
        public void FakeTeammateRulesDoubleSilenceAndComingClose()
        {
            // With no living teammate the copy is of the player; with TeammateVoice off it stays
            // silent and still goes.
            PlayerAvatar player = Round.Start(1);
            // With the only teammate dead, there is no living player to copy.
            GameDirector.instance.PlayerList[1].deadSet = true;
            player.transform.position = Vector3.zero;
            Plugin.TeammateVoice.Value = false;
            Transform figure = Round.Appear(Plugin.FakeTeammates, "Paranoia Teammate");
            Assert.Contains("Hallucination: dubbelgångare vid", Round.Log);
            Round.Look(player, figure.position);
            // With TeammateVoice off, the figure still vanishes within 5 s of being looked at,
            // though it never speaks.
            Assert.True(Round.PlayUntil(() => figure == null, 5f));
            Assert.DoesNotContain("säger", Round.Log);

            // Coming within 2 m while it turns makes it go before it speaks.
            player = Round.Start(1);
            player.transform.position = Vector3.zero;
            figure = Round.Appear(Plugin.FakeTeammates, "Paranoia Teammate");
            Round.Look(player, figure.position);
            Round.Play(1f);
            // Puts the player 1 m from the figure on the flat plane, inside the 2 m limit, after
            // only 1 s of turning.
            player.transform.position = figure.position + Round.Flat(player.transform.position - figure.position).normalized;
            Round.Play(0.05f);
            Assert.True(figure == null);
            Assert.DoesNotContain("säger", Round.Log);
        }
    }
}
