/*
 * Builds an endless, branching tunnel out of pooled section prefabs. Open EndPoints mark where the
 * next section may attach: GenerateTunnel picks a prefab per endpoint, and
 * PlaceNewSectionAtEndpoint positions it, sending it through a portal to clear space when it would
 * collide or stray too far, after which the new section's endpoints replace the used ones. Placed
 * sections are recorded in a tree whose head moves to the section the player enters, and
 * EnterSection prunes everything outside that section's subtree and queues it for lazy return to
 * the pool. Two coroutines started in Start delete queued objects one at a time and add sections
 * while the tree is small. Nothing is generated until StartTunnels sets running, and ResetTunnels
 * clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TunnelManager : MonoBehaviour
{
  /// <summary>
  /// Filled at runtime rather than serialised; GenerateTunnel and GenerateObstacle index it by
  /// theme ID.
  /// </summary>
  [NonSerialized]
  public Theme[] themes;
  public GameObject reverser;
  public GameObject[] sectionIntro;
  public GameObject tunnelContainer;
  public GameObject poolContainer;
  public GameObject prefabPortal;

  /// <summary>
  /// Open attachment points; each GenerateTunnel call replaces the ones it extends with the new
  /// sections' endpoints.
  /// </summary>
  public List<EndPoint> endPoints = new List<EndPoint>();
  public TreeList tree = new TreeList();

  private ObjectPool pool;
  /// <summary>
  /// Set to 1 by the F3 key to force the next eligible placement through a portal, and cleared
  /// after any portal.
  /// </summary>
  private int portalTest;
  private bool running;
  private GameObject start;
  /// <summary>
  /// Incremented before each placement, so section IDs start at 1 and are unique per manager.
  /// </summary>
  private long ID;

  private static TunnelManager _instance;

  public static TunnelManager Singleton
  {
    get {
      // Unity's overloaded bool conversion treats a destroyed instance as missing, so the lookup
      // repeats after destruction.
      if (!_instance)
      {
        _instance = FindObjectOfType(typeof(TunnelManager)) as TunnelManager;
      }

      return _instance;
    }
  }

  /// <summary>
  /// Assigned to the reverser's renderer on reset to strip all its materials.
  /// </summary>
  private readonly Material[] noMaterials = new Material[] {};

  // Maximum radius of space checking.
  private float maxTunnelRadius = 1000f;
  // Maximum distance from 0,0,0.
  // Since tunnels are usually higher than they are wide, keeping this low helps stop us having
  // tunnels over our heads.
  private float maxGameArea = 20000;

  // Minimum sections to keep ahead of the player all the time.
  private int minimumSections = 30;

  // Lazy deletion of sections, over a long period rather than all at once, preventing frame drops.
  private LinkedList<GameObject> lazyDeleter = new LinkedList<GameObject>();

  public void Start()
  {
    ResetTunnels();

    StartCoroutine(this.LazyDeleter());
    StartCoroutine(this.MaintainMinimumSections());
  }

  public void ResetTunnels()
  {
    pool  = ObjectPool.Singleton;
    // Update only handles debug keys, so it is enabled in the editor only.
    enabled = Application.isEditor;
    running = false;

    // Stopping by name only affects coroutines started by name, which is why InitialisePool is
    // started with a string here.
    StopCoroutine("InitialisePool");
    reverser.renderer.materials = noMaterials;
    // Everything pooled goes back before the pool is refilled.
    pool.RepoolAll();
    StartCoroutine("InitialisePool");
  }

  public void StartTunnels()
  {
    // A fresh list and tree discard any state from an earlier run.
    endPoints = new List<EndPoint>();
    tree      = new TreeList();

    // Turns off collisions within and between layers 8 and 9.
    Physics.IgnoreLayerCollision(8, 8);
    Physics.IgnoreLayerCollision(8, 9);
    Physics.IgnoreLayerCollision(9, 9);

    // The endpoint is named Start, which exempts the first placement from the portal test.
    CreateEndPoint(Vector3.zero, Quaternion.identity);

    running = true;
    // The number of intro sections scales with starting speed, e.g. 600 gives 20.
    StartTunnelsStraight((int)((float)Game.Singleton.initialSpeed / 30f));
  }

  private void StartTunnelsStraight(int number)
  {
    var prefabs = new List<GameObject>();
    prefabs.AddRange(this.sectionIntro);

    for (int i = 0; i < number; i++)
    {
      // A null endpoint extends every open endpoint, so each pass adds one intro section per
      // endpoint.
      GenerateTunnel(null, 0, prefabs);
    }
  }

  public void CreateEndPoint(Vector3 position, Quaternion rotation)
  {
    var newEndGO = new GameObject("Start");
    var endpoint = newEndGO.AddComponent("EndPoint") as EndPoint;

    newEndGO.transform.parent        = tunnelContainer.transform;
    newEndGO.transform.position      = position;
    newEndGO.transform.localScale    = Vector3.one;
    newEndGO.transform.localRotation = rotation;

    this.tree.Add (newEndGO);
    this.endPoints.Add(endpoint);
  }

  private IEnumerator InitialisePool()
  {
    var poolitems = new List<GameObject>();
    // Keyed by prefab name, so prefabs sharing a name are pooled once, and the first one found
    // wins.
    var prefabs   = new Dictionary<string, GameObject>();

    Debug.Log ("Pool: filling.");

    var modes = GameModes.Singleton.modes;
    foreach (var gm in modes)
    {
      foreach (var gm_th in gm.themes)
      {
        foreach (GameObject gm_th_section in gm_th.sections)
        {
          if (!prefabs.ContainsKey(gm_th_section.name))
          {
            prefabs.Add(gm_th_section.name, gm_th_section);
          }
        }

        foreach (GameObject gm_th_obstacle in gm_th.obstacles)
        {
          if (!prefabs.ContainsKey(gm_th_obstacle.name))
          {
            prefabs.Add(gm_th_obstacle.name, gm_th_obstacle);
          }
        }

        if (gm_th.gatewayEntry != null && !prefabs.ContainsKey(gm_th.gatewayEntry.name))
        {
          prefabs.Add(gm_th.gatewayEntry.name, gm_th.gatewayEntry);
        }

        if (gm_th.gatewayExit != null && !prefabs.ContainsKey(gm_th.gatewayExit.name))
        {
          prefabs.Add(gm_th.gatewayExit.name, gm_th.gatewayExit);
        }
      }
    }

    if (!prefabs.ContainsKey(prefabPortal.name))
    {
      prefabs.Add (prefabPortal.name, prefabPortal);
    }

    // Ten copies of each distinct prefab are created before any is released, so the pool ends up
    // holding ten spares of each.
    for (int i = 0; i < 10; i++)
    {
      foreach (GameObject topool in prefabs.Values)
      {
        var pooled = pool.Instantiate(topool, false);
        poolitems.Add(pooled);
      }
    }

    foreach (GameObject killMe in poolitems)
    {
      pool.Destroy(killMe);
      // One instance goes back to the pool per frame, spreading the cost over frames.
      yield return null;
    }

    Debug.Log ("Pool: filled (" + poolitems.Count + ").");
  }

  public void GenerateTunnel()
  {
    this.GenerateTunnel(null, 0);
  }

  public void GenerateTunnel(EndPoint forEndPoint, int themeID)
  {
    // An endpoint that already has a section attached is never extended again.
    if (forEndPoint != null && forEndPoint.sectionLink != null)
    {
      return;
    }

    int newTheme = themeID;

    // Change theme entirely.
    int chance = UnityEngine.Random.Range(0, 100);
    // Rolls 0 to 99 against the current theme's exit percentage, so a value of 25 leaves the theme
    // on about a quarter of calls.
    if (chance < themes[themeID].percentChangeOfExiting)
    {
      // Picks a different theme uniformly: with 4 themes and current 1, Range yields 0 to 2, and
      // the increment maps 1 to 2 and 2 to 3, skipping 1.
      newTheme = UnityEngine.Random.Range(0, themes.Length-1);
      if  (newTheme >= themeID)
      {
        newTheme++;
      }
    }

    // Special transitions between different themes.
    if (newTheme != themeID)
    {
      if (themes[themeID].gatewayExit != null)
      {
        var exit = new List<GameObject>(){ themes[themeID].gatewayExit };
        // Each gateway call returns the last endpoint it created, so the next piece attaches after
        // it; the exit uses the old theme and the entry the new one.
        forEndPoint = GenerateTunnel(forEndPoint, themeID, exit);
      }

      themeID = newTheme;

      if (themes[themeID].gatewayEntry != null)
      {
        var entry = new List<GameObject>(){ themes[themeID].gatewayEntry };
        forEndPoint = GenerateTunnel(forEndPoint, themeID, entry);
      }
    }

    // Actual tunnel generation.
    GenerateTunnel(forEndPoint, themeID, themes[themeID].sections);
  }

  public EndPoint GenerateTunnel(
    EndPoint             forEndPoint,
    int                  themeID,
    List<GameObject>     prefabs
  ) {
    int prefab = 0;
    EndPoint last = null;

    if (forEndPoint != null && forEndPoint.sectionLink != null)
    {
      return null;
    }

    if (!running)
    {
      return null;
    }

    // Collected first and applied after the loop, because endPoints cannot change while it is
    // being enumerated.
    var fromEndPoints = new List<EndPoint>();
    var toEndPoints = new List<EndPoint>();

    foreach (EndPoint endpoint in endPoints)
    {
      if (endpoint == null)
      {
        continue;
      }

      // With a live forEndPoint only that endpoint is extended; otherwise all of them are.
      if (forEndPoint && endpoint != forEndPoint)
      {
        continue;
      }

      fromEndPoints.Add(endpoint);
      prefab = UnityEngine.Random.Range(0, prefabs.Count);

      toEndPoints.AddRange(
        PlaceNewSectionAtEndpoint(endpoint, prefabs[prefab], themeID)
      );
    }

    foreach (var endpoint in fromEndPoints)
    {
      endpoint.enabled = false;
      endPoints.Remove(endpoint);
    }

    foreach (var endpoint in toEndPoints)
    {
      endPoints.Add(endpoint);
      last = endpoint;

      endpoint.enabled = true;
    }

    // Null when nothing was placed, as when not running, when the endpoint was already linked or
    // when no endpoints exist.
    return last;
  }

  public List<EndPoint> PlaceNewSectionAtEndpoint(
    EndPoint     endPoint,
    GameObject   section,
    int          themeID
  ) {
    var obj = endPoint.gameObject;
    GameObject endpointGO = null;
    var link = obj.GetComponent<LinkToSection>();
    var linkedToName = string.Empty;
    GameObject linkedTo = null;
    var newGOPos = Vector3.zero;
    var newEndPoints = new List<EndPoint>();

    // An endpoint carrying LinkToSection attaches under its linked section in the tree, and the
    // new name is prefixed with that section's ID; if that section was already pruned, nothing is
    // placed.
    if (link)
    {
      linkedTo = link.section;
      linkedToName = linkedTo.GetComponent<SectionData>()._ID.ToString() + "-";
      if (!tree.nodes.ContainsKey(linkedTo))
      {
        return newEndPoints;
      }
    }
    else
    {
      // Otherwise the endpoint's own object is the tree parent.
      linkedTo = obj;
    }

    var newGO = pool.Instantiate(section, false);
    tree.Add(linkedTo, newGO);

    // Set this proper early on, because it's needed on SetActiveRecursivelly
    var sectionData = newGO.GetComponent<SectionData>();
    // Set before activation so components reading them during SetActiveRecursively see the right
    // theme and ID.
    sectionData._themeID = themeID;
    sectionData._ID      = ++this.ID;

    endpointGO = sectionData.entrances[UnityEngine.Random.Range(0, sectionData.entrances.Length)];

    newGO.transform.rotation = obj.transform.rotation;
    // Rotation is set first so the entrance offset is measured in the new orientation; the section
    // is then shifted so the chosen entrance lands on the endpoint, e.g. an endpoint at (0,0,100)
    // and an entrance 10 units behind the pivot along z put the pivot at (0,0,110).
    newGOPos = obj.transform.position + (newGO.transform.position - endpointGO.transform.position);

    Vector3 boundingBox = this.pool.Size(newGO);

    // If this is not the first tunnel, and we intersect with something, start a portal.
    if (endPoint.gameObject.name != "Start" && endPoint.gameObject.name != "Reverser" &&
      (
        endPoint.alwaysPortal ||
        BoxCast(newGOPos, newGO.transform.rotation, boundingBox) ||
        portalTest == 1 ||
        obj.transform.position.magnitude > maxGameArea
      ) )
    {
      // The portal target is a random point with no collider within maxTunnelRadius, and the
      // section is shifted so its entrance sits there instead.
      Vector3 space = GetClearSpace(maxTunnelRadius);

      PortalManager.Singleton.Create(obj, space);
      newGOPos = space + (newGO.transform.position - endpointGO.transform.position);

      portalTest = 0;

      linkedToName += "p-";
    }

    newGO.transform.position = newGOPos;
    if (endPoint != null)
    {
      endPoint.sectionLink = newGO;
    }

    newGO.SetActiveRecursively(true);

    // Markers take the section's theme so their obstacles match it.
    foreach (ObstacleMarker om in newGO.GetComponentsInChildren<ObstacleMarker>())
    {
      om.themeID  = themeID;
      om.enabled = true;
    }

    // Every child EndPoint becomes a candidate and carries the theme forward for
    // MaintainMinimumSections.
    foreach (EndPoint e in newGO.GetComponentsInChildren<EndPoint>())
    {
      e.themeID = themeID;
      newEndPoints.Add(e);
    }

    // Names read as optional linked ID, optional p- for a portal, then own ID and prefab name,
    // e.g. 12-p-15- followed by the prefab name.
    newGO.name = linkedToName + sectionData._ID.ToString() + "-" + section.name;

    GameModes.Singleton.current.OnGenerateTunnel(newGO);
    return newEndPoints;
  }

  public void EnterSection(GameObject section)
  {
    PruneTree(section);

    // Tells everything under the reverser to release pooled objects before the reverser moves.
    reverser.BroadcastMessage("OnPoolDestroy", reverser, SendMessageOptions.DontRequireReceiver);

    var oldSection = reverser.GetComponent<LinkToSection>();
    if (oldSection.section != section)
    {
      var sectionScript = section.GetComponent<SectionData>();

      // The reverser moves onto the entered section's first entrance and is reopened as an
      // endpoint with sectionLink cleared, so generation can attach there again; the Contains
      // check keeps it listed once.
      var entrance = sectionScript.entrances[0];
      reverser.transform.position = entrance.transform.position;
      reverser.transform.rotation = Quaternion.LookRotation(entrance.transform.forward, -entrance.transform.up);

      var e = reverser.GetComponent<EndPoint>();
      e.enabled = true;
      e.themeID = sectionScript._themeID;
      e.sectionLink = null;
      if (!endPoints.Contains(e))
      {
        endPoints.Add(e);
      }

      oldSection.section = section;
    }
  }

  public void GenerateObstacle(ObstacleMarker forMarker, int themeID)
  {
    // Disabled first, so the marker is spent even when no obstacle is produced.
    forMarker.enabled = false;

    var list = themes[themeID].obstacles;
    if (list.Count > 0)
    {
      int rand = UnityEngine.Random.Range(0, list.Count);
      // Empty slots in the obstacle list are skipped.
      if (list[rand])
      {
        var obj = pool.Instantiate(list[rand],true);
        obj.transform.position = forMarker.transform.position;
        obj.transform.rotation = forMarker.transform.rotation;
        obj.transform.localScale = Vector3.one;
        forMarker.obstacle = obj;

        GameModes.Singleton.current.OnGenerateObstacle(obj);
      }
    }
  }

  private void PruneTree(GameObject keep)
  {
    // Play catchup if keep isn't where the player has just arrived.
    if (!tree.nodes.ContainsKey(keep))
    {
      // When the entered section is no longer in the tree, the whole tunnel is rebuilt around the
      // player.
      this.RepositionTunnels();
      return;
    }

    // Removes every node except the entered section and its descendants.
    PruneTreeRecurse(tree.head, keep);

    // Move it.
    tree.head = tree.nodes[keep];
  }

  public void RepositionTunnels()
  {
    Debug.Log ("Emergency tunnel reset.");

    // With keep null the recursion removes every node.
    PruneTreeRecurse(tree.head, null);
    tree.head = null;

    // Player position
    Player.Singleton.transform.position = GetClearSpace(maxTunnelRadius);
    Player.Singleton.prevPos = Player.Singleton.transform.position;

    // Generate new endpoint
    CreateEndPoint(
      Player.Singleton.transform.position,
      Quaternion.LookRotation(-Player.Singleton.transform.right, Player.Singleton.transform.up)
    );

    // Generate 5 straight sections to start with
    this.StartTunnelsStraight(5);
  }

  private void PruneTreeRecurse(TreeNode node, GameObject keep)
  {
    // Stopping at keep preserves it and all its descendants; children are removed before their
    // parent.
    if (node == null || node.value == keep)
    {
      return;
    }

    foreach (var child in node.children)
    {
      PruneTreeRecurse(child, keep);
    }

    tree.Remove(node.value);
    // Removal from the tree is immediate, while destruction is deferred to LazyDeleter.
    lazyDeleter.AddLast(node.value);
  }

  private void Update()
  {
    // Reset tunnels
    if (Input.GetKeyDown(KeyCode.F1))
    {
      ResetTunnels();
      StartTunnels();
    }

    // Generate Tunnel
    if (Input.GetKeyDown(KeyCode.F2))
    {
      GenerateTunnel();
    }

    // Test collisions on current section
    if (Input.GetKeyDown(KeyCode.F3))
    {
      portalTest = 1;
    }

    // Draw connections of tree
    if (Input.GetKeyDown(KeyCode.F4))
    {
      ShowTree(tree.head);
    }

    // Reposition tunnels
    if (Input.GetKeyDown(KeyCode.F5))
    {
      RepositionTunnels();
    }
  }

  // Delete objects slowly after a 100th of a second, causes less dropped frames
  private IEnumerator LazyDeleter()
  {
    while (true)
    {
      // At most one queued object is handled every 0.01 seconds.
      yield return new WaitForSeconds(0.01f);

      if (lazyDeleter.Count > 0)
      {
        var goDelete = lazyDeleter.First.Value;
        lazyDeleter.Remove(goDelete);

        if (goDelete != null)
        {
          foreach (var go in goDelete.GetComponentsInChildren<EndPoint>())
          {
            // The deleted object's endpoints are unlinked and dropped from the open list so
            // generation does not extend them.
            go.sectionLink = null;
            endPoints.Remove(go);
          }

          // Delete all obstacles
          foreach (var om in goDelete.GetComponentsInChildren<ObstacleMarker>())
          {
            if (om.obstacle != null)
            {
              GameModes.Singleton.current.OnUnloadObstacle(om.obstacle);
              // Each obstacle goes back to the pool after the mode is told about it.
              pool.Destroy(om.obstacle);
              om.obstacle = null;
            }
          }

          // If this was a tunnel, tell everyone it's being deleted.
          if (goDelete.GetComponent<SectionData>())
          {
            GameModes.Singleton.current.OnUnloadTunnel(goDelete);
          }

          pool.Destroy(goDelete);
        }
      }
    }
  }

  // Continually poll how many sections we have and generate new ones
  // if we have too few. This is safer than relying on a few key events.
  private IEnumerator MaintainMinimumSections()
  {
    while (true)
    {
      yield return new WaitForSeconds(0.25f);

      // Every 0.25 seconds, sections are added while the tree holds fewer than minimumSections
      // nodes.
      if (this.tree.Count < minimumSections && endPoints.Count > 0)
      {
        // Range excludes its upper bound, so the last endpoint is never picked directly; when the
        // pick is the reverser and others exist, the next index is used, e.g. 3 endpoints give 0
        // or 1, and a reverser at 1 moves the pick to 2. With one endpoint, Range(0,0) returns 0.
        int rand = UnityEngine.Random.Range(0, endPoints.Count-1);
        if(endPoints[rand].gameObject == this.reverser && endPoints.Count > 1)
        {
          rand++;
        }

        this.GenerateTunnel(endPoints[rand], endPoints[rand].themeID);
      }
    }
  }

  private Vector3 GetClearSpace(float radius)
  {
    var val = new Vector3();

    bool overlaps = false;
    do
    {
      // Retries random points within maxGameArea of the origin until a sphere of the given radius
      // there touches no collider, looping for as long as that takes.
      val = UnityEngine.Random.insideUnitSphere * maxGameArea;
      overlaps = Physics.CheckSphere(val, radius);
    }
    while (overlaps);

    return val;
  }

  // Test if there is anything in the way for a given bounding box
  private bool BoxCast(Vector3 center, Quaternion rotation, Vector3 size)
  {
    // Checks a sphere of half the box diagonal, centred one diagonal length along the rotated
    // right axis from center.
    var pos = center + rotation * Vector3.right * size.magnitude;

    if (Physics.CheckSphere(pos, size.magnitude/2))
    {
      // A hit leaves a red cross visible for 30 seconds in the scene view.
      Debug.DrawLine(pos, pos + (rotation * (Vector3.forward * size.magnitude)), Color.red, 30);
      Debug.DrawLine(pos, pos + (rotation * (-Vector3.forward * size.magnitude)), Color.red, 30);

      Debug.DrawLine(pos, pos + (rotation * (Vector3.up * size.magnitude)), Color.red, 30);
      Debug.DrawLine(pos, pos + (rotation * (-Vector3.up * size.magnitude)), Color.red, 30);

      Debug.DrawLine(pos, pos + (rotation * (Vector3.right * size.magnitude)), Color.red, 30);
      Debug.DrawLine(pos, pos + (rotation * (-Vector3.right * size.magnitude)), Color.red, 30);

      return true;
    }

    return false;
  }

  // Draw Tree
  private void ShowTree(TreeNode head)
  {
    // Draws each parent-child link in yellow for 2 seconds, recursing depth first.
    foreach(TreeNode val in head.children)
    {
      Debug.DrawLine (head.value.transform.position, val.value.transform.position, Color.yellow, 2);
      ShowTree(val);
    }

    // Leaves get a 20-unit cross on all three axes.
    if (head.children.Count == 0)
    {
      Debug.DrawLine (head.value.transform.position - (Vector3.up * 10), head.value.transform.position + (Vector3.up * 10), Color.yellow, 2);
      Debug.DrawLine (head.value.transform.position - (Vector3.right * 10), head.value.transform.position + (Vector3.right * 10), Color.yellow, 2);
      Debug.DrawLine (head.value.transform.position - (Vector3.forward * 10), head.value.transform.position + (Vector3.forward * 10), Color.yellow, 2);
    }
  }
}
