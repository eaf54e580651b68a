// A plain stand-in for the Unity engine, which is not rebuilt here: meshes, renderers, materials and text. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine {

	public class Mesh {

		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color32[] colors32 = new Color32[0];
		private List<int[]> submeshes = new List<int[]>();

		public int subMeshCount {
			get { return submeshes.Count; }
			set {
				while (submeshes.Count < value) submeshes.Add(new int[0]);
				submeshes.RemoveRange(value, submeshes.Count - value);
			}
		}

		public void Clear() {
			vertices = new Vector3[0];
			uv = new Vector2[0];
			colors32 = new Color32[0];
			submeshes.Clear();
		}

		public void SetTriangles(int[] __triangles, int __submesh) {
			submeshes[__submesh] = __triangles;
		}

		public int[] GetTriangles(int __submesh) {
			return submeshes[__submesh];
		}

		// Normals, bounds and optimization are read by a renderer alone, so they are not computed.
		public void RecalculateNormals() {}
		public void RecalculateBounds() {}
		public void Optimize() {}
	}

	public class MeshFilter : Component {
		public Mesh mesh = new Mesh();
	}

	public class Material {
		public Color color = Color.white;
	}

	public class Renderer : Component {
		public Material[] sharedMaterials = new Material[0];
	}

	public class MeshRenderer : Renderer {
		public Material material = new Material();
	}

	public class TextMesh : Component {
		public string text = "";
		public Color color = Color.white;
	}
}
