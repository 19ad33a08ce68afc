// Stand-in for the UvCalculator helper that PolygonTester uses (outside code, not in the project):
// CalculateUVs(vertices, scale) gives each vertex a texture coordinate by planar projection: the
// vertices are projected on the plane across which they spread most (the axis along which they
// spread least is dropped) and the coordinates are divided by scale, so a shape scale units wide
// covers the texture once.
using UnityEngine;

public class UvCalculator
{
    public static Vector2[] CalculateUVs(Vector3[] vertices, float scale)
    {
        Vector2[] uvs = new Vector2[vertices.Length];
        if (vertices.Length == 0) return uvs;
        Vector3 min = vertices[0], max = vertices[0];
        foreach (Vector3 v in vertices)
        {
            min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
            max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
        }
        Vector3 size = max - min;
        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 v = vertices[i];
            if (size.z <= size.x && size.z <= size.y) uvs[i] = new Vector2(v.x / scale, v.y / scale);
            else if (size.y <= size.x) uvs[i] = new Vector2(v.x / scale, v.z / scale);
            else uvs[i] = new Vector2(v.z / scale, v.y / scale);
        }
        return uvs;
    }
}
