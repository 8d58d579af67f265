using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Base for tests: a fresh engine with its own settings file; fails the test if the game logged an error.
public abstract class EngineTest : IDisposable {
	protected readonly string prefsPath = Path.GetTempFileName();

	protected EngineTest() {
		Engine.Reset();
		Engine.PrefsPath = prefsPath;
		Engine.Seed(1);
	}

	// Frames of a fixed dt until the given seconds have passed.
	protected static void Run(float seconds, float dt = 0.02f) {
		for (int i = (int)Math.Round(seconds / dt); i > 0; i--) Engine.Step(dt);
	}

	public void Dispose() {
		int errors = Engine.ErrorCount;
		string log = string.Join("\n", Engine.Log);
		File.Delete(prefsPath);
		Assert.True(errors == 0, errors + " error(s) logged:\n" + log);
	}
}

// Base for job tests: the example's scene, launched as the host launches it; the score server is unreachable
// unless a test gives one.
public abstract class GameTest : EngineTest {
	protected static void Launch(string tracker = "http://127.0.0.1:1/") {
		SceneBuilder.Build(tracker);
		Run(1.5f);
	}

	protected static string Text(string name) {
		return GameObject.Find(name).GetComponent<TextMesh>().text;
	}
}
