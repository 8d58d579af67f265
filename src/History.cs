/*
 * Holds a timestamp together with a position and a rotation.
 */
using UnityEngine;

public class History {

	public float timestamp;
	public Vector3 position;
	public Quaternion rotation;

	public History(float p_time, Vector3 p_position, Quaternion p_rotation){
		timestamp = p_time;
		position = p_position;
		rotation = p_rotation;
	}
}
