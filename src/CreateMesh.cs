using UnityEngine;

/// <summary>
/// Builds a flat unit quad in the XY plane split into a divisions by divisions vertex grid.
/// </summary>
public class CreateMesh : MonoBehaviour
{
	private Vector3[] vertices;
	private Vector2[] uvs;
	private int[] triangles;
	[SerializeField] private int divisions = 50; // смягчение 
	[SerializeField] private bool alwaysVisible = true;

	void Start()
	{
	}

	void Update()
	{

	}

	void Awake()
	{
		Generate();
	}

	void Generate()
	{
		// создает меш
		Mesh mesh = new Mesh();

		// Расчет координат вершин и UV
		vertices = new Vector3[divisions * divisions];
		uvs = new Vector2[divisions * divisions];

		// вычисляем шаг для смягчения
		float stepX = 1f / (divisions - 1);
		float stepY = 1f / (divisions - 1);

		for (int y = 0; y < divisions; y++)
		{
			for (int x = 0; x < divisions; x++)
			{
				int index = y * divisions + x;
				// Spans -0.5 to 0.5; with divisions 50, stepX is 1/49, so x=49 lands exactly on
				// 0.5.
				vertices[index] = new Vector3(-0.5f + x * stepX, 0.5f - y * stepY, 0); // создает равномерные верши как сетку divisions * divisions
				// V is flipped so row 0 at the top samples the top of the texture.
				uvs[index] = new Vector2(x * stepX, 1 - y * stepY); // UV координаты
			}
		}

		// Вычисление треугольников
		triangles = new int[(divisions - 1) * (divisions - 1) * 6];
		for (int y = 0; y < divisions - 1; y++)
		{
			for (int x = 0; x < divisions - 1; x++)
			{
				// Six indices per cell; 50 divisions gives 49*49*6 = 14406 indices.
				int index = (y * (divisions - 1) + x) * 6;
				int topLeft = y * divisions + x;
				int topRight = topLeft + 1;
				int bottomLeft = topLeft + divisions;
				int bottomRight = topLeft + 1 + divisions;

				// порядок обхода вершин треугольников
				triangles[index] = bottomLeft;
				triangles[index + 1] = topLeft;
				triangles[index + 2] = bottomRight;

				triangles[index + 3] = bottomRight;
				triangles[index + 4] = topLeft;
				triangles[index + 5] = topRight;
			}
		}

		// активация меша
		// 16-bit indices reach only 65535 vertices, that is 255 divisions.
		if (vertices.Length > 65535)
		{
			mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
		}
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.triangles = triangles;
		// всегда видим (границы не отсекаются камерой)
		if (alwaysVisible)
		{
			// Huge bounds keep the mesh from being culled by the camera; they stay finite when the
			// renderer transforms them.
			mesh.bounds = new Bounds(transform.position, new Vector3(100000f, 100000f, 100000f));
		}

		GetComponent<MeshFilter>().mesh = mesh;
	}
}
