// Stand-in for the Unity engine's rendering, animation, audio, texture and UI components
// (UnityEngine, UnityEngine.Audio, UnityEngine.UI and TextMeshPro's TMPro): the members that the
// plugin calls, as plain data. Nothing is drawn or heard; a host reads the fields.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;

        /// <summary>Freezes the current pose into <paramref name="mesh"/>.</summary>
        public void BakeMesh(Mesh mesh)
        {
            // Only renames the target mesh, while Unity's BakeMesh writes the renderer's current
            // posed vertices into it.
            mesh.name = sharedMesh != null ? sharedMesh.name + " (baked)" : "baked";
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class Mesh : Object
    {
    }

    public sealed class Material : Object
    {
    }

    public sealed class Light : Behaviour
    {
    }

    public sealed class LODGroup : Component
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    public sealed class RuntimeAnimatorController : Object
    {
        /// <summary>Stand-in only: the controller's parameters, which its animators expose.</summary>
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
    }

    public enum AnimatorControllerParameterType
    {
        Bool = 4,
        Trigger = 9
    }

    public sealed class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;

        public int nameHash => Animator.StringToHash(name);
    }

    public sealed class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        private Dictionary<int, bool> values;

        public AnimatorControllerParameter[] parameters => runtimeAnimatorController != null ? runtimeAnimatorController.parameters : new AnimatorControllerParameter[0];

        public static int StringToHash(string name)
        {
            // Gives different ids from Unity's StringToHash, so these ids match only within this
            // stub.
            return name.Aggregate(17, (hash, c) => hash * 31 + c);
        }

        public void SetTrigger(int id)
        {
            // The trigger stays set until it is overwritten; in Unity a trigger resets once a
            // transition consumes it.
            SetBool(id, true);
        }

        public void SetBool(int id, bool value)
        {
            (values = values ?? new Dictionary<int, bool>())[id] = value;
        }

        /// <summary>Whether a bool, or a trigger, is set.</summary>
        public bool GetBool(int id)
        {
            return values != null && values.TryGetValue(id, out bool value) && value;
        }
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public enum FFTWindow
    {
        BlackmanHarris = 5
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public float spatialBlend;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        private float playedAt = float.NaN;

        /// <summary>While the clip lasts after Play.</summary>
        public bool isPlaying => clip != null && Time.time - playedAt < clip.length;

        public void Play()
        {
            playedAt = Time.time;
        }

        /// <summary>A flat spectrum at the source's volume while it plays, else silence.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = isPlaying ? volume * 0.05f : 0f;
            }
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Clamp = 1
    }

    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; internal set; }

        public int height { get; internal set; }

        public TextureWrapMode wrapMode;
    }

    public static class ImageConversion
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>Takes the PNG's size from its header; false for data that is not a PNG.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // Data that is not a PNG gives false, while Unity's LoadImage also loads JPEG. No
            // pixels are read, only the size.
            if (data.Length < 24 || !data.Take(8).SequenceEqual(Signature))
            {
                return false;
            }

            tex.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            tex.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixerGroup : Object
    {
    }
}

namespace UnityEngine.UI
{
    public sealed class CanvasScaler : Behaviour
    {
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;

        public enum ScaleMode
        {
            ScaleWithScreenSize = 1
        }
    }

    public sealed class RawImage : Behaviour
    {
        public Texture2D texture;
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => (RectTransform)transform;
    }
}

namespace TMPro
{
    public sealed class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
        public UnityEngine.Color color = UnityEngine.Color.white;
    }
}
