// Stand-in for the Triangulator helper that PolygonTester uses (outside code, not in the project):
// new Triangulator(points).Triangulate() gives the triangle indices of a simple 2D polygon
// (ordered outline, first point not repeated), by ear clipping. The triangles wind the same way
// as the outline.
using System.Collections.Generic;
using UnityEngine;

public class Triangulator
{
    readonly List<Vector2> points;

    public Triangulator(Vector2[] points)
    {
        this.points = new List<Vector2>(points);
    }

    public int[] Triangulate()
    {
        List<int> indices = new List<int>();
        int n = points.Count;
        if (n < 3) return indices.ToArray();

        // Work on a counter-clockwise order of the corners; flip back at the end if needed.
        bool ccw = Area() > 0;
        List<int> corners = new List<int>();
        for (int i = 0; i < n; i++) corners.Add(ccw ? i : n - 1 - i);

        int guard = 2 * n * n;
        while (corners.Count > 3 && guard-- > 0)
        {
            bool clipped = false;
            for (int i = 0; i < corners.Count; i++)
            {
                int a = corners[(i + corners.Count - 1) % corners.Count], b = corners[i], c = corners[(i + 1) % corners.Count];
                if (!IsEar(a, b, c, corners)) continue;
                AddTriangle(indices, a, b, c, ccw);
                corners.RemoveAt(i);
                clipped = true;
                break;
            }
            // A degenerate outline (collinear or touching corners) has no strict ear: clip the first corner.
            if (!clipped)
            {
                AddTriangle(indices, corners[corners.Count - 1], corners[0], corners[1], ccw);
                corners.RemoveAt(0);
            }
        }
        if (corners.Count == 3) AddTriangle(indices, corners[0], corners[1], corners[2], ccw);
        return indices.ToArray();
    }

    static void AddTriangle(List<int> indices, int a, int b, int c, bool ccw)
    {
        indices.Add(a);
        if (ccw) { indices.Add(b); indices.Add(c); }
        else { indices.Add(c); indices.Add(b); }
    }

    float Area()
    {
        float area = 0;
        for (int p = points.Count - 1, q = 0; q < points.Count; p = q++)
            area += points[p].x * points[q].y - points[q].x * points[p].y;
        return area * 0.5f;
    }

    static float Cross(Vector2 o, Vector2 a, Vector2 b)
    {
        return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
    }

    bool IsEar(int a, int b, int c, List<int> corners)
    {
        Vector2 pa = points[a], pb = points[b], pc = points[c];
        if (Cross(pa, pb, pc) <= 1e-7f) return false;  // reflex or flat corner
        foreach (int k in corners)
        {
            if (k == a || k == b || k == c) continue;
            Vector2 p = points[k];
            if (Cross(pa, pb, p) >= 0 && Cross(pb, pc, p) >= 0 && Cross(pc, pa, p) >= 0) return false;
        }
        return true;
    }
}
