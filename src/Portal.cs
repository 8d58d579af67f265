/*
 * Renders a see-through portal. The entrance object and its children get a depth-mask material,
 * the PortalEntrance tag and layer 20, while a second camera follows the viewer, shifted by exit
 * minus entrance, and draws only the screen rectangle the entrance covers. PortalEntrance helpers
 * on those children report when a camera draws the entrance, which sets Viewer and Visible, and
 * PortalManager reorders camera depths after either change. Teleport shifts an object by the same
 * offset. OnPoolDestroy restores the entrance objects and resets state for reuse from the pool.
 */
using UnityEngine;

public class Portal : MonoBehaviour {
    [SerializeField]
    private Material _depthMask;

    public Camera _camera;
    private Camera _viewer;
    [System.NonSerialized]
    public GameObject _entrance;
    private PortalEntrance _pEntrance;
    private Vector3 _entrancePosition;
    private Vector3 _entranceBoundsMin, _entranceBoundsMax;
    [System.NonSerialized]
    public Vector3[] _entranceBoundsCorners;
    private Quaternion _rotation;
    private Vector3 _exitPosition = Vector3.zero;
    private bool _visible;
    private Material[] matsDepthMask;
	
    public void Awake() {
        _viewer = Camera.main;
        // One copy of the mask material per portal, shared by every masked renderer of its
        // entrance.
        matsDepthMask = new Material[] { new Material(_depthMask) };
    }
    public Camera Viewer {
        get {
            return _viewer;
        }
        set {
            _viewer = value;
            PortalManager.Singleton.Reorder();
        }
    }
    public GameObject Entrance {
        get {
            return _entrance;
        }
        set {
            // Any earlier entrance is restored first, so reassigning leaves no old objects masked.
            PortalToNormal();
			
			bool portalVisible = false;
			
			// Check if the entrance is an Endpoint that does NOT want its parent
			// applying a texture.
			bool ignoreParentTexture = false;
			EndPoint endpoint = value.GetComponent<EndPoint>();
			if (endpoint != null) {
				ignoreParentTexture = endpoint.ignoreParentTexture;
			}

            // Caching and naming
			name = "Portal (" + value.name + ")";
			_camera.name = name;
            _entrance = value;
            _entrancePosition = _entrance.transform.position;
            // Position and bounds are cached once here and not refreshed; the eight corners of
            // this axis-aligned box are what LateUpdate projects and what PortalEntrance tests.
            _entranceBoundsMin = _entrance.renderer.bounds.min;
            _entranceBoundsMax = _entrance.renderer.bounds.max;
            _entranceBoundsCorners = new Vector3[]{
                new Vector3(_entranceBoundsMin.x, _entranceBoundsMin.y, _entranceBoundsMin.z),
                new Vector3(_entranceBoundsMin.x, _entranceBoundsMin.y, _entranceBoundsMax.z),
                new Vector3(_entranceBoundsMin.x, _entranceBoundsMax.y, _entranceBoundsMin.z),
                new Vector3(_entranceBoundsMin.x, _entranceBoundsMax.y, _entranceBoundsMax.z),
                new Vector3(_entranceBoundsMax.x, _entranceBoundsMin.y, _entranceBoundsMin.z),
                new Vector3(_entranceBoundsMax.x, _entranceBoundsMin.y, _entranceBoundsMax.z),
                new Vector3(_entranceBoundsMax.x, _entranceBoundsMax.y, _entranceBoundsMin.z),
                new Vector3(_entranceBoundsMax.x, _entranceBoundsMax.y, _entranceBoundsMax.z)
            };

            // GetComponentsInChildren includes the entrance itself, so the root is masked too
            // unless its EndPoint sets ignoreParentTexture.
            Transform[] children = _entrance.GetComponentsInChildren<Transform>();
            foreach (Transform child in children) {
				// Skip if this is an endpoint that doesn't want its parent's texture overwritten
				if (child.gameObject == value && ignoreParentTexture)
					continue;
				
                // _pEntrance ends up as the last helper added, and LateUpdate and PortalToNormal
                // use only that one.
                _pEntrance = child.gameObject.AddComponent<PortalEntrance>();
                _pEntrance.portal = this;
                if (child.gameObject.renderer != null) {
                    // The original materials, tag and layer are kept on the helper so that
                    // PortalToNormal can put them back.
                    _pEntrance.originalMaterials = child.gameObject.renderer.materials;
                    child.gameObject.renderer.materials = matsDepthMask;
                    // The portal starts visible if any masked renderer is already visible to some
                    // camera.
                    portalVisible |= child.gameObject.renderer.isVisible;
                }
                _pEntrance.originalTag = child.gameObject.tag;
                _pEntrance.originalLayer = child.gameObject.layer;
                _pEntrance.enabled = true;
                child.gameObject.tag = "PortalEntrance";
                child.gameObject.layer = 20;
            }

            Visible = portalVisible;
        }
    }
    private void PortalToNormal() {
		name = "Portal (unattached)";
        if (_entrance != null) {
            Component[] cs = _entrance.GetComponentsInChildren<PortalEntrance>();
            foreach (PortalEntrance child in cs) {
                if (child.gameObject.renderer != null) {
                    child.gameObject.renderer.materials = child.originalMaterials;
                }
                child.gameObject.tag = child.originalTag;
                child.gameObject.layer = child.originalLayer;
                // Only the helper component is removed; the entrance objects themselves stay.
                Destroy(child);
            }
            if (_pEntrance)
                _pEntrance.enabled = false;
        }
        _entrance = null;
    }
    public Vector3 EntrancePosition {
        get {
            return _entrancePosition;
        }
    }
    public Vector3 ExitPosition {
        get {
            return _exitPosition;
        }
        set {
            _exitPosition = value;
        }
    }
    public Quaternion Rotation {
        get {
            return _rotation;
        }
        set {
            // Rotation turns the entrance object itself, so _entrance must already be set.
            _entrance.transform.rotation = value;
            _rotation = value;
        }
    }
    public bool Visible {
        get {
            return _visible;
        }
        set {
            // The check skips a destroyed Portal; disabling the component stops LateUpdate, and
            // the portal camera follows the same flag.
            if (this)
                this.enabled = value;

            _visible = value;
            _camera.enabled = value;
            // Only becoming visible triggers a depth reorder; hiding does not.
            if (_visible)
                PortalManager.Singleton.Reorder();
        }
    }
    public void Teleport(GameObject teleportee) {
        // A pure translation that keeps the teleportee's rotation. Example: with entrance (0,0,0)
        // and exit (10,0,0), an object at (1,2,0) moves to (11,2,0).
        teleportee.transform.position += _exitPosition - _entrancePosition;
    }
    private void LateUpdate() {
        // Vector3.zero means no exit, so nothing is positioned until ExitPosition is set to some
        // other point.
        if (_entrance != null && _exitPosition != Vector3.zero) {
            Transform viewpoint = _viewer.transform;

            // Position the camera
            _camera.transform.position = viewpoint.position - _entrancePosition + _exitPosition;
            _camera.transform.rotation = viewpoint.rotation;

            // Don't draw unless this camera can see it
            if (!GeometryUtility.TestPlanesAABB(
                    GeometryUtility.CalculateFrustumPlanes(_viewer),
                    _entrance.renderer.bounds)) {
                Visible = false;
                if (_pEntrance)
                    _pEntrance.visible = false;
                return;
            }

            // Set camera's near plane to within the object to prevent unrenderable pixels
            _camera.nearClipPlane = Mathf.Max(0.01f, (_entrance.renderer.bounds.center - _viewer.transform.position).magnitude - _entrance.renderer.bounds.size.magnitude);

            // VIEWPORT CALCULATION CODE adapted from http://www.terathon.com/code/scissor.html
            // Find a good screen rectangle for the rendered area
            Rect screenBounds = new Rect(1f, 1f, -1f, -1f);

            // One of the points will be set to off-screen, if the portal intersects the near
            // clip plane. The other 3 points can correctly project onto the screen, so set
            // their screen boundaries.
            Vector3[] t = new Vector3[8];
            // Each corner is projected to viewport space (0 to 1 across the viewer) and folded
            // into the rectangle, clamped to the screen. The rectangle starts inverted, with xMin
            // 1 and xMax 0, so the first corner sets both ends.
            for (int i = 0; i < 8; i++) {
                t[i] = _viewer.WorldToViewportPoint(_entranceBoundsCorners[i]);
                screenBounds.xMin = Mathf.Max(Mathf.Min(screenBounds.xMin, t[i].x), 0f);
                screenBounds.xMax = Mathf.Min(Mathf.Max(screenBounds.xMax, t[i].x), 1f);
                screenBounds.yMin = Mathf.Max(Mathf.Min(screenBounds.yMin, t[i].y), 0f);
                screenBounds.yMax = Mathf.Min(Mathf.Max(screenBounds.yMax, t[i].y), 1f);
            }

            // Make sure the bounds are entirely within the screen
            screenBounds.width = Mathf.Min(1f - screenBounds.x, screenBounds.width);
            // Width and height are clamped so the rectangle never runs past the right or top edge.
            screenBounds.height = Mathf.Min(1f - screenBounds.y, screenBounds.height);

            // Set both the rendering region and the perspective region so we get a smoothly
            // transitioning image and it doesn't matter if the object intersects the near
            // clip plane.
            _camera.rect = new Rect(0f, 0f, 1f, 1f);
            // The full-screen projection is captured first, and the scale and shift below are
            // applied on top of it.
            _camera.ResetProjectionMatrix();
            Matrix4x4 oldProjection = _camera.projectionMatrix;

			// Set it relative to the parent camera viewport
            screenBounds.x = _viewer.rect.x + screenBounds.x * _viewer.rect.width;
            screenBounds.y = _viewer.rect.y + screenBounds.y * _viewer.rect.height;
            screenBounds.width *= _viewer.rect.width;
            screenBounds.height *= _viewer.rect.height;

            _camera.rect = screenBounds;

            // viewport1 scales clip space by 1/width and 1/height and shifts it; viewport2
            // subtracts the rectangle's offset. Together they keep the image where a full-screen
            // camera would place it while only the rectangle is drawn. Example: x 0.25 and width
            // 0.5 give scale 2 and a net shift of 0.
            Matrix4x4 viewport1 = Matrix4x4.TRS(new Vector3(1f / screenBounds.width - 1f, 1f / screenBounds.height - 1f, 0f), 
                                  Quaternion.identity, new Vector3(1f / screenBounds.width, 1f / screenBounds.height, 1f));
            Matrix4x4 viewport2 = Matrix4x4.TRS(new Vector3(-screenBounds.x * 2f / screenBounds.width, -screenBounds.y * 2f / screenBounds.height, 0f), 
				                  Quaternion.identity, Vector3.one);

            // The original projection applies first, then viewport1 and then viewport2.
            _camera.projectionMatrix = viewport2 * viewport1 * oldProjection;
            // END VIEWPORT CALCULATION CODE
        }
    }
    /// <summary>
    /// Receives the pool's destroy notice, either directly or forwarded by PortalEntrance. When
    /// destroyee is another object, the portal object is returned to the pool too, and every cached
    /// value is reset.
    /// </summary>
    public void OnPoolDestroy(GameObject destroyee) {
        PortalToNormal();
        if (destroyee != this.gameObject) {
            ObjectPool.Singleton.Destroy(this.gameObject);
        }
        _exitPosition = Vector3.zero;
        _viewer = Camera.main;
        _entrancePosition = Vector3.zero;
        _rotation = Quaternion.identity;
        _visible = false;
        _entrance = null;
    }
}
