/*
 * Calls TunnelManager methods directly, without a played run, to check how sections are chosen and
 * placed. The cases are a theme change through a pair of gateways, when a placement goes through a
 * portal, how entering a section prunes the tree, and how an open end extends once seen. Tests
 * force one branch by setting a theme's exit chance or an endpoint's alwaysPortal flag. After
 * follows a section's first exit to whatever is linked there.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The tunnel's rules: themes and gateways, portals, pruning, growth in view.
public class TunnelRulesTests : RunTest {
	static GameObject Straight { get { return TM.sectionIntro[0]; } }

	static GameObject After(GameObject section) {
		return section.GetComponent<SectionData>().exits[0].GetComponent<EndPoint>().sectionLink;
	}

	[Fact]
	public void GenerateTunnel_ThemeChange_OldExitGateway_NewEntryGateway_NewTheme() {
		Launch();
		TM.StartTunnels();
		EndPoint end = TM.endPoints.Single();
		// 100 forces a theme change here; -1 below rules one out.
		TM.themes[0].percentChangeOfExiting = 100;
		TM.GenerateTunnel(end, 0);
		GameObject exitGate = end.sectionLink, entryGate = After(exitGate), next = After(entryGate);
		Assert.EndsWith("-Gateway", exitGate.name);
		Assert.EndsWith("-Gateway", entryGate.name);
		// The exit gateway keeps the old theme 0, while the entry gateway and the section after it
		// take theme 1.
		Assert.Equal(new[] { 0, 1, 1 }, new[] { exitGate, entryGate, next }.Select(s => s.GetComponent<SectionData>()._themeID));
		Assert.Contains(TM.themes[1].sections, t => next.name.EndsWith("-" + t.name));
		Assert.All(next.GetComponentsInChildren<EndPoint>(), e => Assert.Equal(1, e.themeID));
		// No change: the theme's own section, no gateway.
		TM.themes[1].percentChangeOfExiting = -1;
		EndPoint on = next.GetComponentsInChildren<EndPoint>()[0];
		TM.GenerateTunnel(on, 1);
		Assert.Contains(TM.themes[1].sections, t => on.sectionLink.name.EndsWith("-" + t.name));
	}

	[Fact]
	public void PlaceNewSectionAtEndpoint_PortalWhenAlwaysTakenOrFar_NotAtStart_SkipsPrunedSection() {
		Launch();
		// The endpoint sits at y 8000, well away from the tunnels.
		TM.CreateEndPoint(new Vector3(0, 8000, 0), Quaternion.identity);
		EndPoint start = TM.endPoints.Last();
		start.alwaysPortal = true;
		EndPoint end = TM.PlaceNewSectionAtEndpoint(start, Straight, 0).Single();
		GameObject section = start.sectionLink;
		// Even with alwaysPortal set, the section placed at the start endpoint gets no portal.
		Assert.DoesNotContain("p-", section.name);
		// Each try places a section, keeps its name, and returns the section to the pool so end is
		// open again for the next try.
		System.Func<string> place = () => {
			TM.PlaceNewSectionAtEndpoint(end, Straight, 0);
			string name = end.sectionLink.name;
			ObjectPool.Singleton.Destroy(end.sectionLink);
			return name;
		};
		Assert.DoesNotContain("-p-", place());
		end.alwaysPortal = true;
		Assert.Contains("-p-", place());
		end.alwaysPortal = false;
		GameObject block = new GameObject("Block");
		// A collider 400 ahead along end's right blocks the straight, which forces a portal.
		block.transform.position = end.transform.position + end.transform.right * 400;
		block.AddComponent<BoxCollider>();
		Assert.Contains("-p-", place());
		Object.Destroy(block);
		end.transform.position = new Vector3(0, 20100, 0);
		Assert.Contains("-p-", place());
		// Once the section holding end leaves the tree, placing from end yields no endpoints.
		TM.tree.Remove(section);
		Assert.Empty(TM.PlaceNewSectionAtEndpoint(end, Straight, 0));
	}

	[Fact]
	public void EnterSection_KeepsEnteredSubtree_PoolsTheRestOneAFrame_OutsideTreeRebuilds() {
		Launch();
		TM.StartTunnels();
		EndPoint end = TM.endPoints.Single();
		TM.GenerateTunnel(end, 0, new List<GameObject> { TM.themes[0].sections.First(s => s.name == "Fork") });
		for (int i = 0; i < 2; i++) TM.GenerateTunnel(null, 0, new List<GameObject> { Straight });
		GameObject keep = TM.tree.nodes[end.sectionLink].children[0].value;
		List<GameObject> pruned = TM.tree.nodes.Keys.Where(s => s.name != "Start" && s != keep && s != After(keep)).ToList();
		// Six sections lie outside Start, keep and the section after keep.
		Assert.Equal(6, pruned.Count);
		TM.EnterSection(keep);
		Assert.Same(keep, TM.tree.head.value);
		Assert.Equal(new[] { keep, After(keep) }, TM.tree.nodes.Keys.OrderBy(s => s != keep));
		// Exactly one more pruned section goes inactive each frame.
		for (int k = 1; k <= 6; k++) {
			Engine.Step(0.05f);
			Assert.Equal(k, pruned.Count(s => !s.active));
		}
		Assert.True(keep.active && After(keep).active);
		// A section no longer in the tree: the tunnels are rebuilt round the craft.
		TM.EnterSection(pruned[0]);
		Assert.Equal("Start", TM.tree.head.value.name);
		Assert.True(Near(TM.tree.head.value.transform.position, P.transform.position));
	}

	[Fact]
	public void EndPoint_OpenEndComingIntoView_ExtendedTheNextFrame() {
		Launch();
		TM.StartTunnels();
		// The intro's open end at x 1200, beyond the camera's 1000 until the craft comes near.
		EndPoint end = TM.endPoints.Single();
		Engine.Step(0.02f);
		Assert.False(end.renderer.isVisible);
		P.transform.position = new Vector3(1100, 0, 0);
		Engine.Step(0.02f);
		// Visible but not yet linked on the frame it comes into view; the link appears on the next
		// step.
		Assert.True(end.renderer.isVisible && !end.sectionLink);
		Engine.Step(0.02f);
		Assert.True(end.sectionLink);
	}
}
