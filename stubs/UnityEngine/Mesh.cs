// Stand-in for Unity's Mesh (not Unity's code): keeps vertices, triangles, uvs and normals; RecalculateNormals computes real vertex normals.
using System;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private int[] triangleArray = new int[0];
        private Vector2[] uvArray = new Vector2[0];
        private Vector3[] normalArray = new Vector3[0];

        // Bumped when the geometry changes, so a MeshCollider knows to rebuild its world triangles.
        internal int version;

        public Vector3[] vertices
        {
            get => (Vector3[])vertexArray.Clone();
            set
            {
                vertexArray = (Vector3[])value.Clone();
                version++;
            }
        }

        public int[] triangles
        {
            set
            {
                triangleArray = (int[])value.Clone();
                version++;
            }
        }

        public Vector2[] uv
        {
            set => uvArray = (Vector2[])value.Clone();
        }

        public Vector3[] normals => (Vector3[])normalArray.Clone();

        internal Vector3[] vertexData => vertexArray;
        internal int[] triangleData => triangleArray;

        public void SetNormals(Vector3[] inNormals)
        {
            normalArray = (Vector3[])inNormals.Clone();
        }

        // Sum of the adjacent face normals, each as long as twice its triangle's area, then normalized.
        // Front faces wind clockwise seen from the front (left-handed), so the face normal is Cross(b - a, c - a).
        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[vertexArray.Length];
            for (int i = 0; i + 2 < triangleArray.Length; i += 3)
            {
                int ia = triangleArray[i], ib = triangleArray[i + 1], ic = triangleArray[i + 2];
                Vector3 a = vertexArray[ia];
                Vector3 face = Vector3.Cross(vertexArray[ib] - a, vertexArray[ic] - a);
                sums[ia] += face;
                sums[ib] += face;
                sums[ic] += face;
            }
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            normalArray = sums;
        }
    }
}
