/*
 * Moves this object to another object's pose and turns a background half as far.
 * MessageSetDestination starts a one-second eased move that Update plays, after which the
 * component disables itself; MessageSetDestinationFast jumps at once. The component stays disabled
 * between moves, so Update runs only during a transition.
 */
using UnityEngine;

public class MenuRotator : MonoBehaviour {
    public GameObject background;

    private const float moveDuration = 1f;

    private Vector3 desiredPosition;
    private Quaternion desiredRotation;
    private Vector3 oldPosition;
    private Quaternion oldRotation;
    private float timeMove;
    /// <summary>
    /// The background's rotation at Awake, the reference that SetBackgroundRotation blends from.
    /// </summary>
    private Quaternion defaultBackgroundRotation;

    private void Awake() {
        defaultBackgroundRotation = background.transform.rotation;
        this.enabled = false;
    }

    private void Update() {
        // Seconds since the move began; past moveDuration the pose is set exactly to the target,
        // so the move never ends slightly short.
        float t = Time.time - timeMove;
        if (t > moveDuration) {
            t = 1f;
            transform.position = desiredPosition;
            transform.rotation = desiredRotation;
            this.enabled = false;
        } else {
            t /= moveDuration;
            // Ease in and out
            t = 0.5f - Mathf.Cos(t * Mathf.PI) / 2f;
            transform.position = Vector3.Lerp(oldPosition, desiredPosition, t);
            transform.rotation = Quaternion.Lerp(oldRotation, desiredRotation, t);
        }
        SetBackgroundRotation();
    }

    public void MessageSetDestination(GameObject to) {
        oldPosition = transform.position;
        oldRotation = transform.rotation;
        desiredPosition = to.transform.position;
        desiredRotation = to.transform.rotation;
        timeMove = Time.time;
        this.enabled = true;
    }
    public void MessageSetDestinationFast(GameObject to) {
        transform.position = to.transform.position;
        transform.rotation = to.transform.rotation;
        SetBackgroundRotation();
        this.enabled = false;
    }

    private void SetBackgroundRotation() {
        // An even blend of the start rotation and this object's, so the background turns half as
        // far as this object.
        background.transform.rotation = Quaternion.Lerp(defaultBackgroundRotation, transform.rotation, 0.5f);
        Debug.DrawLine(background.transform.position, 5f * (defaultBackgroundRotation * Vector3.forward), Color.red, 1f);
        Debug.DrawLine(background.transform.position, 5f * (transform.rotation * Vector3.forward), Color.blue, 1f);
    }
}
