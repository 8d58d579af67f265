// Stand-in for the Unity engine: the engine maker's image effects (glow and radial blur), as plain behaviours that
// keep their settings and draw nothing.
public class GlowEffect : UnityEngine.MonoBehaviour {
	public UnityEngine.Color glowTint = UnityEngine.Color.white;
}

public class RadialBlur : UnityEngine.MonoBehaviour {
}
