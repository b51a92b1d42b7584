// Stand-in for the game's own classes that the plugin calls: plain fields that the host sets, the
// few calls the plugin makes, and singletons set in Awake. Not the game's code.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class PlayerAvatar : MonoBehaviour
{
    /// <summary>The local player: the first player of a level.</summary>
    public static PlayerAvatar instance;
    public bool deadSet;
    public bool isDisabled;
    public string playerName;
    public RoomVolumeCheck RoomVolumeCheck = new RoomVolumeCheck();
    public FlashlightController flashlightController = new FlashlightController();
    public PlayerHealth playerHealth = new PlayerHealth();
    public PlayerDeathHead playerDeathHead = new PlayerDeathHead();
    public PlayerAvatarVisuals playerAvatarVisuals;
    public PlayerVoiceChat voiceChat;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }
}

public class RoomVolumeCheck
{
    public bool inTruck;
}

public class FlashlightController
{
    public bool LightActive = true;
}

public class PlayerHealth
{
    public int health = 100;
    public int maxHealth = 100;
}

public class PlayerDeathHead
{
    public AudioClip seenSound;
}

public class PlayerAvatarVisuals : MonoBehaviour
{
    public Transform TTSTransform;
}

public class PlayerAvatarTalkAnimation : MonoBehaviour
{
    public GameObject objectToRotate;
    public float rotationMaxAngle = 45f;
}

public class PlayerVoiceChat : MonoBehaviour
{
    public GameObject TTSprefab;
    public AudioMixerGroup mixerTTSSound;
    public AudioSource ttsAudioSource;
}

/// <summary>Speaks a line word by word, one word every <see cref="WordSeconds"/>.</summary>
public class TTSVoice : MonoBehaviour
{
    public const float WordSeconds = 0.4f;
    public AudioSource audioSource;
    /// <summary>The words spoken so far.</summary>
    public string voiceText;
    /// <summary>When the current word began.</summary>
    public float currentWordTime;
    public bool isSpeaking;
    private string[] words;
    private int word;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void TTSSpeakNow(string text, bool crouch, string voice)
    {
        words = text.Split(' ');
        word = 0;
        audioSource.clip = AudioClip.Create(text, (int)(words.Length * WordSeconds * 44100), 1, 44100, false);
        audioSource.Play();
        Say();
    }

    private void Update()
    {
        if (isSpeaking && Time.time - currentWordTime >= WordSeconds)
        {
            word++;
            isSpeaking = false;
            if (word < words.Length)
            {
                Say();
            }
        }
    }

    private void Say()
    {
        isSpeaking = true;
        voiceText = string.Join(" ", words, 0, word + 1);
        currentWordTime = Time.time;
    }
}

public class AudioLowPassLogic : MonoBehaviour
{
    public bool Fetch;
    public AudioSource AudioSource;

    public void Setup()
    {
        if (Fetch)
        {
            AudioSource = GetComponent<AudioSource>();
        }
    }
}

public class WorldSpaceUIParent : MonoBehaviour
{
    public static WorldSpaceUIParent instance;
    public GameObject TTSPrefab;

    private void Awake()
    {
        instance = this;
    }
}

public class WorldSpaceUITTS : MonoBehaviour
{
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public gameState currentState = gameState.Main;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();
    public CameraShake CameraImpact = new CameraShake();
    public CameraShake CameraShake = new CameraShake();

    private void Awake()
    {
        instance = this;
    }

    public enum gameState
    {
        Load = 0,
        Main = 1
    }
}

/// <summary>Keeps its last shake so that a host can see it.</summary>
public class CameraShake
{
    public float strength;
    public float time = -1f;

    public void Shake(float strength, float time)
    {
        this.strength = strength;
        this.time = Time.time;
    }
}

public class RoundDirector : MonoBehaviour
{
    private void Start()
    {
    }
}

public static class SemiFunc
{
    public static bool RunIsLevel() => LevelGenerator.Instance != null;

    public static bool IsMultiplayer() => GameDirector.instance != null && GameDirector.instance.PlayerList.Count > 1;

    /// <summary>A plain projection through the main camera onto a canvas centred on the view.</summary>
    public static Vector2 UIWorldToCanvasPosition(Vector3 worldPosition)
    {
        Vector3 local = Camera.main.transform.InverseTransformPoint(worldPosition);
        return local.z > 0f ? new Vector2(local.x / local.z * 960f, local.y / local.z * 960f) : new Vector2(-10000f, -10000f);
    }
}

public class MapToolController : MonoBehaviour
{
    public static MapToolController instance;
    public bool Active;

    private void Awake()
    {
        instance = this;
    }
}

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public List<EnemySetup> enemiesDifficulty1 = new List<EnemySetup>();
    public List<EnemySetup> enemiesDifficulty2 = new List<EnemySetup>();
    public List<EnemySetup> enemiesDifficulty3 = new List<EnemySetup>();

    private void Awake()
    {
        instance = this;
    }
}

public class EnemySetup
{
    public List<PrefabRef> spawnObjects = new List<PrefabRef>();
}

public class PrefabRef
{
    public GameObject Prefab;

    public bool IsValid() => Prefab != null;
}

public class AudioManager
{
    public enum AudioType
    {
        Default = 0,
        Detection = 1,
        Chatter = 2
    }
}

public class Sound
{
    public AudioSource Source;
    public AudioClip[] Sounds;
    public float SpatialBlend;
    public AudioManager.AudioType Type;
    public float OffscreenVolume = 1f;
    public float OffscreenFalloff = 1f;

    /// <summary>Plays one of <see cref="Sounds"/>; with no Source, on a new one at the position.</summary>
    public AudioSource Play(Vector3 position, float volumeMultiplier, float falloffMultiplier, float offscreenVolumeMultiplier, float offscreenFalloffMultiplier)
    {
        AudioSource source = Source;
        if (source == null)
        {
            source = new GameObject("Sound") { transform = { position = position } }.AddComponent<AudioSource>();
            source.spatialBlend = SpatialBlend;
        }

        source.clip = Sounds[Random.Range(0, Sounds.Length)];
        source.volume = volumeMultiplier;
        source.Play();
        return source;
    }
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public List<LevelPoint> LevelPathPoints = new List<LevelPoint>();

    private void Awake()
    {
        Instance = this;
    }
}

public class LevelPoint : MonoBehaviour
{
    public bool inStartRoom;
    public bool Truck;
}

public class AssetManager : MonoBehaviour
{
    public static AssetManager instance;
    public GameObject prefabTeleportEffect;

    private void Awake()
    {
        instance = this;
    }
}

/// <summary>Keeps its last call so that a host can see it.</summary>
public class AudioScare : MonoBehaviour
{
    public static AudioScare instance;
    public AudioClip clip;
    public float time = -1f;

    private void Awake()
    {
        instance = this;
    }

    public void PlayCustom(AudioClip clip, float volume, float distance)
    {
        this.clip = clip;
        time = Time.time;
    }
}

/// <summary>Keeps its last override so that a host can see it.</summary>
public class CameraZoom : MonoBehaviour
{
    public static CameraZoom Instance;
    public float zoom;
    public float time = -1f;

    private void Awake()
    {
        Instance = this;
    }

    public void OverrideZoomSet(float zoom, float time, float speedIn, float speedOut, GameObject obj, int priority)
    {
        this.zoom = zoom;
        this.time = Time.time;
    }
}

/// <summary>Keeps its last overrides so that a host can see them.</summary>
public class PostProcessing : MonoBehaviour
{
    public static PostProcessing Instance;
    public float vignette;
    public float saturation;
    public float contrast;
    public float time = -1f;

    private void Awake()
    {
        Instance = this;
    }

    public void VignetteOverride(Color color, float intensity, float smoothness, float speedIn, float speedOut, float time, GameObject obj, int priority)
    {
        vignette = intensity;
        this.time = Time.time;
    }

    public void SaturationOverride(float amount, float speedIn, float speedOut, float time, GameObject obj, int priority)
    {
        saturation = amount;
    }

    public void ContrastOverride(float amount, float speedIn, float speedOut, float time, GameObject obj, int priority)
    {
        contrast = amount;
    }
}
