/*
 * Draws up to four flickering lines from the object to surfaces found by sweeping rays. Each
 * frame, four rays 90 degrees apart turn around the world x axis. Each ray has a one-in-ten chance
 * of being cast up to 1000 units. A hit keeps that line visible for five seconds, and its inner
 * points are rebuilt every frame by random midpoint displacement.
 */
using UnityEngine;

public class ProximityEffect : MonoBehaviour {
	
	public Material lineMat;
	
	float scanner;
	
	GameObject[] lines;
	LineRenderer[] renderers;
	Vector3[][] points;
	Vector3[] sources;
	Vector3[] contacts;
	float[] time;
	
	float tau = 2 * Mathf.PI;
	int maxLines = 4;
	int maxPoints = 6;
	
	// Use this for initialization
	void Awake() {
		lines = new GameObject[maxLines];
		renderers = new LineRenderer[maxLines];
		points = new Vector3[maxLines][];
		sources = new Vector3[maxLines];
		contacts = new Vector3[maxLines];
		time = new float[maxLines];
		for (int i=0; i<maxLines; i++) {
			points[i] = new Vector3[maxPoints];
			lines[i] = new GameObject("Line"+i);
			renderers[i] = (LineRenderer) lines[i].AddComponent("LineRenderer");
			lines[i].transform.position = Vector3.zero;
			lines[i].transform.rotation = Quaternion.identity;
			renderers[i].SetVertexCount(maxPoints);
			renderers[i].material = lineMat;
			renderers[i].SetWidth(10f, 1f);
		}		
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 pos = transform.position;
		// Wraps each second, so each ray makes a full turn per second.
		scanner = (scanner + Time.deltaTime) % 1f;
		for (int i=0; i<maxLines; i++) {
			float theta = scanner * tau + tau / maxLines * i;
			Vector3 dir = new Vector3(100, Mathf.Cos(theta) * 50, Mathf.Sin(theta) * 50);
			RaycastHit hit;
			// The integer range yields 0..9, so a ray is cast on about one frame in ten.
			if (Random.Range(0,10) < 1 && Physics.Raycast(pos, dir, out hit, 1000)) {
				sources[i] = pos;
				contacts[i] = hit.point;
				time[i] = 5.0f;
			}
			if (time[i] > 0) {
				time[i] -= Time.deltaTime;
				// The line starts from the current position each frame, so it follows the object
				// to a fixed contact.
				UpdatePoints(renderers[i], points[i], pos, contacts[i]);
				if (!renderers[i].enabled) renderers[i].enabled = true;
			} else if (renderers[i].enabled) {
				renderers[i].enabled = false;
			}
		}
	}
	
	void UpdatePoints(LineRenderer lr, Vector3[] points, Vector3 start, Vector3 end) {
		points[0] = start;
		points[maxPoints - 1] = end;
		lr.SetPosition(0, start);
		lr.SetPosition(maxPoints - 1, end);
		Subdivide(lr, points, 0, maxPoints - 1);
	}
	
	/// <summary>
	/// Recursively sets the midpoint of each span; with six points, ends 0 and 5 give 2, then 1, 3
	/// and 4, filling every slot.
	/// </summary>
	void Subdivide(LineRenderer lr, Vector3[] points, int start, int end) {
		if (end - start <= 1) return;
		int mid = (end + start) / 2;
		points[mid] = (points[start] + points[end]) / 2 + Random.insideUnitSphere * Random.Range(0, 0.1f);
		lr.SetPosition(mid, points[mid]);
		Subdivide(lr, points, start, mid);
		Subdivide(lr, points, mid, end);
	}
}
