using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

public class InputCam : MonoBehaviour
{
    public Camera Cam;
    public Camera RCCCam;
    public bool IsActiveCameraControl;
    public static List<KeyCode> CameraInputs;
    private const float k_LookDistance = 100f;
    [SerializeField] private float m_MoveSpeed = 1f;
    [Range(0f, 10f)] [SerializeField] private float m_TurnSpeed = 1.5f;
    [SerializeField] private float m_TurnSmoothing = 0.0f;
    [SerializeField] private float m_TiltMax = 75f;
    [SerializeField] private float m_TiltMin = 45f;
    [SerializeField] private bool m_LockCursor = false;
    [SerializeField] private bool m_VerticalAutoReturn = false;
    private float m_LookAngle;
    private float m_TiltAngle;
    private float FOV;
    private float YCameraPosition;
    private bool IsInterface;
    private Canvas[] Canvas;

    // Pivot rotation
    private Vector3 m_PivotEulers;
    private Quaternion m_PivotTargetRot;
    private Quaternion m_TransformTargetRot;

    private void Awake()
    {
        // The list is static and rebuilt by every instance's Awake, so it always holds this fixed
        // set of keys.
        CameraInputs = new List<KeyCode>();
        CameraInputs.Add(KeyCode.F4);
        CameraInputs.Add(KeyCode.F5);
        CameraInputs.Add(KeyCode.R);
        CameraInputs.Add(KeyCode.F);
        CameraInputs.Add(KeyCode.LeftShift);
        CameraInputs.Add(KeyCode.UpArrow);
        CameraInputs.Add(KeyCode.DownArrow);
        CameraInputs.Add(KeyCode.LeftArrow);
        CameraInputs.Add(KeyCode.RightArrow);
        CameraInputs.Add(KeyCode.C);
        CameraInputs.Add(KeyCode.Space);
    }

    private void OnEnable()
    {
        // The canvas list is only captured when this component is enabled.
        Canvas = FindObjectsOfType<Canvas>();
        if (!RCCCam)
        {
            // This falls back to the object tagged MainCamera when no camera was assigned. If no
            // such object exists, this throws.
            RCCCam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.F5))
        {
            CamModeSwitch();
        }
        if (Input.GetKeyDown(KeyCode.F4))
        {
            InterfaceSwitch();
        }
        if (IsActiveCameraControl)
        {
            // Scrolling changes the speed by three units per scroll step. Any speed below 1 is
            // reset to 1.25, so the speed never stays below 1 after a frame.
            m_MoveSpeed = m_MoveSpeed < 1 ? 1.25f : m_MoveSpeed + (Input.GetAxis("Mouse ScrollWheel") * 3);
            if (Input.GetMouseButton(1))
            {
                HandleRotationMovement();
            }
            foreach (KeyCode key in CameraInputs)
            {
                if (Input.GetKeyDown(key))
                {
                    switch (key)
                    {
                        case KeyCode.R:
                            Cam.fieldOfView += 2f;
                            break;
                        case KeyCode.F:
                            Cam.fieldOfView -= 2f;
                            break;
                        case KeyCode.LeftShift:
                            // Holding Shift multiplies the speed by five, and releasing it divides
                            // by five. If the speed is reset to 1.25 while Shift is held, the
                            // release still divides, leaving 0.25. The next frame then resets it
                            // again.
                            m_MoveSpeed *= 5;
                            break;
                    }
                }
                else if (Input.GetKeyUp(key))
                {
                    switch (key)
                    {
                        case KeyCode.R:
                            break;
                        case KeyCode.F:
                            break;
                        case KeyCode.LeftShift:
                            m_MoveSpeed /= 5;
                            break;
                    }
                }
                // This runs on every held frame, including the frame of the key-down, so movement
                // starts at once. Keys with no move case give a zero vector.
                if (Input.GetKey(key))
                {
                    CameraMove(key);
                }
            }
        }
    }
    private void HandleRotationMovement()
    {
        // When the game is paused the mouse look is skipped, so the angles do not build up while
        // time is frozen.
        if (Time.timeScale < float.Epsilon)
            return;

        // Read the user input
        var x = CrossPlatformInputManager.GetAxis("Mouse X");
        var y = CrossPlatformInputManager.GetAxis("Mouse Y");

        // Adjust the look angle by an amount proportional to the turn speed and horizontal input.
        m_LookAngle += x * m_TurnSpeed;

        // Rotate the rig (the root object) around Y axis only:
        m_TransformTargetRot = Quaternion.Euler(0f, m_LookAngle, 0f);

        if (m_VerticalAutoReturn)
        {
            // For tilt input, we need to behave differently depending on whether we're using mouse or touch input:
            // on mobile, vertical input is directly mapped to tilt value, so it springs back automatically when the look input is released
            // we have to test whether above or below zero because we want to auto-return to zero even if min and max are not symmetric.
            m_TiltAngle = y > 0 ? Mathf.Lerp(0, -m_TiltMin, y) : Mathf.Lerp(0, m_TiltMax, -y);
        }
        else
        {
            // on platforms with a mouse, we adjust the current angle based on Y mouse input and turn speed
            m_TiltAngle -= y * m_TurnSpeed;
            // and make sure the new value is within the tilt range
            m_TiltAngle = Mathf.Clamp(m_TiltAngle, -m_TiltMin, m_TiltMax);
        }

        // Tilt input around X is applied to the camera pivot transform. Clamp this value/restrict.
        m_PivotTargetRot = Quaternion.Euler(m_TiltAngle, m_PivotEulers.y, m_PivotEulers.z);

        // Tilt is set on the camera's local rotation and yaw on its parent, so the camera needs a
        // parent transform.
        Cam.transform.localRotation = m_PivotTargetRot;

        Cam.transform.parent.localRotation = m_TransformTargetRot;
    }

    public void CamModeSwitch()
    {
        IsActiveCameraControl = !IsActiveCameraControl;
        // Each camera moves between display 0 and display 1, so only one of them renders to the
        // main display at a time.
        Cam.targetDisplay = IsActiveCameraControl ? 0 : 1;
        RCCCam.targetDisplay = IsActiveCameraControl ? 1 : 0;
    }

    public void InterfaceSwitch()
    {
        // IsInterface starts false, so the first F4 press hides nothing. It turns on every canvas
        // found in OnEnable, and only those canvases; ones created later are never switched.
        IsInterface = !IsInterface;
        foreach (Canvas c in Canvas)
        {
            c.enabled = IsInterface;
        }
    }

    public void CameraMove(KeyCode keyCode)
    {
        Debug.Log(keyCode);
        Vector3 moveVector = Vector3.zero;
        switch (keyCode)
        {
            case KeyCode.UpArrow:
                moveVector = Cam.transform.forward * m_MoveSpeed * Time.deltaTime;
                break;
            case KeyCode.DownArrow:
                moveVector = -(Cam.transform.forward * m_MoveSpeed) * Time.deltaTime;
                break;
            case KeyCode.LeftArrow:
                moveVector = -(Cam.transform.right * m_MoveSpeed) * Time.deltaTime;
                break;
            case KeyCode.RightArrow:
                moveVector = Cam.transform.right * m_MoveSpeed * Time.deltaTime;
                break;
            case KeyCode.Space:
                moveVector = Vector3.up * m_MoveSpeed * Time.deltaTime;
                break;
            case KeyCode.C:
                moveVector = -(Vector3.up * m_MoveSpeed) * Time.deltaTime;
                break;
        }
        
        // Movement is applied to the parent; moveVector is already in world space.
        Cam.transform.parent.position += moveVector;
    }
}
