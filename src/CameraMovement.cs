/*
 * Turns mouse drags or touch gestures into a rotating, zooming camera, using velocities that decay
 * each frame so motion carries on after input stops. In Update, when canMove is set, input is
 * added to cameraVelocity: drags on the mouse path, and one or two tracked touches on the touch
 * path. That velocity is then damped, clamped and added to cameraEuler, which is applied to the
 * transform and whose yaw is passed to CameraManager. A pinch sets zoomVelocity, and the zoom
 * block at the end of Update turns it into a field of view even when canMove is false. Start must
 * run first: it fills cam, the field-of-view baseline and the static Inst.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraMovement : MonoBehaviour {
    public bool canMove;

    /// <summary>
    /// Accumulated angles in degrees, with x as pitch and y as yaw; z is never changed by Update.
    /// </summary>
    private Vector3 cameraEuler = Vector3.zero;
    /// <summary>
    /// Angular speed in degrees per second, since Update scales it by Time.deltaTime; x drives
    /// pitch and y drives yaw.
    /// </summary>
    private Vector3 cameraVelocity = Vector3.zero;

    /// <summary>
    /// Multiplied in once per frame, so decay depends on frame rate. After 10 frames without input,
    /// 0.95^10 leaves about 60% of the speed.
    /// </summary>
    private float dragFactor = 0.95f;
    private float minVelocity = 0.02f;
    private float maxVelocity = 300f;
    /// <summary>
    /// Input deltas are fractions of the shorter screen side, so a drag across 0.1 of that side
    /// adds 36 degrees per second.
    /// </summary>
    private float dragSpeed = 360f;

    private Vector3 lastMousePosition = Vector3.zero;
    /// <summary>
    /// Finger ids in the order they touched down; slots 0 and 1 are the pair used for pinch and
    /// two-finger pan.
    /// </summary>
    private List<int> activeFingers = new List<int>();

    private Camera cam;
    /// <summary>
    /// Divides origFOV. It is clamped to 0.8–12 while zoom steps run, then eased back into 1–10
    /// once they stop.
    /// </summary>
    private float zoom = 1.0f;
    private float origFOV = 60f;
    private float origWidthFOV = 60f;
    private bool useTouches = false;
    /// <summary>
    /// Normalized distance between the first two tracked fingers on the last frame, so a pinch is
    /// measured frame to frame.
    /// </summary>
    private float previousDistance = 0f;
    private bool updateZoom = false;
    /// <summary>
    /// Only its sign is read: positive shrinks zoom and widens the view, negative does the
    /// opposite.
    /// </summary>
    private float zoomVelocity = 0f;

    /// <summary>
    /// With this factor, a zoomVelocity of 1 becomes 0.25, then 0.0625, then 0.0156, which is below
    /// minZoomVelocity. So one pinch frame gives up to three 3% zoom steps.
    /// </summary>
    private float zoomDragFactor = 0.25f;
    private float minZoomVelocity = 0.02f;

    /// <summary>
    /// Assigned in Start, so Inst is null until then, and a later instance's Start replaces it.
    /// </summary>
    private static CameraMovement _inst = null;
    public static CameraMovement Inst
    {
        get { return _inst; }
    }

    // Use this for initialization
    void Start () {
        _inst = this;
        cam = GetComponent<Camera>();

        // The vertical field of view at startup is the base that zoom divides.
        origFOV = cam.fieldOfView;
        origWidthFOV = origFOV * cam.aspect;

        // Check if the platform we're running supports touches
        if (Input.touchSupported) {
            // Chosen once, so on touch-capable platforms the mouse branch never runs.
            useTouches = true;
        }
    }
	
	// Update is called once per frame
	void Update () {
        if (canMove)
        {
            if (useTouches)
            {
                int fingerCount = Input.touchCount;
                
                // Make sure the number of fingers on the screen is the same as we think it should be
                if (fingerCount != activeFingers.Count)
                {
                    // If not then go through each of the touches to see which are new
                    for (int i = 0; i < fingerCount; i++)
                    {
                        Touch touch = Input.GetTouch(i);
                        if (touch.phase == TouchPhase.Began)
                        {
                            activeFingers.Add(touch.fingerId);
                        } else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                        {
                            activeFingers.Remove(touch.fingerId);
                        }
                    }

                    // If there are exactly two fingers, set previous distance
                    if (activeFingers.Count == 2)
                    {
                        Vector2 finger1 = Vector2.zero;
                        Vector2 finger2 = Vector2.zero;

                        // Dividing by the shorter screen side keeps gestures independent of
                        // resolution. On 1920x1080, 108 pixels becomes 0.1.
                        float normalize = Mathf.Min(Screen.width, Screen.height);
                        for (int i = 0; i < fingerCount; i++)
                        {
                            Touch touch = Input.GetTouch(i);
                            // Touches are matched by fingerId, not by index, because GetTouch
                            // order need not follow touch-down order.
                            if (touch.fingerId == activeFingers[0])
                            {
                                finger1 = touch.position;
                            } else if (touch.fingerId == activeFingers[1])
                            {
                                finger2 = touch.position;
                            }

                        }

                        // Normalize the positions
                        finger1 /= normalize;
                        finger2 /= normalize;

                        // Set the distance
                        previousDistance = (finger1 - finger2).magnitude;
                    }
                }
                // Else if there is one finger on the surface
                else if (fingerCount == 1)
                {
                    // Zero fingers with an empty list fall through to the final else, where the
                    // loops do nothing.
                    Vector2 delta = Vector2.zero;
                    // Find out which finger this is
                    for (int i = 0; i < fingerCount; i++)
                    {
                        Touch touch = Input.GetTouch(i);
                        if (touch.fingerId == activeFingers[0])
                        {
                            // First check if it was released
                            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                            {
                                // Removing the finger empties the list, so the next frame with no
                                // touches matches the count of zero.
                                activeFingers.Remove(touch.fingerId);
                            } else if (touch.phase == TouchPhase.Moved)
                            {
                                // Get its delta position
                                delta = touch.deltaPosition;
                            }
                        }
                    }

                    // Normalize the delta position
                    float normalize = Mathf.Min(Screen.width, Screen.height);
                    delta /= normalize;

                    // Set the camera velocity based on the deltas
                    cameraVelocity.y -= delta.x * dragSpeed;
                    cameraVelocity.x += delta.y * dragSpeed;
                }
                // Else if there are two fingers on the surface
                else if (fingerCount == 2)
                {
                    // First check if they're still down
                    for (int i = 0; i < fingerCount; i++)
                    {
                        Touch touch = Input.GetTouch(i);
                        if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                        {
                            activeFingers.Remove(touch.fingerId);
                        }
                    }

                    // If they're both still here, continue with the update
                    if (activeFingers.Count == 2)
                    {
                        Vector2 finger1 = Vector2.zero;
                        Vector2 finger2 = Vector2.zero;
                        Vector2 delta1 = Vector2.zero;
                        Vector2 delta2 = Vector2.zero;

                        // Get the first finger positions
                        float normalize = Mathf.Min(Screen.width, Screen.height);
                        for (int i = 0; i < fingerCount; i++)
                        {
                            Touch touch = Input.GetTouch(i);
                            if (touch.fingerId == activeFingers[0])
                            {
                                finger1 = touch.position;
                                delta1 = touch.deltaPosition;
                            } else if (touch.fingerId == activeFingers[1])
                            {
                                finger2 = touch.position;
                                delta2 = touch.deltaPosition;
                            }
                        }

                        // Normalize the positions
                        finger1 /= normalize;
                        finger2 /= normalize;

                        // Calculate stuff
                        float distance = (finger1 - finger2).magnitude;
                        // Both deltas are unit vectors, so a still finger, whose normalized delta
                        // is zero, gives a dot of 0 and is treated as a pinch.
                        float dot = Vector2.Dot(delta1.normalized, delta2.normalized);

                        // If the dot product is close to one, consider them traveling in the same direction
                        if (dot > 0.9f)
                        {
                            // Normalize the delta position
                            delta1 /= normalize;

                            // Set the camera velocity based on the deltas
                            cameraVelocity.y -= delta1.x * dragSpeed;
                            cameraVelocity.x += delta1.y * dragSpeed;

                            zoomVelocity = 0f;
                            updateZoom = true;
                        } else
                        {
                            // Get the difference from the last frame
                            // If positive zoom out, if negative zoom in
                            if (distance - previousDistance < -0.002f)
                            {
                                zoomVelocity = 1.0f;
                                updateZoom = true;
                            } else if (distance - previousDistance > 0.002f)
                            {
                                zoomVelocity = -1.0f;
                                updateZoom = true;
                            }
                            else
                            {
                                zoomVelocity = 0f;
                                // Setting updateZoom even with zero velocity keeps the idle easing
                                // in the zoom block from running while two fingers stay down.
                                updateZoom = true;
                            }
                        }


                        // Save for next frame
                        previousDistance = distance;
                    }
                }
                // Else if there are more than two fingers on the surface
                else
                {
                    // First get if any of them are ended or canceled
                    bool hadFirstFingers = false;
                    for (int i = 0; i < fingerCount; i++) {
                        Touch touch = Input.GetTouch(i);
                        if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                        {
                            // If either of the first two fingers lifts, the list shifts and a
                            // different pair moves into slots 0 and 1.
                            if (activeFingers[0] == touch.fingerId || activeFingers[1] == touch.fingerId)
                            {
                                hadFirstFingers = true;
                            }
                            activeFingers.Remove(touch.fingerId);
                        }
                    }

                    if (activeFingers.Count >= 2)
                    {
                        // Get the location of the first two remaining fingers
                        Vector2 finger1 = Vector2.zero;
                        Vector2 finger2 = Vector2.zero;
                        Vector2 delta1 = Vector2.zero;
                        Vector2 delta2 = Vector2.zero;

                        // Get the first finger positions
                        float normalize = Mathf.Min(Screen.width, Screen.height);
                        for (int i = 0; i < fingerCount; i++)
                        {
                            Touch touch = Input.GetTouch(i);
                            if (touch.fingerId == activeFingers[0])
                            {
                                finger1 = touch.position;
                                delta1 = touch.deltaPosition;
                            }
                            else if (touch.fingerId == activeFingers[1])
                            {
                                finger2 = touch.position;
                                delta2 = touch.deltaPosition;
                            }
                        }

                        // Normalize the positions
                        finger1 /= normalize;
                        finger2 /= normalize;

                        float distance = (finger1 - finger2).magnitude;

                        // When the pair changed, gestures are skipped for one frame, and only the
                        // distance is reseeded from the new pair to avoid a false pinch.
                        if (!hadFirstFingers)
                        {
                            // Calculate stuff
                            float dot = Vector2.Dot(delta1.normalized, delta2.normalized);

                            // If the dot product is close to one, consider them traveling in the same direction
                            if (dot > 0.9f)
                            {
                                // Normalize the delta position
                                delta1 /= normalize;

                                // Set the camera velocity based on the deltas
                                cameraVelocity.y -= delta1.x * dragSpeed;
                                cameraVelocity.x += delta1.y * dragSpeed;

                                zoomVelocity = 0f;
                                updateZoom = true;
                            }
                            else
                            {
                                // Get the difference from the last frame
                                // If positive zoom out, if negative zoom in
                                if (distance - previousDistance < -0.002f)
                                {
                                    zoomVelocity = 1.0f;
                                    updateZoom = true;
                                }
                                else if (distance - previousDistance > 0.002f)
                                {
                                    zoomVelocity = -1.0f;
                                    updateZoom = true;
                                }
                                else
                                {
                                    zoomVelocity = 0f;
                                    updateZoom = true;
                                }
                            }
                        }

                        // Save for next frame
                        previousDistance = distance;
                    }
                }
            }
            else
            {
                Vector3 deltaMousePosition = (Input.mousePosition - lastMousePosition);
                // The last position updates every frame, even with the button up. On the press
                // frame the delta is zeroed, so movement made before the press does not rotate.
                lastMousePosition = Input.mousePosition;
                if (Input.GetMouseButtonDown(0))
                {
                    deltaMousePosition = Vector3.zero;
                }

                float normalize = Mathf.Min(Screen.width, Screen.height);
                deltaMousePosition /= normalize;
                if (Input.GetMouseButton(0))
                {
                    cameraVelocity.y -= deltaMousePosition.x * dragSpeed;
                    cameraVelocity.x += deltaMousePosition.y * dragSpeed;
                }
            }

            // Damping comes before the clamp to ±300 and the snap to zero below 0.02, so released
            // input fades and then stops exactly.
            cameraVelocity *= dragFactor;
            cameraVelocity.x = Mathf.Clamp(cameraVelocity.x, -maxVelocity, maxVelocity);
            cameraVelocity.y = Mathf.Clamp(cameraVelocity.y, -maxVelocity, maxVelocity);

            if (Mathf.Abs(cameraVelocity.x) < minVelocity)
            {
                cameraVelocity.x = 0;
            }
            if (Mathf.Abs(cameraVelocity.y) < minVelocity)
            {
                cameraVelocity.y = 0;
            }

            // Dividing by zoom slows rotation when zoomed in. At zoom 2, the same velocity turns
            // half as far per second.
            cameraEuler += cameraVelocity * Time.deltaTime / zoom;

            // Keep Yaw between 0 and 360 so we can check it better
            if (cameraEuler.y < 0f)
            {
                // One 360 step is enough because a frame moves at most 300 × deltaTime degrees,
                // which is under 360 for deltaTime below 1.2 seconds.
                cameraEuler.y += 360f;
            }
            else if (cameraEuler.y >= 360f)
            {
                cameraEuler.y -= 360f;
            }

            // Cap to max/min Pitch on user input
            cameraEuler.x = Mathf.Clamp(cameraEuler.x, -90f, 90f);

            // Set rotation
            cam.transform.eulerAngles = cameraEuler;

            // The yaw is handed over every frame the camera can move, which needs
            // CameraManager.Inst to be set.
            CameraManager.Inst.gvrViewer.SetCameraOffset(cameraEuler.y);
        }

        // ZOOM

        if (zoomVelocity > 0f)
        {
            // Mathf.Pow(0.97f, 1f) is just 0.97, so each step changes zoom by 3%. The 0.8 floor
            // gives a field of view of 75 for a 60-degree base.
            zoom *= Mathf.Pow(0.97f, 1f);
            updateZoom = true;
            if (zoom < 0.8f)
            {
                zoom = 0.8f;
            }
        } else if (zoomVelocity < 0f)
        {
            // The ceiling of 12 gives a field of view of 5 for a 60-degree base.
            zoom /= Mathf.Pow(0.97f, 1f);
            updateZoom = true;
            if (zoom > 12f)
            {
                zoom = 12f;
            }
        }

        zoomVelocity *= zoomDragFactor;
        if (Mathf.Abs(zoomVelocity) < minZoomVelocity)
        {
            zoomVelocity = 0f;
        }

        // The easing branches run only on frames without zoom activity. They move zoom 5% per
        // frame back into the 1–10 band.
        if (updateZoom)
        {
            float newFOV = origFOV / zoom;
            cam.fieldOfView = newFOV;

            updateZoom = false;
        } else if (zoom < 1f)
        {
            // For example, 0.8 becomes about 0.842, 0.886, 0.933, 0.982, and then clamps to 1 on
            // the fifth frame.
            zoom /= Mathf.Pow(0.95f, 1f);
            if (zoom > 1f)
            {
                zoom = 1f;
            }
            float newFOV = origFOV / zoom;
            cam.fieldOfView = newFOV;
        } else if (zoom > 10f)
        {
            // For example, 12 becomes about 11.4, 10.83, 10.29, then 9.77, which clamps to 10 on
            // the fourth frame.
            zoom *= Mathf.Pow(0.95f, 1f);
            if (zoom < 10f)
            {
                zoom = 10f;
            }
            float newFOV = origFOV / zoom;
            cam.fieldOfView = newFOV;
        }


    }

    /// <summary>
    /// Resets motion and faces the given yaw with zero pitch and roll. Before Start, cam is null,
    /// so the angle is only stored until Update applies it. SetCameraOffset is not called here;
    /// Update calls it on the next frame where canMove is set.
    /// </summary>
    public void SetYaw(float yaw)
    {
        cameraVelocity.Set(0, 0, 0);
        cameraEuler.Set(0, yaw, 0);

        if (cam != null)
        {
            cam.transform.eulerAngles = cameraEuler;
        }
    }
}
