/*
 * Holds a size vector for other code to read, with no behaviour of its own.
 */
using UnityEngine;
 
 public class Size : MonoBehaviour {
     public Vector3 size;
 }
