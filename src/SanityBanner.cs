/*
 * Draws the sanity meter as two stacked images on its own overlay canvas, shown while the map tool
 * is open. ParanoiaController calls Tick every frame with whether to show it, and calls Destroy
 * when the controller goes away. The canvas is created lazily on the first frame it should be
 * visible, then hidden by fading its alpha rather than being destroyed. The textures come from
 * embedded resources and are kept after the canvas is destroyed, so a new canvas can reuse them.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Paranoia
{
    /// <summary>
    /// Visar sinnesnärvaron som en bild till vänster på skärmen medan kartverktyget är uppe.
    /// Texten färgas grön, gul eller röd efter nivån jämfört med gränsen.
    /// En egen ScreenSpace-Overlay-canvas som tonas in och ut.
    /// </summary>
    internal static class SanityBanner
    {
        private const float Width = 420f;
        private const float FadeSpeed = 6f;

        private static readonly Color Green = new Color(0.45f, 1f, 0.45f);
        private static readonly Color Yellow = new Color(1f, 0.88f, 0.3f);
        private static readonly Color Red = new Color(1f, 0.3f, 0.28f);
        /// <summary>
        /// Carried over between frames and canvases, so the colour changes smoothly instead of
        /// jumping.
        /// </summary>
        private static Color current = Green;

        private static Texture2D frameTexture;
        private static Texture2D textTexture;
        private static GameObject canvasObject;
        private static CanvasGroup group;
        private static RawImage text;

        internal static void Tick(bool show, float sanity, float threshold)
        {
            if (canvasObject == null)
            {
                // Nothing is built until the banner is first shown; if a texture fails to load,
                // Create is tried again on the next shown frame.
                if (!show || !Create())
                {
                    return;
                }

                // Starts transparent so the first appearance fades in.
                group.alpha = 0f;
            }

            // For example, with threshold 70, sanity 70 or more is green, 35 up to 70 is yellow,
            // and below 35 is red.
            Color target = sanity >= threshold ? Green : sanity >= threshold * 0.5f ? Yellow : Red;
            current = Color.Lerp(current, target, Time.deltaTime * 4f);
            text.color = current;
            // At 6 per second, a full fade in or out takes about 0.17 s.
            group.alpha = Mathf.MoveTowards(group.alpha, show ? 1f : 0f, Time.deltaTime * FadeSpeed);
        }

        internal static void Destroy()
        {
            if (canvasObject != null)
            {
                Object.Destroy(canvasObject);
                canvasObject = null;
            }
        }

        private static bool Create()
        {
            // Each texture is loaded once and cached; the assignment inside the condition stores
            // the result before it is tested.
            if (frameTexture == null && (frameTexture = Load("Paranoia.sanity_frame.png")) == null)
            {
                return false;
            }

            if (textTexture == null && (textTexture = Load("Paranoia.sanity_text.png")) == null)
            {
                return false;
            }

            canvasObject = new GameObject("Paranoia Sanity");
            Canvas canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 40;
            // Sizes are in 1920×1080 reference units and scale with the screen, weighting width
            // and height equally.
            CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;
            group = canvasObject.AddComponent<CanvasGroup>();
            group.interactable = false;
            group.blocksRaycasts = false;

            // The frame is added first so the text image, added as the later sibling, is drawn on
            // top of it.
            Image(frameTexture, "Frame");
            text = Image(textTexture, "Text");
            text.color = current;
            return true;
        }

        private static RawImage Image(Texture2D texture, string name)
        {
            GameObject imageObject = new GameObject(name, typeof(RectTransform));
            imageObject.transform.SetParent(canvasObject.transform, false);
            RawImage image = imageObject.AddComponent<RawImage>();
            image.texture = texture;
            image.raycastTarget = false;
            RectTransform rect = image.rectTransform;
            Vector2 anchor = new Vector2(0f, 0.5f);
            rect.anchorMax = anchor;
            rect.anchorMin = anchor;
            rect.pivot = new Vector2(0f, 0.5f);
            rect.anchoredPosition = new Vector2(40f, 0f);
            // The height keeps the texture's aspect ratio; for example, an 840×200 image is drawn
            // 420×100.
            rect.sizeDelta = new Vector2(Width, Width * texture.height / texture.width);
            return image;
        }

        private static Texture2D Load(string resource)
        {
            using (Stream stream = typeof(SanityBanner).Assembly.GetManifestResourceStream(resource))
            {
                if (stream == null)
                {
                    Plugin.Log.LogError(resource + " saknas i DLL:en.");
                    return null;
                }

                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                // The 2×2 size is only a starting size; LoadImage replaces it with the PNG's real
                // size.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!ImageConversion.LoadImage(texture, data))
                {
                    Plugin.Log.LogError("Kunde inte läsa " + resource + ".");
                    return null;
                }

                texture.wrapMode = TextureWrapMode.Clamp;
                // Keeps the cached textures alive across scene loads, since the static fields
                // still refer to them.
                Object.DontDestroyOnLoad(texture);
                return texture;
            }
        }
    }
}
