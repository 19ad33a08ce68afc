using UnityEngine;

public class PolygonTester : MonoBehaviour
{
    public ParticleSystem particles;

    // Use this for initialization
    void Start()
    {
        // An ordered outline, not closed by repeating the first point. It is 1.5 by 1.5, with a
        // 0.5 deep notch cut into the left and right sides.
        Vector2[] vertices2D = new Vector2[] 
        {
         new Vector2(0,0),
         new Vector2(0, 0.5f),
         new Vector2(0.5f, 0.5f),
         new Vector2(0.5f, 1f),
         new Vector2(0f, 1f),
         new Vector2(0f, 1.5f),
         new Vector2(1.5f, 1.5f),
         new Vector2(1.5f, 1f),
         new Vector2(1f, 1f),
         new Vector2(1f, 0.5f),
         new Vector2(1.5f, 0.5f),
         new Vector2(1.5f, 0f)
        };

        // Use the triangulator to get indices for creating triangles
        Triangulator tr = new Triangulator(vertices2D);
        int[] indices = tr.Triangulate();

        // Create the Vector3 vertices
        Vector3[] vertices = new Vector3[vertices2D.Length];
        for (int i=0; i<vertices.Length; i++) {
         vertices[i] = new Vector3(vertices2D[i].x, vertices2D[i].y, 0);
        }

        // Create the mesh
        Mesh msh = new Mesh();
        msh.vertices = vertices;
        // Triangles are set after the vertices because Unity checks each index against the current
        // vertex count.
        msh.triangles = indices;
        msh.RecalculateNormals();
        msh.RecalculateBounds();

        // Set up game object with mesh;
        msh.uv = UvCalculator.CalculateUVs(vertices, 1.5f);
	
        MeshFilter filter = gameObject.AddComponent(typeof(MeshFilter)) as MeshFilter;
        filter.mesh = msh;
    }
}
