/*
 * Merges the visible child meshes of a GameObject into one mesh per material, baked into the
 * parent's local space. Process groups the submeshes of each enabled renderer by shared material
 * and disables those renderers. For each material it calls Combine, which sizes the output arrays
 * in a counting pass, copies each vertex channel using a running offset, and then appends indices
 * shifted past the vertices already placed. A single material is put on the parent itself, while
 * several materials each get a new child object. Strips are used only when every mesh yields a
 * non-empty strip.
 */
using System.Collections;
using UnityEngine;

public class MeshOptimiser 
{	
	/// <summary>
	/// One submesh to merge, together with the matrix that maps its vertices into the parent's
	/// space; it is a struct, so each one stored in a batch is its own copy.
	/// </summary>
	struct MeshInstance
	{
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	};

	/// <summary>
	/// Copies every vertex of each mesh, even when only one submesh is used, so a mesh listed twice
	/// in a batch contributes its vertices twice.
	/// </summary>
	static private Mesh Combine(MeshInstance[] combines, bool generateStrips) 
	{
		/// Collect data stats
		int numVertices = 0;
        int numIndices = 0;
		int numStripIndices = 0;

		foreach (var combine in combines) 
		{
			if (combine.mesh)
			{
				numVertices += combine.mesh.vertexCount;
				if (generateStrips)
				{
					int len = combine.mesh.GetTriangleStrip(combine.subMeshIndex).Length;
					if (len > 0)
					{
						// Example: strips of 4 and then 5 indices give a count of 4, which is
						// even, so 2 bridge indices are added, for a total of 11.
						if (numStripIndices > 0) 
						{
							// Double-up the indices of the last entry and the 
							// first entry to create a non-renderable connecting 
							// triangle between submeshes to form a single long 
							// strip.
							// NOTE: if numStripIndices is odd then orientation 
							// flips.
							if ((numStripIndices & 1) == 1)
								numStripIndices += 3;
							else
								numStripIndices += 2;
						}
						numStripIndices += len;
					}
					else
					{
						// One empty strip switches the whole batch to triangle lists, and later
						// meshes are no longer counted for strips.
						generateStrips = false;
					}
				}
			}
		}

		// Triangle index totals are needed only on the list path.
		if (!generateStrips)
		{
			foreach (var combine in combines)
			{
				if (combine.mesh)
				{
					numIndices += combine.mesh.GetTriangles(combine.subMeshIndex).Length;
				}
			}
		}

		// Every channel array is sized to the total vertex count; a mesh that lacks a channel
		// leaves zeros in its range, because the copy loops stop at the source length while the
		// offset still advances by vertexCount.
		Vector3[] verticesVec3Array = new Vector3[numVertices];
		Vector3[] normalsVec3Array = new Vector3[numVertices];
		Vector4[] tangentsv4Array = new Vector4[numVertices];
		Vector2[] uvsVec2Array = new Vector2[numVertices];
		Vector2[] uv1sVec2Array = new Vector2[numVertices];
		Color[] colorsArray = new Color[numVertices];
		
		int[] indicesIntArray = new int[numIndices];
		int[] stripIntArray = new int[numStripIndices];

		/// Combine vertices
		int offset = 0;
		// Each channel is copied in its own pass with the offset reset to 0, so each mesh's data
		// starts at the same index in every array.
		foreach (var combine in combines) 
		{
			if (combine.mesh)
			{
				Copy(combine.mesh.vertexCount, combine.mesh.vertices, verticesVec3Array, ref offset, combine.transform);
			}
		}
		
		offset = 0;
		foreach (var combine in combines) 
		{
			if (combine.mesh)
			{
				// Normals and tangents use the inverse transpose so that non-uniform scale keeps
				// them perpendicular to the surface, and they are renormalised afterwards.
				Matrix4x4 invTranspose = combine.transform.inverse.transpose;
				CopyNormal(combine.mesh.vertexCount, combine.mesh.normals, normalsVec3Array, ref offset, invTranspose);
			}
		}
		
		offset = 0;
		foreach (var combine in combines) 
		{
			if (combine.mesh)
			{
				Matrix4x4 invTranspose = combine.transform.inverse.transpose;
				CopyTangents(combine.mesh.vertexCount, combine.mesh.tangents, tangentsv4Array, ref offset, invTranspose);
			}
		}
		
		offset = 0;
		foreach (var combine in combines) 
		{
			if (combine.mesh)
			{
				Copy(combine.mesh.vertexCount, combine.mesh.uv, uvsVec2Array, ref offset);
			}
		}
		
		offset = 0;
		foreach (var combine in combines) 
		{
			if (combine.mesh)
			{
				Copy(combine.mesh.vertexCount, combine.mesh.uv1, uv1sVec2Array, ref offset);
			}
		}
		
		offset = 0;
		foreach (var combine in combines) 
		{
			if (combine.mesh)
			{
				CopyColors(combine.mesh.vertexCount, combine.mesh.colors, colorsArray, ref offset);
			}
		}

		/// Combine triangles
		int triangleOffset = 0;
        // vertexOffset counts the vertices of earlier meshes, so with a 24-vertex first mesh, the
        // second mesh's index 0 becomes 24.
        int vertexOffset = 0;
		offset = 0;
		foreach (var combine in combines) 
		{
			if (combine.mesh)
			{
				if (generateStrips)
				{
					var stripIndices = combine.mesh.GetTriangleStrip(combine.subMeshIndex);
					
					// Connect submeshes with a bridging triangle if "dummy triangle" insertion occurred
					if (offset > 0) {
						// Repeats the last written index and the first index of the next strip to
						// form degenerate triangles; an odd count gets a third index so the next
						// strip keeps its winding, matching the sizes counted earlier.
						if ((offset & 1) == 1) {
							stripIntArray[offset] = stripIntArray[offset - 1];
							stripIntArray[offset + 1] = stripIndices[0] + vertexOffset;
							stripIntArray[offset + 2] = stripIndices[0] + vertexOffset;
							offset += 3;
						} else {
							stripIntArray[offset] = stripIntArray[offset - 1];
							stripIntArray[offset + 1] = stripIndices[0] + vertexOffset;
							offset += 2;
						}
					}
					
					// Append new submesh indices
					for (int i = 0; i < stripIndices.Length; i++)
					{
						stripIntArray[i + offset] = stripIndices[i] + vertexOffset;
					}
					offset += stripIndices.Length;
				}
				else
				{
					// Triangle lists need no bridging; triangleOffset only tracks the write
					// position.
					var indices = combine.mesh.GetTriangles(combine.subMeshIndex);
					for (int i = 0; i < indices.Length; i++)
					{
						indicesIntArray[i + triangleOffset] = indices[i] + vertexOffset;
					}
					triangleOffset += indices.Length;
				}
				vertexOffset += combine.mesh.vertexCount;
			}
		}
		
		// The result always has a single submesh.
		Mesh mesh = new Mesh();
		mesh.name = "Combined Mesh";
		
		mesh.vertices = verticesVec3Array;
		mesh.normals = normalsVec3Array;
		mesh.colors = colorsArray;
		mesh.uv = uvsVec2Array;
		mesh.uv1 = uv1sVec2Array;
		mesh.tangents = tangentsv4Array;

		if (generateStrips)
		{
			mesh.SetTriangleStrip(stripIntArray, 0);
		}
		else 
		{
			mesh.triangles = indicesIntArray;
		}
		
		return mesh;
	}

	/// Functions for copying Mesh data
	static private void Copy(int vertexcount, Vector3[] src, Vector3[] dst, ref int offset, Matrix4x4 transform)
	{
		// MultiplyPoint applies the matrix's translation to positions, while CopyNormal uses
		// MultiplyVector, which ignores translation.
		for (int i = 0; i < src.Length; i++)
		{
			dst[i + offset] = transform.MultiplyPoint(src[i]);
		}
		offset += vertexcount;
	}
	
	static private void CopyNormal(int vertexcount, Vector3[] src, Vector3[] dst, ref int offset, Matrix4x4 transform)
	{
		for (int i = 0; i < src.Length; i++)
		{
			dst[i + offset] = transform.MultiplyVector(src[i]).normalized;
		}
		offset += vertexcount;
	}
	
	/// <summary>
	/// UVs are copied unchanged; the caller passes vertexCount so the offset moves past the mesh's
	/// block even when the source array is empty.
	/// </summary>
	static private void Copy(int vertexcount, Vector2[] src, Vector2[] dst, ref int offset)
	{
		for (int i = 0; i < src.Length; i++)
		{
			dst[i + offset] = src[i];
		}
		offset += vertexcount;
	}
	
	static private void CopyColors(int vertexcount, Color[] src, Color[] dst, ref int offset)
	{
		for (int i = 0; i < src.Length; i++)
		{
			dst[i + offset] = src[i];
		}
		offset += vertexcount;
	}
	
	/// <summary>
	/// Only xyz is transformed; w, the bitangent sign in Unity tangents, is kept as it is.
	/// </summary>
	static private void CopyTangents(int vertexcount, Vector4[] src, Vector4[] dst, ref int offset, Matrix4x4 transform)
	{
		for (int i = 0; i < src.Length; i++)
		{
			Vector4 p = src[i];
			Vector3 temp = new Vector3(p.x, p.y, p.z);
			temp = transform.MultiplyVector(temp).normalized;
			dst[i + offset] = new Vector4(temp.x, temp.y, temp.z, p.w);
		}
		offset += vertexcount;
	}

	static public void Process(GameObject parent, bool generateTriangleStrips)
	{
		// The results include the parent's own MeshFilter, so the parent's existing mesh is merged
		// too.
		var filters = parent.GetComponentsInChildren(typeof(MeshFilter));
		// Multiplying worldToLocal by each child's localToWorld maps child space into parent
		// space, so the merged mesh lines up when placed under the parent.
		Matrix4x4 myTransform = parent.transform.worldToLocalMatrix;
		
		Hashtable materialRendererMap = new Hashtable();
		
		for (int i = 0; i < filters.Length; i++)
		{
			MeshFilter filter = (MeshFilter)filters[i];
			var curRenderer = filters[i].renderer;
			MeshInstance instance = new MeshInstance();
			instance.mesh = filter.sharedMesh;
			
			if (curRenderer != null && curRenderer.enabled && instance.mesh != null)
			{
				instance.transform = myTransform * filter.transform.localToWorldMatrix;
				
				Material[] materials = curRenderer.sharedMaterials;
				for (int m = 0; m < materials.Length; m++)
				{
					// Material slot m maps to submesh m, and slots beyond the submesh count reuse
					// the last submesh; for example, three materials on a two-submesh mesh draw
					// submesh 1 twice.
					instance.subMeshIndex = System.Math.Min(m, instance.mesh.subMeshCount - 1);
					
					// Keys are Material references, so renderers sharing one material asset end up
					// in the same batch.
					ArrayList objects = (ArrayList)materialRendererMap[materials[m]];
					if (objects != null)
					{
						objects.Add(instance);
					}
					else
					{
						objects = new ArrayList ();
						objects.Add(instance);
						materialRendererMap.Add(materials[m], objects);
					}
				}
				
				// The source objects stay in place and are only hidden.
				curRenderer.enabled = false;
			}
		}
		
		foreach (DictionaryEntry de in materialRendererMap)
		{
			ArrayList elements = (ArrayList)de.Value;
			MeshInstance[] instances = (MeshInstance[])elements.ToArray(typeof(MeshInstance));

			// With one material the merged mesh goes on the parent, whose renderer may have been
			// disabled above, so it is enabled again.
			if (materialRendererMap.Count == 1)
			{
				if (parent.GetComponent<MeshFilter>() == null)
				{
					parent.AddComponent<MeshFilter>();
				}

				if (!parent.GetComponent<MeshRenderer>())
				{
					parent.AddComponent<MeshRenderer>();
				}
				
				MeshFilter filter = parent.GetComponent<MeshFilter>();
				filter.mesh = Combine(instances, generateTriangleStrips);
				parent.renderer.material = (Material)de.Key;
				parent.renderer.enabled = true;
			} 
			else
			{

				// Each new child has an identity local transform, so vertices already in parent
				// space need no further offset.
				GameObject go = new GameObject("Combined mesh");
				go.transform.parent = parent.transform;
				go.transform.localScale = Vector3.one;
				go.transform.localRotation = Quaternion.identity;
				go.transform.localPosition = Vector3.zero;
				go.AddComponent(typeof (MeshFilter));
				go.AddComponent("MeshRenderer");
				go.renderer.material = (Material)de.Key;
				MeshFilter filter = go.GetComponent<MeshFilter>();
				filter.mesh = Combine(instances, generateTriangleStrips);
			}
		}
	}

}
