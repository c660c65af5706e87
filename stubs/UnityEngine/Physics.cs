// Stand-in for the engine (not the engine itself): the meshes, bodies, colliders, camera and
// renderers that the scripts call. Nothing is drawn; renderers keep what they are given.
using System;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices;
        public Vector2[] uv;
        public int[] triangles;

        private Vector3[] measured;
        private Vector3 min, max;

        /// <summary>Whether the box between a and b can touch the mesh.</summary>
        internal bool Near(Vector3 a, Vector3 b)
        {
            if (measured != vertices)
            {
                measured = vertices;
                min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                max = -min;
                foreach (Vector3 v in vertices)
                {
                    min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                    max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
                }
            }
            return !Physics.Outside(a.x, b.x, min.x, max.x, max.x) && !Physics.Outside(a.y, b.y, min.y, max.y, max.y)
                && !Physics.Outside(a.z, b.z, min.z, max.z, max.z);
        }

        /// <summary>
        /// These three do nothing here, while Unity computes normals and bounds.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
        public void Optimize() { }
    }

    public class Material : Object
    {
        public Vector2 mainTextureOffset;
        public Material(string name) { this.name = name; }
    }

    public class MeshFilter : Component { public Mesh sharedMesh; }
    public class MeshRenderer : Component { public Material sharedMaterial; }
    public class Collider : Component { }
    public class MeshCollider : Collider { public Mesh sharedMesh; }

    public class LineRenderer : Component
    {
        private Vector3[] positions = new Vector3[2];
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) { return positions[index]; }
    }

    /// <summary>Engine.Frame moves a body that is not kinematic by its velocity.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        /// <summary>
        /// Treats mass as 1 and uses the frame step, while Unity's default force mode divides by
        /// mass over the fixed step.
        /// </summary>
        public void AddForce(Vector3 force) { velocity += force * Time.deltaTime; }
    }

    public class Camera : Component
    {
        public float orthographicSize = 5;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // Assumes an orthographic, unrotated camera, unlike Unity's general conversion.
            float unit = 2 * orthographicSize / Screen.height;
            Vector3 centre = transform.position;
            return new Vector3(centre.x + (position.x - Screen.width / 2f) * unit,
                centre.y + (position.y - Screen.height / 2f) * unit, centre.z + position.z);
        }
    }

    public struct RaycastHit
    {
        public Vector3 normal;
    }

    public static class Physics
    {
        internal static MeshCollider[] colliders;
        private static int collidersFrame;

        /// <summary>Nearest hit within maxDistance on the triangles of the active mesh colliders, each
        /// placed at its transform's position; both faces of a triangle are hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            float nearest = maxDistance;
            bool found = false;
            if (colliders == null || collidersFrame != Engine.FrameCount)
            {
                colliders = Object.FindObjectsOfType<MeshCollider>();
                collidersFrame = Engine.FrameCount;
            }
            foreach (MeshCollider collider in colliders)
            {
                Mesh mesh = collider.sharedMesh;
                // Only the collider's position is applied, not its rotation or scale as in Unity.
                Vector3 from = origin - collider.transform.position, to = from + dir * maxDistance;
                if (mesh == null || !mesh.Near(from, to)) continue;
                for (int i = 0; i + 2 < mesh.triangles.Length; i += 3)
                {
                    Vector3 a = mesh.vertices[mesh.triangles[i]], b = mesh.vertices[mesh.triangles[i + 1]], c = mesh.vertices[mesh.triangles[i + 2]];
                    if (Outside(from.x, to.x, a.x, b.x, c.x) || Outside(from.y, to.y, a.y, b.y, c.y) || Outside(from.z, to.z, a.z, b.z, c.z))
                        continue;
                    // Moller-Trumbore: solve from + dir * t = a + u * ab + v * ac.
                    Vector3 ab = b - a, ac = c - a, p = Vector3.Cross(dir, ac);
                    float det = Vector3.Dot(ab, p);
                    if (Math.Abs(det) < 1e-9f) continue;
                    Vector3 s = from - a, q = Vector3.Cross(s, ab);
                    float u = Vector3.Dot(s, p) / det, v = Vector3.Dot(dir, q) / det, t = Vector3.Dot(ac, q) / det;
                    if (u < 0 || v < 0 || u + v > 1 || t < 0 || t > nearest) continue;
                    nearest = t;
                    found = true;
                    // The normal follows the triangle's winding, so a hit on the back face gives a
                    // normal facing away from the ray.
                    hitInfo.normal = Vector3.Cross(ab, ac).normalized;
                }
            }
            return found;
        }

        internal static bool Outside(float from, float to, float a, float b, float c)
        {
            return Math.Max(a, Math.Max(b, c)) < Math.Min(from, to) || Math.Min(a, Math.Min(b, c)) > Math.Max(from, to);
        }
    }
}
