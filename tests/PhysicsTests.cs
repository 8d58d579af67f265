/*
 * Builds small scenes by hand, not the example's scene, to check three behaviours. They are the
 * GUI camera's mouse handling of buttons and radio buttons, an ambient sound that plays while a
 * rigidbody is in its trigger, and proximity lines from a craft to what its rays hit. Clickable
 * builds the child layout the GUI scripts look for. Point and Button move or press the mouse and
 * then step one frame, so each change is read by the next update.
 */
using UnityEngine;
using Xunit;

// Physics and cameras: clicks through the GUI camera, ambient sound triggers, proximity lines.
public class PhysicsTests : EngineTest {
	// What a button's command reaches.
	class Target : MonoBehaviour {
		/// <summary>
		/// Counts each Ping command that GUIClick sends to this object.
		/// </summary>
		public int pings;
		void Ping() { pings++; }
	}

	static Renderer Part(string name, Transform parent) {
		GameObject g = new GameObject(name);
		g.transform.parent = parent;
		g.transform.localPosition = Vector3.zero;
		Renderer r = g.AddComponent<MeshRenderer>();
		// Each part gets its own material, so recolouring one part leaves the others alone.
		r.sharedMaterial = new Material();
		return r;
	}

	// A button as the menu has it: Fill, Outline, a text, a box for the GUI camera's ray, GUIClick.
	static GameObject Clickable(string name, Vector3 pos, GameObject target) {
		GameObject g = new GameObject(name);
		g.transform.position = pos;
		// The box the GUI camera's ray must hit: 4 wide and 1.4 high around the button's position.
		g.AddComponent<BoxCollider>().size = new Vector3(4, 1.4f, 0.2f);
		// Fill hidden and Outline shown is the idle look.
		Part("Fill", g.transform).enabled = false;
		Part("Outline", g.transform);
		Part("Text", g.transform).gameObject.AddComponent<TextMesh>();
		GUIClick click = g.AddComponent<GUIClick>();
		click.commandTarget = target;
		click.command = "Ping";
		return g;
	}

	static void Point(Camera cam, Vector3 world) {
		// Viewport coordinates run from 0 to 1, so they are scaled by the screen size to give the
		// mouse position in pixels.
		Vector3 v = cam.WorldToViewportPoint(world);
		Engine.SetMousePosition(v.x * Screen.width, v.y * Screen.height);
		Engine.Step(0.02f);
	}

	static void Button(bool held) {
		Engine.SetMouseButton(0, held);
		Engine.Step(0.02f);
	}

	[Fact]
	public void GUIMouse_HoverFills_ReleaseSendsCommand_DisabledSendsNothing_RadioShowsValue() {
		// Objects made between BeginScene and EndScene start together, as one scene load.
		Engine.BeginScene();
		Camera cam = new GameObject("GuiCamera").AddComponent<Camera>();
		cam.gameObject.AddComponent<GUIMouse>();
		Target target = new GameObject("Target").AddComponent<Target>();
		GameObject go = Clickable("Go", new Vector3(0, 0, 10), target.gameObject);
		GUIButton button = go.AddComponent<GUIButton>();
		GameObject opt = Clickable("Option", new Vector3(0, 3, 10), target.gameObject);
		GUIRadioButton radio = opt.AddComponent<GUIRadioButton>();
		Engine.EndScene();
		Renderer fill = go.transform.FindChild("Fill").renderer, outline = go.transform.FindChild("Outline").renderer;
		Renderer text = go.transform.FindChild("Text").renderer;
		Vector3 off = new Vector3(-20, -20, 10);

		Point(cam, go.transform.position);
		// Hovering shows Fill, hides Outline and turns the text black.
		Assert.True(fill.enabled && !outline.enabled);
		Assert.Equal(Color.black, text.material.color);
		Button(true);
		// Pressing alone sends nothing; the command goes on release over the button.
		Assert.Equal(0, target.pings);
		Button(false);
		Assert.Equal(1, target.pings);
		Point(cam, off);
		Assert.True(!fill.enabled && outline.enabled);
		Assert.Equal(Color.white, text.material.color);

		// Once disabled, hovering and clicking change nothing and the text turns grey.
		button.Enabled = false;
		Point(cam, go.transform.position);
		Button(true);
		Button(false);
		Assert.Equal(1, target.pings);
		Assert.True(!fill.enabled && outline.enabled);
		Assert.Equal(Color.grey, text.material.color);

		Renderer rFill = opt.transform.FindChild("Fill").renderer, rOutline = opt.transform.FindChild("Outline").renderer;
		Point(cam, opt.transform.position);
		Assert.True(rFill.enabled && !rOutline.enabled);
		// A radio button's hover fill is grey.
		Assert.Equal(Color.grey, rFill.material.color);
		Point(cam, off);
		Assert.True(!rFill.enabled && rOutline.enabled);
		// Selected: filled with white text, and hovering changes nothing.
		radio.Value = true;
		Point(cam, opt.transform.position);
		Assert.True(rFill.enabled && rOutline.enabled);
		Assert.Equal(Color.white, opt.transform.FindChild("Text").renderer.material.color);
	}

	[Fact]
	public void AmbientSound_PlaysWhileARigidbodyIsInItsTrigger() {
		GameObject hum = new GameObject("Hum");
		// Scale 10 makes the unit trigger box span -5 to 5 on each axis.
		hum.transform.localScale = new Vector3(10, 10, 10);
		hum.AddComponent<BoxCollider>().isTrigger = true;
		AudioSource src = hum.AddComponent<AudioSource>();
		src.clip = new AudioClip(5);
		hum.AddComponent<AmbientSound>();
		GameObject craft = new GameObject("Craft");
		craft.transform.position = new Vector3(0, 0, -10);
		craft.AddComponent<BoxCollider>();
		// Moving at 10 a second along z from -10, the craft's unit box passes right through the
		// trigger.
		craft.AddComponent<Rigidbody>().velocity = new Vector3(0, 0, 10);

		Run(0.3f);
		Assert.False(src.isPlaying);
		// In from about 0.4 s to 1.6 s; each change waits up to 0.3 s.
		Run(0.8f);
		Assert.True(src.isPlaying);
		// The play position stays within 0 to 5.
		Assert.InRange(src.time, 0f, 5f);
		Run(1.0f);
		Assert.False(src.isPlaying);
	}

	[Fact]
	public void ProximityEffect_DrawsLinesFromTheCraftToWhatItsRaysHit() {
		GameObject craft = new GameObject("Craft");
		craft.AddComponent<ProximityEffect>().lineMat = new Material();
		LineRenderer[] lines = new LineRenderer[4];
		// The four lines Line0 to Line3 exist once ProximityEffect has been added, and are found
		// by name.
		for (int i = 0; i < 4; i++) lines[i] = GameObject.Find("Line" + i).GetComponent<LineRenderer>();

		// Nothing to hit: no line shows.
		Run(2f);
		foreach (LineRenderer l in lines) Assert.False(l.enabled);

		// A wall whose near face is at x = 49 meets every ray.
		GameObject wall = new GameObject("Wall");
		wall.transform.position = new Vector3(50, 0, 0);
		wall.AddComponent<BoxCollider>().size = new Vector3(2, 200, 200);
		Run(1f);
		// Moved after a second, so each line's start is checked against a new position after a
		// single frame.
		craft.transform.position = new Vector3(0, 2, 0);
		Engine.Step(0.02f);
		int shown = 0;
		foreach (LineRenderer l in lines) {
			if (!l.enabled) continue;
			shown++;
			// Point 0 of each shown line is the craft's position, and point 5 ends on the wall's
			// face, to three decimals.
			Assert.Equal(craft.transform.position, l.positions[0]);
			Assert.Equal(49f, l.positions[5].x, 3);
		}
		Assert.True(shown > 0);
	}
}
