using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// J33 cursor, J34 platform switch, J35 instant portal, J37 editor keys.
public class SideJobsTests : GameTest {
	[Fact]
	public void J33_CursorManager_ClickLocksEscapeUnlocks() {
		Launch();
		Engine.SetMouseButton(0, true);
		Host.Frame();
		Engine.SetMouseButton(0, false);
		Assert.True(Screen.lockCursor && !Screen.showCursor);
		Host.Key("escape");
		Assert.True(!Screen.lockCursor && Screen.showCursor);
	}

	[Theory]
	[InlineData(RuntimePlatform.WindowsWebPlayer, false)]
	[InlineData(RuntimePlatform.OSXEditor, true)]
	public void J34_PlatformSwitch_FlagOffDeactivatesTreeEditorKeeps(RuntimePlatform platform, bool shown) {
		Engine.Platform = platform;
		Launch();
		GameObject note = GameObject.Find("Menu").GetComponentsInChildren<OSDependantDisabler>(true)[0].gameObject;
		Assert.All(note.GetComponentsInChildren<Transform>(true), t => Assert.Equal(shown, t.gameObject.active));
	}

	[Fact]
	public void J35_InstantPortal_ExitAtDestinationMarkerHidden() {
		Launch();
		GameObject from = GameObject.Find("InstantPortal"), to = GameObject.Find("InstantPortalDestination");
		Portal p = ((Portal[])Object.FindObjectsOfType(typeof(Portal))).Single(x => x.Entrance == from);
		Assert.Equal(to.transform.position, p.ExitPosition);
		Assert.False(to.renderer.enabled);
	}

	[Fact]
	public void J37_EditorKeys_GenerateResetPortalReposition() {
		Engine.IsEditor = true;
		Launch();
		Host.Type("H7");
		Host.Click("ButtonGo");
		Run(4f, 0.05f);
		TunnelManager tm = TunnelManager.Singleton;
		// F2: a section at every open end of the live tree.
		List<EndPoint> open = tm.endPoints.FindAll(e => !e.sectionLink && tm.tree.nodes.ContainsKey(e.GetComponent<LinkToSection>().section));
		Assert.True(open.Count > 1);
		Host.Key("f2");
		Assert.All(open, e => Assert.NotNull(e.sectionLink));
		// F1: back to the start endpoint at the origin and the intro sections (100 / 30).
		Host.Key("f1");
		Assert.Equal(4, tm.tree.Count);
		Assert.Equal(Vector3.zero, tm.tree.head.value.transform.position);
		// F3: the next section placed goes through a portal.
		long id = Sections(tm).Max(d => d._ID);
		Host.Key("f3");
		Host.Key("f2");
		Assert.Contains("-p-", Sections(tm).Where(d => d._ID > id).OrderBy(d => d._ID).First().name);
		Host.Key("f4");
		// F5: a new start and five sections around the craft.
		Host.Key("f5");
		Assert.Equal(6, tm.tree.Count);
		Assert.InRange((Player.Singleton.transform.position - tm.tree.head.value.transform.position).magnitude, 0, 5);
	}

	static IEnumerable<SectionData> Sections(TunnelManager tm) {
		return tm.tree.nodes.Keys.Select(g => g.GetComponent<SectionData>()).Where(d => d);
	}
}
