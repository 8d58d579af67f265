using System.Linq;
using UnityEngine;
using Xunit;

public class J31MeshOptimiserTest : EngineTest {
	// At launch the menu scenery (blocks A1, A2 of one material, B of another) is merged per material.
	[Fact]
	public void J31_ChildMeshesMergedPerMaterialInParentSpace_ChildrenHidden() {
		SceneBuilder.Build("http://127.0.0.1:1/");
		Transform scenery = GameObject.Find("MenuScenery").transform;
		Renderer a1 = scenery.FindChild("SceneryBlockA1").renderer, b = scenery.FindChild("SceneryBlockB").renderer;
		Material matA = a1.sharedMaterial, matB = b.sharedMaterial;
		Run(1.1f);

		Assert.False(a1.enabled || b.enabled || scenery.FindChild("SceneryBlockA2").renderer.enabled);
		Mesh meshA = null, meshB = null;
		int combined = 0;
		foreach (MeshFilter f in scenery.GetComponentsInChildren<MeshFilter>()) {
			if (f.name != "Combined mesh") continue;
			combined++;
			Assert.True(f.renderer.enabled);
			Assert.Equal(Vector3.zero, f.transform.localPosition);
			if (f.renderer.sharedMaterial == matA) meshA = f.sharedMesh;
			if (f.renderer.sharedMaterial == matB) meshB = f.sharedMesh;
		}
		Assert.Equal(2, combined);
		// Two cubes of 2 at local x 0 and 3: x -1..4 in the parent's space, 16 vertices, 24 triangles.
		Assert.Equal(16, meshA.vertexCount);
		Assert.Equal(72, meshA.triangles.Length);
		Assert.Equal(15, meshA.triangles.Max());
		Assert.Equal(new Vector3(-1, -1, -1), meshA.bounds.min);
		Assert.Equal(new Vector3(4, 1, 1), meshA.bounds.max);
		Assert.Equal(8, meshB.vertexCount);
		Assert.Equal(new Vector3(-1, 2, -1), meshB.bounds.min);
		Assert.Equal(new Vector3(1, 4, 1), meshB.bounds.max);
	}
}
