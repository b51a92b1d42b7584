/*
 * Spawns a short-lived fake figure near the player and makes it react once the player looks at it
 * or comes close. The figure is either a stripped copy of an enemy prefab or a frozen copy of a
 * teammate's avatar. FromPrefab and FromAvatar both go through Create and then build the visuals;
 * if nothing visible results, they destroy the object and return null. LateUpdate runs a phase
 * machine that starts in Waiting. On reveal, an enemy lunges (Attacking), while a teammate slowly
 * turns toward the camera (Turning) and then talks through FakeVoice (Speaking). Each phase ends
 * in Poof or Destroy, and OnDestroy frees the meshes baked for teammate copies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Paranoia
{
    internal sealed class FakeFigure : MonoBehaviour
    {
        /// <summary>
        /// Degrees allowed between the camera's forward vector and the line to the figure's eyes
        /// for that frame to count as staring.
        /// </summary>
        private const float StareAngle = 12f;
        /// <summary>
        /// Seconds of continuous staring needed before the figure reveals itself.
        /// </summary>
        private const float StareSeconds = 0.2f;
        /// <summary>
        /// World units from the camera to a point one unit above the figure's origin; closer than
        /// this reveals the figure even without a stare.
        /// </summary>
        private const float RevealDistance = 4.5f;
        private const float TurnSeconds = 1.8f;
        /// <summary>
        /// Total time spent in Attacking before the figure poofs; the lunge itself only uses the
        /// first 0.35 s of it.
        /// </summary>
        private const float AttackSeconds = 0.9f;

        /// <summary>
        /// Static and shared by every figure, so each animator controller's parameter list is
        /// logged only once per controller name.
        /// </summary>
        private static readonly HashSet<string> loggedParameters = new HashSet<string>();

        private Kind kind;
        private Phase phase;
        private float lifetime;
        /// <summary>
        /// Time.time at creation; it is checked against lifetime only while Waiting, so a revealed
        /// figure is no longer bound by its lifetime.
        /// </summary>
        private float born;
        /// <summary>
        /// Seconds of uninterrupted staring; any frame without a stare resets it to zero.
        /// </summary>
        private float stared;
        /// <summary>
        /// Grows every LateUpdate and is reset on each phase change, so all phase timings count
        /// from entering that phase.
        /// </summary>
        private float phaseTime;
        private Sound attackSound;
        private PlayerAvatar source;
        private TTSVoice voice;
        private Transform mouth;
        private Transform head;
        /// <summary>
        /// The copied head's pose at creation; AnimateHead tilts relative to this rather than
        /// accumulating rotation.
        /// </summary>
        private Quaternion headRest;
        private Quaternion turnFrom;
        private Vector3 lungeFrom;
        private Vector3 lungeTo;
        /// <summary>
        /// Default tilt limit, replaced by the talk animation's rotationMaxAngle when CopyPose
        /// finds a head.
        /// </summary>
        private float headMaxAngle = 45f;
        /// <summary>
        /// Reused buffer for GetSpectrumData, which needs a power-of-two length between 64 and
        /// 8192.
        /// </summary>
        private readonly float[] spectrum = new float[256];
        private readonly List<Animator> animators = new List<Animator>();
        /// <summary>
        /// Meshes created by BakeMesh in CopyPose; they belong to this figure and are destroyed in
        /// OnDestroy.
        /// </summary>
        private readonly List<Mesh> bakedMeshes = new List<Mesh>();

        /// <summary>
        /// Builds an enemy figure with a 10 s lifetime, and snaps it to face the camera at once
        /// because an amount of 1 makes the slerp reach its target.
        /// </summary>
        internal static FakeFigure FromPrefab(GameObject prefab, Vector3 position, Sound attack)
        {
            FakeFigure figure = Create("Paranoia Enemy", position, Kind.Enemy, 10f);
            figure.attackSound = attack;
            if (!figure.CloneVisuals(prefab))
            {
                Destroy(figure.gameObject);
                return null;
            }
            figure.FaceCamera(1f);
            return figure;
        }

        /// <summary>
        /// Builds a teammate figure with a 20 s lifetime. If no renderer could be copied, it
        /// returns null.
        /// </summary>
        internal static FakeFigure FromAvatar(PlayerAvatar source, Vector3 position)
        {
            FakeFigure figure = Create("Paranoia Teammate", position, Kind.Teammate, 20f);
            figure.source = source;
            if (figure.CopyPose(source.playerAvatarVisuals) == 0)
            {
                Destroy(figure.gameObject);
                return null;
            }
            figure.FaceCamera(1f);
            // After facing the camera, the figure is turned 90 degrees left or right at random so
            // it stands side-on; the Turning phase later slerps it back toward the camera.
            figure.transform.rotation *= Quaternion.Euler(0f, Random.value < 0.5f ? 90f : -90f, 0f);
            return figure;
        }

        private static FakeFigure Create(string name, Vector3 position, Kind kind, float lifetime)
        {
            GameObject go = new GameObject(name) { transform = { position = position } };
            FakeFigure figure = go.AddComponent<FakeFigure>();
            figure.kind = kind;
            figure.lifetime = lifetime;
            figure.born = Time.time;
            return figure;
        }

        private bool CloneVisuals(GameObject prefab)
        {
            // The copy is instantiated under an inactive holder, so it starts inactive in the
            // hierarchy and its scripts do not get Awake or OnEnable before Strip removes them.
            GameObject holder = new GameObject("Paranoia Holder");
            holder.SetActive(false);
            GameObject copy = Instantiate(prefab, holder.transform, false);
            copy.transform.localPosition = Vector3.zero;
            copy.transform.localRotation = Quaternion.identity;
            Strip(copy);
            int renderers = 0;
            // Counts enabled renderers, including those on inactive children; a prefab with none
            // would be invisible, so it is rejected.
            foreach (Renderer renderer in copy.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer.enabled) renderers++;
            }
            if (renderers == 0)
            {
                Destroy(holder);
                return false;
            }
            // Reparenting under the active figure activates the copy, and the now empty holder is
            // destroyed.
            copy.transform.SetParent(transform, false);
            Destroy(holder);
            // Animators are kept so Attack can drive their parameters on reveal.
            animators.AddRange(copy.GetComponentsInChildren<Animator>(true));
            return true;
        }

        /// <summary>
        /// Removes every component that is not a kept type and not required by a sibling. Removing
        /// one component can free others it required, so the loop runs up to 8 passes and stops
        /// early once a pass removes nothing. DestroyImmediate is used so the next pass's query
        /// already sees the removals. The null check skips missing-script slots.
        /// </summary>
        private static void Strip(GameObject root)
        {
            for (int pass = 0; pass < 8; pass++)
            {
                bool removed = false;
                foreach (Component component in root.GetComponentsInChildren<Component>(true))
                {
                    if (component == null || Keep(component) || RequiredByOther(component))
                        continue;
                    DestroyImmediate(component);
                    removed = true;
                }
                if (!removed) break;
            }
        }

        /// <summary>
        /// Looks at the RequireComponent attributes of the other components on the same GameObject.
        /// IsInstanceOfType lets subclasses count, so a requirement for Collider protects a
        /// BoxCollider.
        /// </summary>
        private static bool RequiredByOther(Component target)
        {
            foreach (Component component in target.GetComponents<Component>())
            {
                if (component == null || component == target) continue;
                foreach (RequireComponent requirement in component.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                {
                    if (Matches(requirement.m_Type0, target) || Matches(requirement.m_Type1, target) ||
                        Matches(requirement.m_Type2, target))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool Matches(System.Type type, Component component)
        {
            return type != null && type.IsInstanceOfType(component);
        }

        private static bool Keep(Component component)
        {
            // Only transforms, mesh rendering, animators, lights and LOD groups survive, so the
            // copy can be seen and animated but runs no behaviour of its own.
            return component is Transform || component is MeshFilter || component is MeshRenderer ||
                   component is SkinnedMeshRenderer || component is Animator || component is Light || component is LODGroup;
        }

        /// <summary>
        /// Builds a static snapshot of the avatar. Each enabled, active mesh or skinned renderer
        /// becomes a plain MeshFilter and MeshRenderer under a new Model child, placed in the
        /// avatar root's local space so the current pose is kept. Skinned meshes are baked in their
        /// current pose. The return value is the number of copied parts, and zero tells FromAvatar
        /// to give up.
        /// </summary>
        private int CopyPose(PlayerAvatarVisuals visuals)
        {
            Transform source = visuals.transform;
            Transform model = new GameObject("Model").transform;
            model.SetParent(transform, false);
            // The model takes the source's world scale, and each part's scale is divided by it, so
            // world sizes match. For example, a source scale of 2 and a renderer lossy scale of 4
            // give a local scale of 2 and a world scale of 4 again.
            model.localScale = source.lossyScale;

            int copied = 0;
            PlayerAvatarTalkAnimation talk = visuals.GetComponent<PlayerAvatarTalkAnimation>();
            // The head is the object the avatar's talk animation rotates; without one, no head is
            // built and AnimateHead does nothing.
            Transform sourceHead = talk != null && talk.objectToRotate != null ? talk.objectToRotate.transform : null;
            if (sourceHead != null)
            {
                head = new GameObject("Head").transform;
                head.SetParent(model, false);
                head.localPosition = source.InverseTransformPoint(sourceHead.position);
                head.localRotation = Quaternion.Inverse(source.rotation) * sourceHead.rotation;
                headRest = head.localRotation;
                headMaxAngle = talk.rotationMaxAngle;
            }
            mouth = new GameObject("Mouth").transform;
            mouth.SetParent(model, false);
            // The mouth marks where the fake voice is attached; when the avatar has no TTS
            // transform, it sits 1.6 units above the model root.
            mouth.localPosition = visuals.TTSTransform != null
                ? source.InverseTransformPoint(visuals.TTSTransform.position)
                : Vector3.up * 1.6f;

            List<KeyValuePair<Transform, bool>> parts = new List<KeyValuePair<Transform, bool>>();
            foreach (Renderer renderer in source.GetComponentsInChildren<Renderer>(true))
            {
                Mesh mesh = null;
                if (renderer is MeshRenderer)
                {
                    mesh = renderer.GetComponent<MeshFilter>()?.sharedMesh;
                }
                else if (renderer is SkinnedMeshRenderer skinned)
                {
                    // Baking happens before the enabled and active check, so a skipped skinned
                    // renderer still yields a mesh; it is tracked in bakedMeshes either way and
                    // freed with the figure.
                    mesh = new Mesh();
                    skinned.BakeMesh(mesh);
                    bakedMeshes.Add(mesh);
                }
                if (mesh == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy) continue;

                GameObject copy = new GameObject(renderer.name);
                copy.transform.SetParent(model, false);
                copy.transform.localPosition = source.InverseTransformPoint(renderer.transform.position);
                copy.transform.localRotation = Quaternion.Inverse(source.rotation) * renderer.transform.rotation;
                copy.transform.localScale = Divide(renderer.transform.lossyScale, source.lossyScale);
                copy.AddComponent<MeshFilter>().sharedMesh = mesh;
                copy.AddComponent<MeshRenderer>().sharedMaterials = renderer.sharedMaterials;
                // The flag marks parts that were under the source head, so they can move with the
                // copied head.
                parts.Add(new KeyValuePair<Transform, bool>(copy.transform, sourceHead != null && renderer.transform.IsChildOf(sourceHead)));
                copied++;
            }
            // SetParent with worldPositionStays true keeps each head part where it was placed
            // while making it follow the head's rotation.
            foreach (KeyValuePair<Transform, bool> part in parts)
            {
                if (part.Value) part.Key.SetParent(head, true);
            }
            return copied;
        }

        private void OnDestroy()
        {
            // Baked meshes belong to the figure alone, so they are freed with it.
            foreach (Mesh mesh in bakedMeshes) Destroy(mesh);
        }

        private void LateUpdate()
        {
            // With no main camera there is nothing to react to, so the figure removes itself.
            Camera cam = Camera.main;
            if (cam == null)
            {
                Destroy(gameObject);
                return;
            }
            // The eye point one unit above the origin serves for the distance, stare angle and
            // line-of-sight checks.
            Vector3 eyes = transform.position + Vector3.up;
            Vector3 toFace = eyes - cam.transform.position;
            float distance = toFace.magnitude;
            phaseTime += Time.deltaTime;

            switch (phase)
            {
                case Phase.Waiting:
                    if (Time.time - born > lifetime)
                    {
                        Destroy(gameObject);
                        return;
                    }
                    // Only enemies keep turning toward the camera while waiting; a teammate keeps
                    // its side-on pose until it turns in the Turning phase.
                    if (kind == Kind.Enemy) FaceCamera(1f);
                    // A stare needs the figure within 12 degrees of view centre and no
                    // Default-layer collider between the camera and the eyes; trigger colliders
                    // are ignored.
                    bool stares = Vector3.Angle(cam.transform.forward, toFace) < StareAngle &&
                                  !Physics.Linecast(cam.transform.position, eyes, LayerMask.GetMask("Default"), QueryTriggerInteraction.Ignore);
                    stared = stares ? stared + Time.deltaTime : 0f;
                    if (stared >= StareSeconds || distance < RevealDistance)
                    {
                        Reveal(cam);
                    }
                    break;

                case Phase.Attacking:
                    // Smoothstep easing t²(3−2t) over 0.35 s. For example, phaseTime 0.0875 gives
                    // t 0.25 and an eased 0.15625 of the lunge, and t 0.5 gives 0.5.
                    float t = Mathf.Clamp01(phaseTime / 0.35f);
                    transform.position = Vector3.Lerp(lungeFrom, lungeTo, t * t * (3f - 2f * t));
                    FaceCamera(1f);
                    if (phaseTime >= AttackSeconds)
                    {
                        Poof(3f);
                    }
                    break;

                case Phase.Turning:
                    // If the camera comes within 2 units during the turn, the figure vanishes
                    // instead of finishing it.
                    if (distance < 2f)
                    {
                        Poof(1.5f);
                        break;
                    }
                    float turn = Mathf.Clamp01(phaseTime / TurnSeconds);
                    // The target rotation is recomputed every frame, so the turn follows a moving
                    // camera while still taking TurnSeconds.
                    transform.rotation = Quaternion.Slerp(turnFrom, CameraRotation(), turn * turn * (3f - 2f * turn));
                    if (turn >= 1f)
                    {
                        ScareEffect.Play();
                        // Speak can return null, for instance when the voice setting is off;
                        // Speaking then ends after 1.5 s through the voice == null test.
                        voice = FakeVoice.Speak(mouth != null ? mouth : transform, source);
                        phase = Phase.Speaking;
                        phaseTime = 0f;
                    }
                    break;

                case Phase.Speaking:
                    // A step of three times deltaTime makes the figure track the camera gradually
                    // instead of snapping to it.
                    FaceCamera(Time.deltaTime * 3f);
                    AnimateHead();
                    // && binds tighter than ||, so the figure leaves once 1.5 s have passed and
                    // the voice is gone or silent, or after 8 s at most, or when the camera is
                    // within 2 units.
                    bool done = phaseTime > 1.5f && (voice == null || !voice.isSpeaking) || phaseTime > 8f || distance < 2f;
                    if (done) Poof(1.5f);
                    break;
            }
        }

        /// <summary>
        /// Tilts the head by the loudest spectrum bin of the voice. The peak is doubled, and above
        /// 0.005 the angle is Lerp(0, −headMaxAngle, level·4), which is clamped. For example, a
        /// peak of 0.05 gives level 0.1, factor 0.4 and −18 degrees for a 45 degree limit. A slerp
        /// factor of 100·deltaTime reaches 1 at 100 fps or lower, so the head snaps to that angle.
        /// </summary>
        private void AnimateHead()
        {
            if (head == null) return;
            float angle = 0f;
            AudioSource audio = voice != null ? voice.audioSource : null;
            if (audio != null && audio.isPlaying)
            {
                audio.GetSpectrumData(spectrum, 0, FFTWindow.BlackmanHarris);
                float level = 0f;
                foreach (float sample in spectrum) level = Mathf.Max(level, sample);
                level *= 2f;
                if (level > 0.005f) angle = Mathf.Lerp(0f, -headMaxAngle, level * 4f);
            }
            head.localRotation = Quaternion.Slerp(head.localRotation, headRest * Quaternion.Euler(angle, 0f, 0f), 100f * Time.deltaTime);
        }

        /// <summary>
        /// A teammate switches to Turning and records its starting rotation. An enemy switches to
        /// Attacking, fires its animator hints, plays its sound and the scare effect, and sets up a
        /// horizontal lunge.
        /// </summary>
        private void Reveal(Camera cam)
        {
            phaseTime = 0f;
            if (kind == Kind.Teammate)
            {
                phase = Phase.Turning;
                turnFrom = transform.rotation;
                return;
            }
            phase = Phase.Attacking;
            Attack();
            if (attackSound != null)
            {
                Hallucinations.PlayAt(attackSound, transform.position + Vector3.up);
            }
            ScareEffect.Play();
            Vector3 toCamera = cam.transform.position - transform.position;
            toCamera.y = 0f;
            lungeFrom = transform.position;
            // The lunge length is the horizontal distance to the camera minus 2.5, clamped to
            // 0–1.5. For example, 3.3 units away gives 0.8, 5 units gives 1.5, and under 2.5 the
            // figure stays put.
            lungeTo = transform.position + toCamera.normalized * Mathf.Clamp(toCamera.magnitude - 2.5f, 0f, 1.5f);
        }

        /// <summary>
        /// For each animator, hints are tried in order. The first hint that matches any trigger or
        /// bool parameter name (as a case-insensitive substring) sets every matching parameter of
        /// that hint, and the later hints are skipped. Float and int parameters are never touched.
        /// </summary>
        private void Attack()
        {
            string[] hints = { "attack", "bite", "lunge", "swing", "slash", "grab", "aggro", "chase", "scream", "open_mouth", "notice", "hastarget" };
            foreach (Animator animator in animators)
            {
                if (animator == null || animator.runtimeAnimatorController == null) continue;
                AnimatorControllerParameter[] parameters = animator.parameters;
                // HashSet.Add returns false for a name already seen, which limits logging to the
                // first figure using each controller.
                if (loggedParameters.Add(animator.runtimeAnimatorController.name))
                {
                    List<string> names = new List<string>();
                    foreach (AnimatorControllerParameter parameter in parameters) names.Add(parameter.name + ":" + parameter.type);
                    Plugin.Log.LogInfo("Animator " + animator.runtimeAnimatorController.name + ": " + string.Join(", ", names));
                }
                foreach (string hint in hints)
                {
                    bool done = false;
                    foreach (AnimatorControllerParameter parameter in parameters)
                    {
                        if (!parameter.name.ToLowerInvariant().Contains(hint)) continue;
                        if (parameter.type == AnimatorControllerParameterType.Trigger)
                        {
                            animator.SetTrigger(parameter.nameHash);
                            done = true;
                        }
                        else if (parameter.type == AnimatorControllerParameterType.Bool)
                        {
                            animator.SetBool(parameter.nameHash, true);
                            done = true;
                        }
                    }
                    if (done) break;
                }
            }
        }

        /// <summary>
        /// Spawns the game's teleport effect at chest height and scales it, then destroys the
        /// figure whether or not the effect exists.
        /// </summary>
        private void Poof(float scale)
        {
            GameObject prefab = AssetManager.instance != null ? AssetManager.instance.prefabTeleportEffect : null;
            if (prefab != null)
            {
                GameObject effect = Instantiate(prefab, transform.position + Vector3.up, Quaternion.identity);
                effect.transform.localScale = Vector3.one * scale;
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Returns a yaw-only rotation toward the camera. It falls back to the current rotation
        /// when there is no camera, or when the camera is almost straight above (horizontal offset
        /// under about 0.032 units), which avoids LookRotation on a near-zero vector.
        /// </summary>
        private Quaternion CameraRotation()
        {
            Camera cam = Camera.main;
            if (cam == null) return transform.rotation;
            Vector3 toCamera = cam.transform.position - transform.position;
            toCamera.y = 0f;
            if (toCamera.sqrMagnitude <= 0.001f) return transform.rotation;
            return Quaternion.LookRotation(toCamera.normalized, Vector3.up);
        }

        /// <summary>
        /// The amount is clamped to 0–1; a value of 1 snaps the figure straight to the
        /// camera-facing yaw.
        /// </summary>
        private void FaceCamera(float amount)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, CameraRotation(), Mathf.Clamp01(amount));
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
        }

        private enum Kind
        {
            Enemy = 0,
            Teammate = 1
        }

        private enum Phase
        {
            /// <summary>
            /// Waiting is 0, the field default, so every new figure starts in it.
            /// </summary>
            Waiting = 0,
            Turning = 1,
            Speaking = 2,
            Attacking = 3
        }
    }
}
