/*
 * At start, turns each checkpoint into an invisible trigger and clears the materials of obstacle
 * markers, exits and entrances so they draw nothing.
 */
using UnityEngine;
 
 public class SectionData : MonoBehaviour {
     public GameObject[]		entrances;
     public GameObject[]		exits;
     
     /// <summary>
     /// Not serialized, so these values are not stored with the prefab or scene.
     /// </summary>
     [System.NonSerialized] public int 	_themeID;
     [System.NonSerialized] public long	_ID;
     
     // Use this for initialization
     void Start () {
         // Assigning this empty array leaves a renderer with no materials to draw.
         Material[]		tmaterials = new Material[0];
         
         foreach(Checkpoint check in GetComponentsInChildren<Checkpoint>()) {
             check.gameObject.renderer.enabled = false;
             check.gameObject.collider.isTrigger = true;
         }
         
         foreach(ObstacleMarker om in GetComponentsInChildren<ObstacleMarker>()) {
             om.renderer.materials = tmaterials;
         }
         
         foreach(GameObject go in exits) {
             // Exits without a renderer are skipped, but entrances are not checked, so each
             // entrance must have one.
             if(go.renderer!=null)
                go.renderer.materials = tmaterials;
         }
         foreach(GameObject go in entrances) { //entrances
             go.renderer.materials = tmaterials;
         }
     }
 }
