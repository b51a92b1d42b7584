// Stand-in for the Unity engine's physics queries: rays, lines and spheres cast against box
// colliders, axis-aligned in the world, on the layers of a mask, nearest hit first.
namespace UnityEngine
{
    public class Collider : Component
    {
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public struct RaycastHit
    {
        public float distance;
        public Vector3 point;
    }

    public enum QueryTriggerInteraction
    {
        Ignore = 1
    }

    public static class LayerMask
    {
        /// <summary>
        /// Only the Default layer is known, so GetMask gives 0 for any other name, including
        /// built-in layers such as Ignore Raycast and UI that Unity maps to their bits.
        /// </summary>
        private static readonly string[] Layers = { "Default" };

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layer in layerNames)
            {
                int index = System.Array.IndexOf(Layers, layer);
                mask |= index >= 0 ? 1 << index : 0;
            }

            return mask;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Cast(origin, direction, 0f, out hitInfo, maxDistance, layerMask);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Cast(origin, direction, radius, out hitInfo, maxDistance, layerMask);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Cast(start, end - start, 0f, out _, (end - start).magnitude, layerMask);
        }

        /// <summary>
        /// Slab test against each box grown by the radius. A cast that starts inside a box does not
        /// hit it, as in the engine.
        /// </summary>
        private static bool Cast(Vector3 origin, Vector3 direction, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            float nearest = float.MaxValue;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if ((layerMask & (1 << box.gameObject.layer)) == 0)
                {
                    continue;
                }

                // The box follows neither the transform's rotation nor its scale, and a sphere
                // cast grows it into a larger box with square corners; Unity's box collider turns
                // and scales with its transform, and its sphere sweep rounds the corners.
                Vector3 half = box.size * 0.5f + Vector3.one * radius;
                Vector3 min = box.transform.position + box.center - half;
                Vector3 max = box.transform.position + box.center + half;
                float enter = 0f;
                float exit = maxDistance;
                for (int axis = 0; axis < 3 && enter <= exit; axis++)
                {
                    if (System.Math.Abs(dir[axis]) < 1e-7f)
                    {
                        enter = origin[axis] < min[axis] || origin[axis] > max[axis] ? float.MaxValue : enter;
                        continue;
                    }

                    float t1 = (min[axis] - origin[axis]) / dir[axis];
                    float t2 = (max[axis] - origin[axis]) / dir[axis];
                    enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                    exit = Mathf.Min(exit, Mathf.Max(t1, t2));
                }

                if (enter > 0f && enter <= exit && enter < nearest)
                {
                    nearest = enter;
                }
            }

            if (nearest == float.MaxValue)
            {
                return false;
            }

            hitInfo.distance = nearest;
            hitInfo.point = origin + dir * nearest;
            return true;
        }
    }
}
