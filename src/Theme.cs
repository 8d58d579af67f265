/*
 * Holds one theme's prefabs: a gateway entry and exit, lists of sections and obstacles, and a
 * percentage used for exiting.
 */
using UnityEngine;
using System.Collections.Generic;
 
 public class Theme : MonoBehaviour {
     public GameObject 						gatewayEntry;
     public List<GameObject>					sections;
     public List<GameObject>					obstacles;
     public GameObject						gatewayExit;
     public int								percentChangeOfExiting;
 }
