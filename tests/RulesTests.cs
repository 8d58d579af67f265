/*
 * Checks, each with a small setup, the rules the job tests rely on. These are secure values tied
 * to a session, the MD5 and curve helpers, TreeList parenting, ObjectPool reuse and sizing, and
 * the name box's input filter. Art.Cube supplies an eight-corner cube mesh for the pool's size
 * check.
 */
using UnityEngine;
using Xunit;

// Rules the jobs rest on: secure values, the utilities, the tree and the pool, the name box.
public class RulesTests : EngineTest {
	[Fact]
	public void SecureValues_ValidInTheirSession_ComparedByValue() {
		// The scene provides the Game singleton whose session the secure values are hashed under.
		SceneBuilder.Build("http://127.0.0.1:1/");
		securefloat f = new securefloat(2.5f);
		secureint i = new secureint(7);
		f.Add(1f);
		i.Add(-2);
		Assert.True(f.isValid() && i.isValid());
		Assert.Equal(3.5f, (float)f);
		Assert.Equal(5, (int)i);

		// A new session makes values hashed under the old one invalid, though their numbers are
		// unchanged.
		Game.Singleton.NewSessionID();
		Assert.False(f.isValid());
		Assert.False(i.isValid());
		// Still equal by value to fresh ones, which are valid.
		securefloat f2 = new securefloat(3.5f);
		secureint i2 = new secureint(5);
		Assert.True(f2.isValid() && i2.isValid());
		Assert.True(f == f2 && f.Equals(f2) && f.GetHashCode() == f2.GetHashCode());
		Assert.True(i == i2 && i.Equals(i2) && i.GetHashCode() == i2.GetHashCode());
		Assert.True(f < new securefloat(4f) && i > new secureint(4));
		// Adding rehashes under the current session.
		f.Add(0f);
		i.Add(0);
		Assert.True(f.isValid() && i.isValid());
	}

	[Fact]
	public void Utils_MD5AndFindCurveValue() {
		// The empty string's digest has a 00 byte, so each byte must keep two digits.
		Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", LanrevioUtils.MD5(""));
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", LanrevioUtils.MD5("abc"));

		AnimationCurve rising = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 10), new Keyframe(1, 100));
		// 4 lies 0.4 of the way from 0 to 10, at time 0.2; 55 lies halfway from 10 to 100, at time
		// 0.75.
		Assert.InRange(LanrevioUtils.FindCurveValue(rising, 4), 0.195f, 0.205f);
		Assert.InRange(LanrevioUtils.FindCurveValue(rising, 55), 0.745f, 0.755f);
	}

	[Fact]
	public void TreeList_UnknownParentIgnored_RemoveKeepsNodeUnderParent() {
		GameObject root = new GameObject("Root"), child = new GameObject("Child");
		GameObject stranger = new GameObject("Stranger"), orphan = new GameObject("Orphan");
		TreeList tree = new TreeList();
		tree.Add(root);
		tree.Add(root, child);
		// Stranger was never added, so adding a node under it is ignored and Count stays 2.
		tree.Add(stranger, orphan);
		Assert.Equal(2, tree.Count);
		Assert.False(tree.nodes.ContainsKey(orphan));
		TreeNode node = tree.nodes[child];
		Assert.Same(tree.head, node.parent);
		Assert.Same(node, Assert.Single(tree.head.children));

		// Removing lowers the count but leaves the node in its parent's children.
		tree.Remove(child);
		Assert.Equal(1, tree.Count);
		Assert.Same(node, Assert.Single(tree.head.children));
	}

	[Fact]
	public void ObjectPool_ReusesDestroyed_RepoolAll_SizeFromMeshBounds() {
		ObjectPool pool = new GameObject("Pool").AddComponent<ObjectPool>();
		GameObject prefab = new GameObject("Block");
		GameObject body = new GameObject("Body");
		body.transform.parent = prefab.transform;
		body.transform.localPosition = new Vector3(1, 0, 0);
		body.transform.localScale = new Vector3(2, 4, 6);
		body.AddComponent<MeshFilter>().sharedMesh = Art.Cube();
		// The prefab is inactive, as pool prefabs are here.
		prefab.SetActiveRecursively(false);

		GameObject a = pool.Instantiate(prefab, new Vector3(5, 0, 0), Quaternion.identity, true);
		Assert.True(a.active && a.transform.parent == pool.transform);
		Assert.Equal(new Vector3(5, 0, 0), a.transform.position);
		// Destroy deactivates the object and renames it with a ~ prefix, keeping it in the pool.
		pool.Destroy(a);
		Assert.False(a.active);
		Assert.Equal("~Block", a.name);
		// The next Instantiate of the same prefab reuses that object at the new position.
		GameObject b = pool.Instantiate(prefab, new Vector3(0, 7, 0), Quaternion.identity, true);
		Assert.Same(a, b);
		Assert.True(b.active);
		Assert.Equal(new Vector3(0, 7, 0), b.transform.position);
		// No free copy is left, so a second one is made.
		GameObject c = pool.Instantiate(prefab, true);
		Assert.NotSame(b, c);
		Assert.Equal(2, pool.Used);

		// Returns every used copy to the free list.
		pool.RepoolAll();
		Assert.False(b.active || c.active);
		Assert.Equal(0, pool.Used);
		Assert.Equal(2, pool.Free);

		// The inactive prefab's child box spans x 0..2, y -2..2, z -3..3.
		Assert.Equal(new Vector3(2, 4, 6), pool.Size(prefab));
		// Away from the origin, the box alone is measured.
		prefab.name = "FarBlock";
		body.transform.localPosition = new Vector3(10, 10, 10);
		Assert.Equal(new Vector3(2, 4, 6), pool.Size(prefab));
	}

	[Fact]
	public void GUIInputBox_FiltersInput_LimitsLength_Backspace() {
		Engine.BeginScene();
		GameObject g = new GameObject("NameBox");
		GUIInputBox box = g.AddComponent<GUIInputBox>();
		box.notifier = g;
		box.Default = "";
		box.DefaultFocused = true;
		GameObject text = new GameObject("Text");
		text.transform.parent = g.transform;
		TextMesh mesh = text.AddComponent<TextMesh>();
		Engine.EndScene();

		// Letters are upper-cased; the space, '!', 'é' and '.' are dropped, while '-', '_' and
		// digits are kept.
		Engine.Type("ab c-_1!é.Z");
		Engine.Step(0.02f);
		Assert.Equal("ABC-_1Z", box.Text);
		// StartsWith, because the displayed text may carry a caret.
		Assert.StartsWith("ABC-_1Z", mesh.text);

		// One Backspace key press and two typed backspace characters remove three characters in
		// all.
		Engine.PressKey(KeyCode.Backspace);
		Engine.Step(0.02f);
		Engine.Type("\b\b");
		Engine.Step(0.02f);
		Assert.Equal("ABC-", box.Text);

		// The text stops at 20 characters, so after ABC- only 0 to 9 and A to F fit.
		Engine.Type("0123456789ABCDEFGHIJ");
		Engine.Step(0.02f);
		Assert.Equal("ABC-0123456789ABCDEF", box.Text);
	}
}

// Placeholder art: a unit cube mesh centred on the origin.
static class Art {
	public static Mesh Cube() {
		Vector3[] v = new Vector3[8];
		// Bits 0, 1 and 2 of i pick -0.5 or 0.5 for x, y and z, giving the eight corners; i = 5 is
		// (0.5, -0.5, 0.5).
		for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f);
		Mesh m = new Mesh();
		m.vertices = v;
		// Twelve triangles, two per face, over the eight shared corners.
		m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
		return m;
	}
}
