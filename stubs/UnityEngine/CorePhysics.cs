// Stand-in for the Unity engine (UnityEngine): the little 3D physics the VR controller needs. Collider with
// `enabled`; MeshCollider as Unity's quad (a unit square in its transform's local XY plane, uv 0..1 across it);
// Physics.Raycast against those quads giving the hit's textureCoord.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Vector2 textureCoord { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = maxDistance;
            foreach (GameObject go in UnityHost.objects)
            {
                if (go.m_Destroyed || (layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy)
                    continue;
                // Unlike Unity, only a MeshCollider is ever hit, always as the unit quad whatever
                // its sharedMesh, and it is hit from either face, where Unity's raycasts skip back
                // faces by default.
                MeshCollider c = go.GetComponent<MeshCollider>();
                if ((object)c == null || !c.enabled)
                    continue;
                Transform t = go.m_Transform;
                Vector3 lo = t.InverseTransformPoint(origin), ld = t.InverseTransformPoint(origin + direction) - lo;
                if (Math.Abs(ld.z) < 1e-9f)
                    continue;
                float s = -lo.z / ld.z;
                Vector3 lp = lo + ld * s;
                if (s < 0f || Math.Abs(lp.x) > 0.5f || Math.Abs(lp.y) > 0.5f)
                    continue;
                Vector3 wp = t.TransformPoint(new Vector3(lp.x, lp.y, 0f));
                float d = (wp - origin).magnitude;
                if (d > best)
                    continue;
                best = d;
                hitInfo = new RaycastHit { collider = c, point = wp, distance = d, textureCoord = new Vector2(lp.x + 0.5f, lp.y + 0.5f) };
            }
            return hitInfo.collider != null;
        }
    }
}
