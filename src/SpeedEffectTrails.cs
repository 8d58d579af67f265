/*
 * Runs a ring of 21 trail renderers placed ahead of the object as a speed effect. Enable scatters
 * every trail and starts Update. Every 0.1 seconds, Update moves a cursor one step round the ring.
 * While generating, it switches on the trail at the cursor, and it always switches off and
 * repositions the trail four steps ahead. Disable only stops new trails, and the component turns
 * itself off once none are on.
 */
using UnityEngine;
using System.Collections.Generic;
 
 public class SpeedEffectTrails : MonoBehaviour {
     public TrailRenderer	baseTrail;
     
     List<TrailRenderer>		tr = new List<TrailRenderer>();
     float					time;
     int						enabler;
     int						enabledCount;
     bool					generate;
     
     void Awake() {
         tr.Add(baseTrail);
         baseTrail.enabled = false;
         
         // Twenty copies plus the base trail give 21 entries, parented here so their local
         // positions follow this object.
         for(int i = 0; i < 20; i++) {
             TrailRenderer ntr = Instantiate(baseTrail, transform.position, baseTrail.transform.rotation) as TrailRenderer;
             ntr.transform.parent = transform;
             ntr.enabled = false;
             
             tr.Add(ntr);
         }
         
         enabler = 0;
         // Starts off so Update does nothing until Enable is called.
         enabled = false;
     }	
     // Update is called once per frame
     void Update () {
         time += Time.deltaTime;
         
         if(time > .1f) {
         
             enabler = (enabler + 1) % tr.Count;
             // A trail switched on at index 5 is switched off when the cursor reaches 1, since (1
             // + 4) % 21 = 5, which is 17 ticks or about 1.7 seconds later.
             int add = (enabler + 4) % tr.Count;
             
             if(tr[add].enabled) {
                 tr[add].enabled = false;
                 PositionTrail(tr[add]);
                 enabledCount--;
             }
             
             if(generate) {
                 if(!tr[enabler].enabled) { //has not vbeen initialized
                     tr[enabler].enabled = true;
                     enabledCount++;
                 }
             }
             
             time = 0.0f;
             
             // After Disable, trails expire one by one, and when the count reaches zero the
             // component stops updating until Enable.
             if(enabledCount <= 0) {
                 enabled = false;
                 enabledCount = 0;
             }
         }
     }
     /// <summary>
     /// Puts the trail 50 units ahead on local z, at a random whole-degree angle and a radius of 5
     /// to 15 units around that axis.
     /// </summary>
     void PositionTrail(TrailRenderer tr) {
         tr.transform.localPosition = Vector3.forward * 50 + Quaternion.AngleAxis(Random.Range(0, 360), Vector3.forward)*Vector3.up * Random.Range(5f, 15f);
     }
     /// <summary>
     /// Repositions every trail, including ones still on, then restarts generation.
     /// </summary>
     public void Enable() {
         foreach(TrailRenderer t in tr) {
             PositionTrail(t);
         }
         
         generate = true;
         enabled = true;
     }
     public void Disable() {
         generate = false;
     }
 }
