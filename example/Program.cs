// The host's part: loads the plugin as the loader does (a manager GameObject, AddComponent<Plugin>),
// has the game stand-in build its level, and plays a round frame by frame. The plugin logs to the
// console; the lines that start with a time say what the player sees and hears.
// Usage: dotnet run --project example [teammates, default 1]
using System;
using System.Collections.Generic;
using System.Linq;
using Paranoia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// Plays one 300 s round in 0.05 s frames. Each frame the host first sets the local player's place,
// facing, truck state, flashlight and map tool, then lets the engine run the plugin, then searches
// the scene for what changed. Every report fires on a change only, so the sets and snapshots
// declared here carry state from frame to frame: sources already heard, each figure's first pose,
// the last subtitle, AudioScare's last time, the teleport-effect count and the last scare object.
const float Step = 0.05f;
// A non-numeric argument makes int.Parse throw; 0 gives a single-player round.
int teammates = args.Length > 0 ? int.Parse(args[0]) : 1;
// The same round each time.
UnityEngine.Random.InitState(2);
// Build begins by unloading the last scene, so the manager is added and kept across unloads before
// Build runs.
GameObject manager = new GameObject("BepInEx_Manager");
Object.DontDestroyOnLoad(manager);
manager.AddComponent<Plugin>();
StandInLevel.Build(teammates);
// The first PlayerAvatar to wake claims the instance, and Build creates index 0 first, so this is
// the local player.
PlayerAvatar player = PlayerAvatar.instance;
Transform view = Camera.main.transform;
Vector3 spot = new Vector3(0f, 0f, 4f);
float time = 0f;
HashSet<AudioSource> heard = new HashSet<AudioSource>();
Dictionary<Transform, (string kind, Vector3 position, Quaternion rotation, bool moved)> figures = new Dictionary<Transform, (string, Vector3, Quaternion, bool)>();
string subtitle = "";
// Starts from AudioScare's value before any call, so the first PlayCustom already shows as a
// change.
float scare = AudioScare.instance.time;
int effects = 0;
Transform lastScare = null;

void Say(string text) => Console.WriteLine($"{time,6:0.0} s  {text}");

// Distance and angle on the ground plane, ignoring eye height. For example, with the view at (0,
// 1.6, 4) facing +z, a source at (3, 0, 8) gives offset (3, 0, 4), reported as 5.0 m away, 37°
// from the view.
string Where(Vector3 position)
{
    Vector3 offset = position - view.position;
    offset.y = 0f;
    return $"{offset.magnitude:0.0} m away, {Vector3.Angle(view.forward, offset):0}° from the view";
}

Say(teammates == 0 ? "alone in the truck (single player)" : $"in the truck with {teammates} teammate(s)");
// That is 6000 frames. The time is recomputed from the frame count rather than summed, so rounding
// does not build up.
for (int frame = 1; frame * Step <= 300f; frame++)
{
    time = frame * Step;
    // The player is in the truck for the first 10 s and again from 285 s, when the walk back ends;
    // the flashlight is on only then.
    bool inTruck = time < 10f || time >= 285f;
    player.RoomVolumeCheck.inTruck = inTruck;
    player.flashlightController.LightActive = inTruck;
    if (time < 22f)
    {
        // Lerp clamps its factor, so before 10 s the player stays at the truck. From 10 s it
        // covers the 24 m to the spot in 12 s, about 2 m/s. Between 22 s and 270 s the view turns
        // 15° a second, one full turn every 24 s.
        player.transform.position = Vector3.Lerp(StandInLevel.Truck, spot, (time - 10f) / 12f);
    }
    else if (time >= 270f)
    {
        // The walk back lasts 15 s and ends at 285 s, keeping the last rotation set during the
        // turn.
        player.transform.position = Vector3.Lerp(spot, StandInLevel.Truck, (time - 270f) / 15f);
    }
    else
    {
        // Out alone in the dark, the view turns slowly on the spot.
        player.transform.rotation = Quaternion.Euler(0f, (time - 22f) * 15f, 0f);
    }

    MapToolController.instance.Active = time % 60f >= 55f;
    if (time == 10f || time == 270f)
    {
        Say(time == 10f ? "walks off alone, flashlight off" : "walks back to the truck");
    }

    Engine.PlayFrame(Step);

    // The half-step tolerance picks one frame a minute, at 57 s, while the map tool is up from 55
    // s to 60 s.
    if (Math.Abs(time % 60f - 57f) < Step / 2f)
    {
        CanvasGroup banner = Object.FindAnyObjectByType<CanvasGroup>();
        Color color = Object.FindObjectsOfType<RawImage>().First(image => image.name == "Text").color;
        Say($"screen: map tool up, sanity banner opacity {banner.alpha:0.00}, text colour RGB({color.r:0.00}, {color.g:0.00}, {color.b:0.00})");
    }

    // HashSet.Add inside the filter is true only for an unseen source, so each source is reported
    // on its first playing frame and never on a replay.
    foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>().Where(source => source.isPlaying && heard.Add(source)))
    {
        Say($"hears: \"{source.clip.name}\", {Where(source.transform.position)}");
    }

    Transform[] objects = Object.FindObjectsOfType<Transform>();
    foreach (Transform figure in objects.Where(t => t.name == "Paranoia Enemy" || t.name == "Paranoia Teammate"))
    {
        string kind = figure.name == "Paranoia Enemy" ? "fake enemy" : teammates == 0 ? "double of you" : "fake teammate";
        if (!figures.TryGetValue(figure, out var seen))
        {
            Say($"screen: a {kind} stands {Where(figure.position)}, on the floor at y = {figure.position.y:0.00}");
            figures[figure] = (kind, figure.position, figure.rotation, false);
        }
        else if (!seen.moved && (kind == "fake enemy" ? Vector3.Distance(seen.position, figure.position) > 0.01f : Vector3.Angle(seen.rotation * Vector3.forward, figure.forward) > 1f))
        {
            Say(kind == "fake enemy" ? "screen: the fake enemy lunges at you" : $"screen: the {kind} turns towards you");
            figures[figure] = (kind, seen.position, seen.rotation, true);
        }
    }

    // Keys that compare equal to null are figures destroyed since the last frame. ToList copies
    // them first, because removing entries while enumerating the keys throws.
    foreach (Transform gone in figures.Keys.Where(figure => figure == null).ToList())
    {
        // More teleport-effect clones than at the last removal means this figure left through one.
        int now = objects.Count(t => t.name == "Teleport Effect(Clone)");
        Say(now > effects ? $"screen: the {figures[gone].kind} vanishes in a teleport effect" : $"screen: the {figures[gone].kind} is gone, never looked at");
        effects = now;
        figures.Remove(gone);
    }

    // AudioScare stores Time.time on each PlayCustom, so a changed value means a scare played this
    // frame.
    if (AudioScare.instance.time != scare)
    {
        scare = AudioScare.instance.time;
        Say($"scare: the camera shakes, hears \"{AudioScare.instance.clip.name}\"");
    }

    Transform scareEffect = objects.FirstOrDefault(t => t.name == "Paranoia Scare");
    // Reported once per new scare object, and only when the zoom's stored time equals this frame's
    // Time.time.
    if (scareEffect != null && scareEffect != lastScare && CameraZoom.Instance.time == Time.time)
    {
        lastScare = scareEffect;
        Say($"screen: zoom {CameraZoom.Instance.zoom:0}, vignette {PostProcessing.Instance.vignette:0.0}, saturation {PostProcessing.Instance.saturation:0}, contrast {PostProcessing.Instance.contrast:0}");
    }

    TextMeshProUGUI text = Object.FindAnyObjectByType<TextMeshProUGUI>();
    // Each change of the text is reported, so a line spoken word by word shows once per added
    // word.
    if (text != null && text.text != subtitle && text.text != "")
    {
        subtitle = text.text;
        Say($"screen: subtitle \"{subtitle}\"");
    }
}
