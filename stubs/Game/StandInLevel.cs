// Stand-in only: builds the small level that a host plays a round in, in place of the game's own
// level generation. A 60 x 60 m floor with walls, path points, the game's directors, the local
// player (with the main camera at eye height) and teammates, all starting at the truck. The
// assets (enemy prefabs, effects, voices) are built once and kept, as a game's assets are.
using UnityEngine;
using UnityEngine.Audio;
using TMPro;

public static class StandInLevel
{
    public static readonly Vector3 Truck = new Vector3(0f, 0f, -20f);
    private static GameObject assets;
    private static GameObject enemyA;
    private static GameObject enemyB;
    private static GameObject teleportEffect;
    private static GameObject tts;
    private static GameObject ttsText;
    private static AudioMixerGroup mixer;
    private static AudioClip seenSound;

    /// <summary>Unloads the last level and builds a new one with the local player and N teammates.</summary>
    public static void Build(int teammates)
    {
        Engine.UnloadScene();
        if (assets == null)
        {
            BuildAssets();
        }

        Wall("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(60f, 1f, 60f));
        Wall("Wall North", new Vector3(0f, 2f, 30f), new Vector3(60f, 4f, 1f));
        Wall("Wall South", new Vector3(0f, 2f, -30f), new Vector3(60f, 4f, 1f));
        Wall("Wall East", new Vector3(30f, 2f, 0f), new Vector3(1f, 4f, 60f));
        Wall("Wall West", new Vector3(-30f, 2f, 0f), new Vector3(1f, 4f, 60f));
        Wall("Crate", new Vector3(-12f, 1f, -8f), new Vector3(2f, 2f, 2f));

        LevelGenerator generator = Add<LevelGenerator>("Level Generator", Vector3.zero);
        for (int x = -24; x <= 24; x += 8)
        {
            for (int z = -24; z <= 24; z += 8)
            {
                generator.LevelPathPoints.Add(Add<LevelPoint>("Level Point", new Vector3(x, 0f, z)));
            }
        }

        LevelPoint truck = Add<LevelPoint>("Level Point Truck", Truck);
        truck.Truck = true;
        LevelPoint startRoom = Add<LevelPoint>("Level Point Start Room", Truck + new Vector3(0f, 0f, 5f));
        startRoom.inStartRoom = true;
        generator.LevelPathPoints.Add(truck);
        generator.LevelPathPoints.Add(startRoom);

        Add<GameDirector>("Game Director", Vector3.zero);
        Add<RoundDirector>("Round Director", Vector3.zero);
        Add<MapToolController>("Map Tool", Vector3.zero);
        Add<AudioScare>("Audio Scare", Vector3.zero);
        Add<CameraZoom>("Camera Zoom", Vector3.zero);
        Add<PostProcessing>("Post Processing", Vector3.zero);
        Add<AssetManager>("Asset Manager", Vector3.zero).prefabTeleportEffect = teleportEffect;
        Add<WorldSpaceUIParent>("World Space UI", Vector3.zero).TTSPrefab = ttsText;
        EnemyDirector enemies = Add<EnemyDirector>("Enemy Director", Vector3.zero);
        enemies.enemiesDifficulty1.Add(Setup(enemyA));
        enemies.enemiesDifficulty2.Add(Setup(enemyB, enemyA));
        enemies.enemiesDifficulty3.Add(Setup((GameObject)null));

        for (int i = 0; i <= teammates; i++)
        {
            Player(i);
        }
    }

    private static void BuildAssets()
    {
        assets = new GameObject("Assets");
        assets.SetActive(false);
        Object.DontDestroyOnLoad(assets);
        Sound footstep = Sound("enemy footstep", 1f, AudioManager.AudioType.Default);
        enemyA = Enemy("Enemy A", footstep);
        enemyB = Enemy("Enemy B", footstep);
        teleportEffect = Child(assets.transform, "Teleport Effect", Vector3.zero);
        mixer = new AudioMixerGroup { name = "TTS" };
        seenSound = Clip("death head seen", 1f);

        tts = Child(assets.transform, "TTS", Vector3.zero);
        tts.AddComponent<AudioSource>();
        tts.AddComponent<TTSVoice>();
        tts.AddComponent<AudioLowPassLogic>();
        ttsText = new GameObject("TTS Text", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(WorldSpaceUITTS));
        ttsText.transform.SetParent(assets.transform, false);
        PlayerVoiceChat voice = Child(assets.transform, "Voice", Vector3.zero).AddComponent<PlayerVoiceChat>();
        voice.TTSprefab = tts;
        voice.mixerTTSSound = mixer;
        Resources.Add("Voice", voice.gameObject);
    }

    /// <summary>
    /// An enemy prefab: renderers, a collider, an animator whose controller has an attack trigger,
    /// and a script with Sound fields.
    /// </summary>
    private static GameObject Enemy(string name, Sound footstep)
    {
        GameObject enemy = Child(assets.transform, name, Vector3.zero);
        enemy.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
        StandInEnemy sounds = enemy.AddComponent<StandInEnemy>();
        sounds.attackSound = Sound(name + " attack", 1.2f, AudioManager.AudioType.Default);
        sounds.roamSound = Sound(name + " roam", 2f, AudioManager.AudioType.Default);
        sounds.noticeSound = Sound(name + " notice", 1f, AudioManager.AudioType.Detection);
        sounds.footstepSound = footstep;
        Part(enemy.transform, name + " body", Vector3.up, false);
        GameObject rig = Part(enemy.transform, name + " rig", Vector3.zero, true);
        rig.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
        {
            name = name + " Controller",
            parameters = new[]
            {
                new AnimatorControllerParameter { name = "Walking", type = AnimatorControllerParameterType.Bool },
                new AnimatorControllerParameter { name = "Attack", type = AnimatorControllerParameterType.Trigger }
            }
        };
        return enemy;
    }

    private static void Player(int index)
    {
        PlayerAvatar player = Add<PlayerAvatar>(index == 0 ? "Player" : "Teammate " + index, Truck + new Vector3(index * 1.5f, 0f, 0f));
        player.playerName = index == 0 ? "Player" : "Teammate " + index;
        player.playerDeathHead.seenSound = seenSound;
        GameDirector.instance.PlayerList.Add(player);

        player.voiceChat = player.gameObject.AddComponent<PlayerVoiceChat>();
        player.voiceChat.TTSprefab = tts;
        player.voiceChat.mixerTTSSound = mixer;
        player.voiceChat.ttsAudioSource = Child(player.transform, "TTS Source", Vector3.up * 1.6f).AddComponent<AudioSource>();
        player.voiceChat.ttsAudioSource.pitch = 1f + 0.1f * index;

        GameObject visuals = Child(player.transform, "Visuals", Vector3.zero);
        player.playerAvatarVisuals = visuals.AddComponent<PlayerAvatarVisuals>();
        Part(visuals.transform, "Body", Vector3.up, false);
        Part(visuals.transform, "Legs", Vector3.up * 0.4f, true);
        GameObject head = Part(visuals.transform, "Head", Vector3.up * 1.6f, false);
        Part(visuals.transform, "Grabber Beam", Vector3.up, false).GetComponent<Renderer>().enabled = false;
        visuals.AddComponent<PlayerAvatarTalkAnimation>().objectToRotate = head;
        player.playerAvatarVisuals.TTSTransform = Child(head.transform, "TTS Point", new Vector3(0f, 0f, 0.2f)).transform;
        if (index == 0)
        {
            Child(player.transform, "Camera", Vector3.up * 1.6f).AddComponent<Camera>();
        }
    }

    private static T Add<T>(string name, Vector3 position) where T : Component
    {
        return new GameObject(name) { transform = { position = position } }.AddComponent<T>();
    }

    private static GameObject Child(Transform parent, string name, Vector3 localPosition)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent, false);
        child.transform.localPosition = localPosition;
        return child;
    }

    /// <summary>A visible part: a mesh with its renderer, or a skinned renderer.</summary>
    private static GameObject Part(Transform parent, string name, Vector3 localPosition, bool skinned)
    {
        GameObject part = Child(parent, name, localPosition);
        Mesh mesh = new Mesh { name = name };
        Material[] materials = { new Material { name = name } };
        if (skinned)
        {
            SkinnedMeshRenderer renderer = part.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = mesh;
            renderer.sharedMaterials = materials;
        }
        else
        {
            part.AddComponent<MeshFilter>().sharedMesh = mesh;
            part.AddComponent<MeshRenderer>().sharedMaterials = materials;
        }

        return part;
    }

    private static void Wall(string name, Vector3 center, Vector3 size)
    {
        Add<BoxCollider>(name, center).size = size;
    }

    private static EnemySetup Setup(params GameObject[] prefabs)
    {
        EnemySetup setup = new EnemySetup();
        foreach (GameObject prefab in prefabs)
        {
            setup.spawnObjects.Add(new PrefabRef { Prefab = prefab });
        }

        return setup;
    }

    private static Sound Sound(string clip, float seconds, AudioManager.AudioType type)
    {
        return new Sound { Sounds = new[] { Clip(clip, seconds) }, SpatialBlend = 1f, Type = type };
    }

    private static AudioClip Clip(string name, float seconds)
    {
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }
}

/// <summary>Stand-in only: an enemy's script with its Sound fields; it needs its collider.</summary>
[RequireComponent(typeof(BoxCollider))]
public class StandInEnemy : MonoBehaviour
{
    public Sound attackSound;
    public Sound roamSound;
    public Sound noticeSound;
    public Sound footstepSound;
}
