/*
 * Finds world positions for hallucinations using the level's path points and physics queries
 * against the Default layer. Behind picks a point out of view behind the player for sounds and
 * always returns something. InCornerOfEye searches for floor just off to the side of the camera's
 * view with a clear line of sight, and it can fail.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Paranoia
{
    /// <summary>Placering av hallucinationerna i spelets egen värld.</summary>
    internal static class Placement
    {
        /// <summary>
        /// Only the Default layer is treated as walls and floor, so geometry on other layers is
        /// ignored by every cast here.
        /// </summary>
        private static readonly int WallMask = LayerMask.GetMask("Default");

        /// <summary>
        /// En gångpunkt bakom spelaren (utanför synfältet), annars en punkt i ryggens riktning.
        /// </summary>
        internal static Vector3 Behind(PlayerAvatar player, float min, float max)
        {
            // Uses the player's transform when there is no main camera.
            Transform view = Camera.main != null ? Camera.main.transform : player.transform;
            List<Vector3> candidates = new List<Vector3>();
            foreach (Vector3 point in Points())
            {
                Vector3 offset = point - view.position;
                float distance = offset.magnitude;
                // More than 100° from the view direction means the point lies behind the viewer,
                // beyond side vision.
                if (distance >= min && distance <= max && Vector3.Angle(view.forward, offset) > 100f)
                {
                    // Raised 1 m above the path point, roughly at body height.
                    candidates.Add(point + Vector3.up * 1f);
                }
            }

            if (candidates.Count > 0)
            {
                return candidates[UnityEngine.Random.Range(0, candidates.Count)];
            }

            // The fallback is a horizontal point straight behind the viewer at a random distance,
            // with no check for walls or floor.
            Vector3 back = -view.forward;
            back.y = 0f;
            return view.position + back.normalized * UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// En fri plats i synfältets utkant: på golvet (raycast nedåt), med fri sikt från kameran.
        /// </summary>
        internal static bool InCornerOfEye(PlayerAvatar player, float min, float max, out Vector3 position)
        {
            position = Vector3.zero;
            Camera camera = Camera.main;
            if (camera == null)
            {
                return false;
            }

            Vector3 origin = camera.transform.position;
            Vector3 forward = camera.transform.forward;
            // Only the horizontal view direction is used, so looking straight up or down gives
            // nearly zero length and the search fails.
            forward.y = 0f;
            if (forward.sqrMagnitude < 0.01f)
            {
                return false;
            }

            forward.Normalize();
            for (int tries = 0; tries < 30; tries++)
            {
                // From 20° to 45° to either side: off-centre but still in the usual field of view.
                float angle = UnityEngine.Random.Range(20f, 45f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f);
                Vector3 direction = Quaternion.Euler(0f, angle, 0f) * forward;

                float far = max;
                if (Physics.SphereCast(origin, 0.4f, direction, out RaycastHit wall, max, WallMask, QueryTriggerInteraction.Ignore))
                {
                    // The sweep uses a 0.4 m sphere, and the point stops 0.6 m short of the hit so
                    // a figure does not stand inside the wall.
                    far = wall.distance - 0.6f;
                }

                if (far < min)
                {
                    continue;
                }

                Vector3 point = origin + direction * UnityEngine.Random.Range(min, far);
                // A floor must lie within 4 m below the chosen point, otherwise this try is
                // dropped.
                if (!Physics.Raycast(point, Vector3.down, out RaycastHit ground, 4f, WallMask, QueryTriggerInteraction.Ignore))
                {
                    continue;
                }

                Vector3 feet = ground.point;
                // Both the body-height point (1.2 m) and the lower point (0.5 m) must be visible
                // from the camera, so a low wall hiding the legs also rejects the spot.
                if (Physics.Linecast(origin, feet + Vector3.up * 1.2f, WallMask, QueryTriggerInteraction.Ignore)
                    || Physics.Linecast(origin, feet + Vector3.up * 0.5f, WallMask, QueryTriggerInteraction.Ignore))
                {
                    continue;
                }

                position = feet;
                return true;
            }

            // After 30 failed tries the caller falls back to a sound.
            return false;
        }

        private static IEnumerable<Vector3> Points()
        {
            List<LevelPoint> points = LevelGenerator.Instance != null ? LevelGenerator.Instance.LevelPathPoints : null;
            if (points == null)
            {
                yield break;
            }

            foreach (LevelPoint point in points)
            {
                // Start-room and truck points are skipped, so hallucinations do not appear in
                // those areas.
                if (point != null && !point.inStartRoom && !point.Truck)
                {
                    yield return point.transform.position;
                }
            }
        }
    }
}
