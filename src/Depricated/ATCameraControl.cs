/*
 * Drives a Unity camera with one of three control schemes: an editor-style orbit, pan and zoom
 * view, a free fly view, and a view that trails a chosen object. The scheme is picked by the mode
 * field or the F2 to F4 keys. Awake re-parents the camera under a fresh container object. The
 * editor and fly schemes move and turn that container, and they treat the camera's local x offset
 * as its distance from the container origin. Each frame, Update maps mode to one of the three Ccm
 * instances and hands over between them, while OnGUI handles the hotkeys and draws a status line.
 */
using System;
using UnityEngine;
using AT;

namespace AT
{
    [AddComponentMenu("AT/Utils/CameraControl")]
    [RequireComponent(typeof(Camera))]
    public class ATCameraControl : MonoBehaviour
    {
        /// <summary>
        /// Chooses which scheme Update drives; none stops the previously active scheme and drives
        /// nothing afterwards.
        /// </summary>
        public enum Mode
        {
            none,
            editor,
            fly,
            firstPerson
        }

        public Mode mode = Mode.fly;

        /// <summary>
        /// One instance of each scheme lives as long as the component, so a scheme's smoothing
        /// state and any pending setter values survive a switch to another mode and back.
        /// </summary>
        public CcmEditor editorMode = new CcmEditor();
        public CcmFly flyMode = new CcmFly();
        public CcmFirstPerson firstPersonMode = new CcmFirstPerson();

        /// <summary>
        /// Matches case-insensitively after trimming, so " Fly " yields fly, while any other text,
        /// including "first person" with a space, yields none.
        /// </summary>
        public static Mode ToMode(string value)
        {
            Mode m = Mode.none;
            value = value.Trim().ToLower();
            if (value == "editor")
            {
                m = Mode.editor;
            }
            else
            if (value == "fly")
            {
                m = Mode.fly;
            }
            else
            if (value == "firstperson")
            {
                m = Mode.firstPerson;
            }
            return m;
        }

        /// <summary>
        /// Toggled by F1; when set, OnGUI still processes the hotkeys but draws no labels, so F1
        /// can bring the overlay back.
        /// </summary>
        public bool hideGUI;

        [HideInInspector]
        public bool cursorInited;

        Camera _camera;
        /// <summary>
        /// Scheme that was active on the previous Update; null before the first frame and while
        /// mode is none.
        /// </summary>
        Ccm lastMode;
        /// <summary>
        /// Time of the last F1 toggle, kept to debounce it in OnGUI.
        /// </summary>
        float lastKeyTime;

        /// <summary>
        /// Both the editor and fly schemes read cam.transform.parent, so the container must exist
        /// before any scheme starts; assigning Transform.parent keeps the camera's world pose.
        /// </summary>
        void Awake()
        {
            _camera = GetComponent<Camera>();

            var parent = new GameObject().transform;
            parent.gameObject.name = "camera container";
            _camera.transform.parent = parent;
        }

        /// <summary>
        /// Mode changes made here only take effect at the next Update, which performs the Stop and
        /// Start handover.
        /// </summary>
        void OnGUI()
        {
            if (Input.GetKeyDown(KeyCode.F1))
            {
                // OnGUI can run several times in one frame while GetKeyDown stays true for that
                // whole frame, so without this 0.1 s gap the toggle could flip back within the
                // same frame; the F2 to F4 assignments repeat harmlessly and need no guard.
                if (Time.time - lastKeyTime > 0.1f)
                {
                    hideGUI = !hideGUI;
                    lastKeyTime = Time.time;
                }
            }

            if (Input.GetKeyDown(KeyCode.F2))
            {
                mode = Mode.editor;
            }

            if (Input.GetKeyDown(KeyCode.F3))
            {
                mode = Mode.fly;
            }

            if (Input.GetKeyDown(KeyCode.F4))
            {
                mode = Mode.firstPerson;
            }

            if (hideGUI)
            {
                return;
            }

            var guiStyle = new GUIStyle();
            guiStyle.normal.textColor = Color.black;
            guiStyle.alignment = TextAnchor.MiddleCenter;

            // Labels are centred by offsetting half their width from the screen centre; only
            // editor and fly report a pose, other modes show just the two header lines.
            GUI.Label(new Rect(Screen.width * 0.5f - 100, 5, 200, 10), "камера в [" + mode.ToString() + "] режиме", guiStyle);
            GUI.Label(new Rect(Screen.width * 0.5f - 200, 10, 400, 30), " нажмите F2, F3 или F4 для переключения режима", guiStyle);
            switch (mode)
            {
            case Mode.editor:
                GUI.Label(new Rect(Screen.width * 0.5f - 200, 25, 400, 30), string.Format("Pos ({0}); Rot ({1}); Zoom({2,3:f3})", ATUtils.VectorToStr(editorMode.Position, 2, 3), ATUtils.VectorToStr(editorMode.Rotation, 2, 1), editorMode.Zoom), guiStyle);
                break;
            case Mode.fly:
                GUI.Label(new Rect(Screen.width * 0.5f - 200, 25, 400, 30), string.Format("Pos ({0}); Rot ({1})", ATUtils.VectorToStr(flyMode.Position, 2, 3), ATUtils.VectorToStr(flyMode.Rotation, 2, 1)), guiStyle);
                break;
            }
        }

        void Update()
        {
            Ccm currentMode = null;
            switch (mode)
            {
            case Mode.editor:
                currentMode = editorMode;
                break;
            case Mode.fly:
                currentMode = flyMode;
                break;
            case Mode.firstPerson:
                currentMode = firstPersonMode;
                break;
            }

            // Stop runs before Start so the outgoing scheme can restore the cursor or camera pose
            // before the incoming one reads the camera's pose to initialise itself; on the first
            // frame lastMode is null, so only Start runs.
            if (currentMode != lastMode)
            {
                ccmEventChange(lastMode, ccmEvent.ccm_event_stop);
                ccmEventChange(currentMode, ccmEvent.ccm_event_start);
                lastMode = currentMode;
            }
            // Update also runs on the very frame a scheme starts, right after its Start.
            ccmEventChange(currentMode, ccmEvent.ccm_event_update);

            return;
        }

        /// <summary>
        /// Routes one lifecycle event to a scheme with the camera cached in Awake; a null scheme,
        /// as in none mode, is ignored.
        /// </summary>
        void ccmEventChange(Ccm mode, ccmEvent e)
        {
            if (mode == null)
            {
                return;
            }

            switch (e)
            {
            case ccmEvent.ccm_event_start:
                mode.Start(_camera);
                break;
            case ccmEvent.ccm_event_update:
                mode.Update(_camera);
                break;
            case ccmEvent.ccm_event_stop:
                mode.Stop(_camera);
                break;
            }
        }

        /// <summary>
        /// Editor-style scheme. Middle-drag or the Horizontal and Vertical axes with E/Q pan,
        /// Alt+left-drag orbits the container origin, Alt+right-drag or the scroll wheel zooms, and
        /// right-drag alone turns the view. Each input feeds an accumulator that decays toward zero
        /// every frame, which gives a smooth stop.
        /// </summary>
        [Serializable]
        public class CcmEditor : Ccm
        {
            [Header("Cursor")]
            public Texture2D cursorMove;

            public Texture2D cursorView;

            public Texture2D cursorViewAround;

            public Texture2D cursorZoom;

            /// <summary>
            /// Fraction of each accumulated pan, orbit and zoom amount removed per frame, not per
            /// second. With 0.25, a pan value of 4 becomes 3, then 2.25; 0 never decays and 1 stops
            /// at once.
            /// </summary>
            [Range(0.0f, 1.0f)]
            public float smoothRate = 0.25f;

            /// <summary>
            /// Smallest allowed camera local x, that is, the nearest distance to the container
            /// origin.
            /// </summary>
            public float zoomMinDist = 1.0f;

            [Header("Sesitivity")]
            public float sensitivityMove = 1.0f;

            public float sensitivityRotation = 2.0f;

            public float sensitivityZoom = 1.0f;

            /// <summary>
            /// Pending change to the camera's local x, added each frame while it decays.
            /// </summary>
            float _zoomOfs;

            /// <summary>
            /// Degrees added each frame to the container's yaw and Z angle.
            /// </summary>
            float _xRotationOrbit;
            float _yRotationOrbit;

            /// <summary>
            /// Pan velocities applied along the camera's right, up and flattened forward axes,
            /// scaled by deltaTime.
            /// </summary>
            float _xMove;
            float _yMove;
            float _zMove;

            /// <summary>
            /// Each property keeps three things: the value seen by the last Update, which the
            /// getter returns; a target written by the setter; and a flag that makes the next
            /// Update apply that target once.
            /// </summary>
            Vector3 _position;
            Vector3 _positionTarget;
            bool _positionChange;

            Vector3 _rotation;
            Vector3 _rotationTarget;
            bool _rotationChange;

            float _zoom;
            float _zoomTarget;
            bool _zoomChange;

            /// <summary>
            /// Frames left before a custom cursor reverts to the default; set by CursorChange and
            /// counted down by CursorReset.
            /// </summary>
            int _cursorResetFrames;

            /// <summary>
            /// Reads the container position cached by the last Update; a write moves the container
            /// only at the start of the next Update.
            /// </summary>
            public Vector3 Position
            {
                get
                {
                    return _position;
                }
                set
                {
                    _positionTarget = value;
                    _positionChange = true;
                }
            }

            /// <summary>
            /// Container world Euler angles; a write is applied as the container's eulerAngles on
            /// the next Update.
            /// </summary>
            public Vector3 Rotation
            {
                get
                {
                    return _rotation;
                }
                set
                {
                    _rotationTarget = value;
                    _rotationChange = true;
                }
            }

            /// <summary>
            /// Camera local x; a write is applied on the next Update and then clamped to
            /// zoomMinDist later in that same Update.
            /// </summary>
            public float Zoom
            {
                get
                {
                    return _zoom;
                }
                set
                {
                    _zoomTarget = value;
                    _zoomChange = true;
                }
            }

            /// <summary>
            /// Moves the camera's yaw onto the container while keeping the heading. The camera's
            /// local yaw is fixed at -90, the container turns by rot, and the camera's local
            /// position is counter-rotated so it stays in place. Example: a local yaw of 30 gives
            /// -((-120) % 360) = 120, and 120 - 90 = 30 (C# % keeps the dividend's sign). At -90
            /// the camera faces along the container's -X axis, and the container's Z angle tilts
            /// it.
            /// </summary>
            public override void Start(Camera cam)
            {
                var angleY = cam.transform.localRotation.eulerAngles.y;
                cam.transform.localRotation = Quaternion.Euler(new Vector3(cam.transform.localRotation.eulerAngles.x, -90.0f, 0.0f));
                var rot = -((-90.0f - angleY) % 360.0f);
                var q = Quaternion.AngleAxis(rot, new Vector3(0, 1, 0));
                cam.transform.parent.localRotation = cam.transform.parent.localRotation * q;
                cam.transform.localPosition = Quaternion.Inverse(q) * cam.transform.localPosition;
            }

            /// <summary>
            /// Pending setter values are applied first, so a value written since the last frame is
            /// then adjusted by this frame's input.
            /// </summary>
            public override void Update(Camera cam)
            {
                if (_positionChange)
                {
                    _positionChange = false;
                    cam.transform.parent.localPosition = _positionTarget;
                }

                if (_rotationChange)
                {
                    _rotationChange = false;
                    cam.transform.parent.eulerAngles = _rotationTarget;
                }

                if (_zoomChange)
                {
                    _zoomChange = false;
                    var p = cam.transform.localPosition;
                    p.x = _zoomTarget;
                    cam.transform.localPosition = p;
                }

                // Set while panning and used to block orbit, zoom-drag and look-around, so those
                // cannot combine with a pan; E/Q alone does not set it.
                bool showCursor = false;

                if (Input.GetMouseButton((int)MouseButton.mb_middle))
                {
                    showCursor = true;
                    CursorChange(cursorMove);
                    // Mouse deltas are added here and subtracted when applied below, so dragging
                    // right moves the container left and the scene follows the cursor.
                    _xMove += Input.GetAxis("Mouse X") * sensitivityMove;
                    _yMove += Input.GetAxis("Mouse Y") * sensitivityMove;
                }
                else
                {
                    float x = Input.GetAxis("Horizontal") * sensitivityMove;
                    float y = sensitivityMove * ((Input.GetKey(KeyCode.E) ? 1.0f : 0.0f) - (Input.GetKey(KeyCode.Q) ? 1.0f : 0.0f));
                    float z = Input.GetAxis("Vertical") * sensitivityMove;
                    showCursor = Mathf.Abs(x) + Mathf.Abs(z) > 0.0f;
                    // Keyboard input is subtracted here and subtracted again when applied, so the
                    // net motion goes in the pressed direction.
                    _xMove -= x;
                    _yMove -= y;
                    _zMove -= z;
                }

                // A positive scroll lowers _zoomOfs, which reduces local x and brings the camera
                // closer.
                _zoomOfs -= Input.GetAxis("Mouse ScrollWheel") * sensitivityZoom;

                if (!showCursor)
                {
                    if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                    {
                        if (Input.GetMouseButton((int)MouseButton.mb_left))
                        {
                            CursorChange(cursorView);
                            _xRotationOrbit += Input.GetAxis("Mouse X");
                            _yRotationOrbit += Input.GetAxis("Mouse Y");
                        }

                        if (Input.GetMouseButton((int)MouseButton.mb_right))
                        {
                            // Dragging right or down lowers the offset and moves the camera
                            // closer; dragging left or up moves it away.
                            _zoomOfs -= (Time.deltaTime * (Input.GetAxis("Mouse X") - Input.GetAxis("Mouse Y")) * sensitivityZoom);
                            CursorChange(cursorZoom);
                        }
                    }
                    else
                    if (Input.GetMouseButton((int)MouseButton.mb_right))
                    {
                        // Turns the container about its own axes, mouse X as yaw and mouse Y about
                        // Z. It then repositions the container with ATUtils.RotateAroundPivot,
                        // using the rotation delta q and the camera's world position as pivot. The
                        // container has no parent, so its local rotation is its world rotation.
                        CursorChange(cursorViewAround);
                        float eulerZ = Input.GetAxis("Mouse X") * sensitivityRotation;
                        float eulerY = Input.GetAxis("Mouse Y") * sensitivityRotation;

                        var oldLocal = cam.transform.parent.localRotation;
                        cam.transform.parent.Rotate(0, eulerZ, -eulerY, Space.Self);
                        var q = cam.transform.parent.localRotation * Quaternion.Inverse(oldLocal);
                        cam.transform.parent.localPosition = ATUtils.RotateAroundPivot(cam.transform.parent.localPosition, cam.transform.position, q);
                    }
                }

                _xMove = Mathf.Lerp(_xMove, 0, smoothRate);
                _yMove = Mathf.Lerp(_yMove, 0, smoothRate);
                _zMove = Mathf.Lerp(_zMove, 0, smoothRate);

                cam.transform.parent.localPosition -= cam.transform.right * ( _xMove * Time.deltaTime );
                cam.transform.parent.localPosition -= cam.transform.up * ( _yMove * Time.deltaTime );
                // Zeroing the Y component keeps forward and back motion horizontal when the camera
                // is tilted; up and right motion is not flattened.
                cam.transform.parent.localPosition -= Vector3.Scale( cam.transform.forward * ( _zMove * Time.deltaTime ), new Vector3(1, 0, 1) );

                _xRotationOrbit = Mathf.Lerp(_xRotationOrbit, 0, smoothRate);
                _yRotationOrbit = Mathf.Lerp(_yRotationOrbit, 0, smoothRate);

                // The X angle is forced to 0. Because the camera sits at a local x offset, turning
                // the container swings the camera around the container origin.
                cam.transform.parent.eulerAngles = new Vector3(0.0f, cam.transform.parent.eulerAngles.y + _xRotationOrbit, cam.transform.parent.eulerAngles.z - _yRotationOrbit);

                _zoomOfs = Mathf.Lerp(_zoomOfs, 0, smoothRate);
                // Example: zoomMinDist 1, local x 1.2 and offset -0.5 would give 0.7, so x is set
                // to 1 and the offset is dropped instead of carrying into later frames.
                if (cam.transform.localPosition.x + _zoomOfs < zoomMinDist)
                {
                    _zoomOfs = 0;
                    var p = cam.transform.localPosition;
                    p.x = zoomMinDist;
                    cam.transform.localPosition = p;
                }
                else
                {
                    cam.transform.localPosition += new Vector3(_zoomOfs, 0, 0);
                    // The zoom cursor shows only while the offset is still noticeably decaying.
                    if (Mathf.Abs(_zoomOfs) >= 0.01f)
                    {
                        CursorChange(cursorZoom);
                    }
                }
                // Cached for the property getters and the OnGUI status line.
                _position = cam.transform.parent.localPosition;
                _rotation =  cam.transform.parent.eulerAngles;
                _zoom = cam.transform.localPosition.x;

                CursorReset();
            }

            /// <summary>
            /// Returns to the default cursor when the scheme is left.
            /// </summary>
            public override void Stop(Camera cam)
            {
                Cursor.SetCursor(null, new Vector2(), CursorMode.Auto);
            }

            /// <summary>
            /// CursorChange sets the count to 3, and this call in the same Update lowers it to 2,
            /// so the default cursor returns on the second frame without a new change.
            /// </summary>
            void CursorReset()
            {
                if (_cursorResetFrames > 0)
                {
                    _cursorResetFrames--;
                    if (_cursorResetFrames == 0)
                    {
                        Cursor.SetCursor(null, new Vector2(), CursorMode.Auto);
                    }
                }
            }

            void CursorChange(Texture2D texture)
            {
                // A null texture sets the count to 0 because SetCursor with null already shows the
                // default cursor.
                _cursorResetFrames = texture == null ? 0 : 3;
                Cursor.SetCursor(texture, new Vector2(), CursorMode.Auto);
            }
        }

        /// <summary>
        /// Free-flight scheme. The mouse turns the view about the camera, the Horizontal and
        /// Vertical axes move along the camera's right and forward axes (pitch included), and E/Q
        /// move along its up axis. Input is read only while the cursor is captured.
        /// </summary>
        [Serializable]
        public class CcmFly : Ccm
        {
            public bool holdRightMouse = true;

            [Range(0.0f, 1.0f)]
            public float smoothRate = 0.25f;

            [Header("Sesitivity")]
            public float sensitivityMove = 1.0f;

            /// <summary>
            /// Example: a mouse X of 0.1 adds 5 to _rotX, which decays to 3.75 and, at 60 fps,
            /// turns the view about 0.06 degrees that frame.
            /// </summary>
            public float sensitivityLook = 50.0f;

            /// <summary>
            /// Smoothed look rates in degrees per second.
            /// </summary>
            float _rotX;

            float _rotY;

            /// <summary>
            /// Smoothed move velocities along the camera's right, forward and up axes.
            /// </summary>
            float _moveX;

            float _moveY;

            float _moveZ;

            /// <summary>
            /// Absolute container yaw and Z angle; the container rotation is rebuilt from these
            /// each frame instead of being rotated step by step.
            /// </summary>
            float rotationX = 0.0f;
            float rotationY = 0.0f;

            Vector3 _position;
            Vector3 _positionTarget;
            bool _positionChange;

            Vector3 _rotation;
            Vector3 _rotationTarget;
            bool _rotationChange;

            /// <summary>
            /// True while the cursor is locked and hidden; Update skips all look and move input
            /// while false.
            /// </summary>
            bool _inputCaptured;

            /// <summary>
            /// Camera world position, not the container's; a write moves the camera on the next
            /// Update and leaves the container where it is.
            /// </summary>
            public Vector3 Position
            {
                get
                {
                    return _position;
                }
                set
                {
                    _positionTarget = value;
                    _positionChange = true;
                }
            }

            /// <summary>
            /// x is the container yaw and y its Z angle, the same layout the getter returns.
            /// </summary>
            public Vector3 Rotation
            {
                get
                {
                    return _rotation;
                }
                set
                {
                    _rotationTarget = value;
                    _rotationChange = true;
                }
            }

            /// <summary>
            /// Uses the same heading-preserving realignment as the editor scheme, then seeds the
            /// absolute angles from the container so the first Update does not snap the view.
            /// </summary>
            public override void Start(Camera cam)
            {
                var angleY = cam.transform.localRotation.eulerAngles.y;
                cam.transform.localRotation = Quaternion.Euler(new Vector3(cam.transform.localRotation.eulerAngles.x, -90.0f, 0.0f));
                var rot = -((-90.0f - angleY) % 360.0f);
                var q = Quaternion.AngleAxis(rot, new Vector3(0, 1, 0));
                cam.transform.parent.localRotation = cam.transform.parent.localRotation * q;
                cam.transform.localPosition = Quaternion.Inverse(q) * cam.transform.localPosition;

                var angles = cam.transform.parent.localRotation.eulerAngles;
                rotationX = angles.y;
                rotationY = angles.z;
            }

            public override void Update(Camera cam)
            {
                if (_positionChange)
                {
                    _positionChange = false;
                    cam.transform.position = _positionTarget;
                }

                if (_rotationChange)
                {
                    _rotationChange = false;
                    rotationX = _rotationTarget.x;
                    rotationY = _rotationTarget.y;
                }

                if (_inputCaptured)
                {
                    if (holdRightMouse && Input.GetMouseButtonUp((int)MouseButton.mb_right))
                    {
                        Cursor.lockState = CursorLockMode.None;
                        Cursor.visible = true;
                        _inputCaptured = false;
                    }
                }
                else
                {
                    // Without holdRightMouse, capture happens on the first Update. With it, the
                    // early return leaves the view frozen and the cached position and rotation
                    // stale until the right button is pressed.
                    if (!holdRightMouse || (holdRightMouse && Input.GetMouseButtonDown((int)MouseButton.mb_right)))
                    {
                        Cursor.lockState = CursorLockMode.Locked;
                        Cursor.visible = false;
                        _inputCaptured = true;
                    }
                    else
                    {
                        return;
                    }
                }

                _rotX += Input.GetAxis("Mouse X") * sensitivityLook;
                _rotY += Input.GetAxis("Mouse Y") * sensitivityLook;

                _rotX = Mathf.Lerp(_rotX, 0, smoothRate);
                _rotY = Mathf.Lerp(_rotY, 0, smoothRate);

                rotationX = rotationX + _rotX * Time.deltaTime;
                // Mouse Y is subtracted, so moving the mouse up lowers the container's Z angle.
                rotationY = rotationY - _rotY * Time.deltaTime;

                // Sets the new absolute rotation, then repositions the container with
                // ATUtils.RotateAroundPivot, using the rotation delta and the camera's world
                // position as pivot.
                var oldLocalRot = cam.transform.parent.localRotation;
                cam.transform.parent.localRotation = Quaternion.Euler(0.0f, rotationX, rotationY);
                var deltaLocalRot = cam.transform.parent.localRotation * Quaternion.Inverse(oldLocalRot);
                cam.transform.parent.localPosition = ATUtils.RotateAroundPivot(cam.transform.parent.localPosition, cam.transform.position, deltaLocalRot);

                _moveX += Input.GetAxis("Horizontal") * sensitivityMove;
                _moveY += Input.GetAxis("Vertical") * sensitivityMove;
                _moveZ += sensitivityMove * ((Input.GetKey(KeyCode.E) ? 1.0f : 0.0f) - (Input.GetKey(KeyCode.Q) ? 1.0f : 0.0f));

                _moveX = Mathf.Lerp(_moveX, 0, smoothRate);
                _moveY = Mathf.Lerp(_moveY, 0, smoothRate);
                _moveZ = Mathf.Lerp(_moveZ, 0, smoothRate);

                // Movement follows the camera's own axes, so flying forward while pitched changes
                // height.
                cam.transform.parent.localPosition += (cam.transform.right * ( _moveX * Time.deltaTime) + cam.transform.forward * ( _moveY * Time.deltaTime) + cam.transform.up * ( _moveZ * Time.deltaTime));

                // Cached as world camera position, matching what the Position setter writes.
                _position = cam.transform.position;
                _rotation = new Vector3(rotationX, rotationY);
            }

            public override void Stop(Camera cam)
            {
                Cursor.visible = true;
            }
        }

        /// <summary>
        /// Makes the camera trail the person object's world pose, smoothing each Euler angle and
        /// position axis separately. Leaving the mode puts the camera back at the pose it had when
        /// the mode began.
        /// </summary>
        [Serializable]
        public class CcmFirstPerson : Ccm
        {
            /// <summary>
            /// Smoothing time passed to SmoothDamp, roughly the seconds taken to catch up; when it
            /// is about 0, Update snaps instead.
            /// </summary>
            [Range(0.0f, 1.0f)]
            public float smoothRate = 0.1f;

            public GameObject person;

            /// <summary>
            /// Per-axis velocities that SmoothDamp updates by ref between frames; Start zeroes them
            /// so a new session does not inherit old motion.
            /// </summary>
            Vector3 velocityPos;

            Vector3 velocityRot;

            /// <summary>
            /// World pose saved by Start and restored by Stop.
            /// </summary>
            Quaternion startRotation;

            Vector3 startPosition;

            public override void Start(Camera cam)
            {
                startRotation = cam.transform.rotation;
                startPosition = cam.transform.position;
                velocityPos = Vector3.zero;
                velocityRot = Vector3.zero;
            }

            public override void Update(Camera cam)
            {
                if (person == null)
                {
                    return;
                }

                if (Mathf.Approximately(smoothRate, 0))
                {
                    cam.transform.rotation = person.transform.rotation;
                    cam.transform.position = person.transform.position;
                    return;
                }

                // SmoothDampAngle takes the short way around, so from 350 to 10 it moves 20
                // degrees through 360 rather than 340 degrees back.
                var bodyRot = cam.transform.rotation.eulerAngles;
                var headRot = person.transform.rotation.eulerAngles;

                cam.transform.rotation = Quaternion.Euler(new Vector3(
                        Mathf.SmoothDampAngle(bodyRot.x, headRot.x, ref velocityRot.x, smoothRate),
                        Mathf.SmoothDampAngle(bodyRot.y, headRot.y, ref velocityRot.y, smoothRate),
                        Mathf.SmoothDampAngle(bodyRot.z, headRot.z, ref velocityRot.z, smoothRate)));
                
                cam.transform.position = new Vector3(
                        Mathf.SmoothDamp(cam.transform.position.x, person.transform.position.x, ref velocityPos.x, smoothRate),
                        Mathf.SmoothDamp(cam.transform.position.y, person.transform.position.y, ref velocityPos.y, smoothRate),
                        Mathf.SmoothDamp(cam.transform.position.z, person.transform.position.z, ref velocityPos.z, smoothRate));                 
            }

            /// <summary>
            /// Restores the pose saved at Start, undoing the follow when another mode takes over.
            /// </summary>
            public override void Stop(Camera cam)
            {
                cam.transform.rotation = startRotation;
                cam.transform.position = startPosition;
            }
        }

        /// <summary>
        /// Contract for a scheme: Start runs once when it becomes active, Update every frame while
        /// active, and Stop once when it is replaced; all three receive the controlled camera.
        /// </summary>
        public abstract class Ccm
        {
            public abstract void Start(Camera cam);

            public abstract void Update(Camera cam);

            public abstract void Stop(Camera cam);
        }

        /// <summary>
        /// Values equal Unity's Input.GetMouseButton indices.
        /// </summary>
        enum MouseButton
        {
            mb_left = 0,
            mb_right = 1,
            mb_middle = 2
        }

        enum ccmEvent {ccm_event_start = 0, ccm_event_update = 1, ccm_event_stop = 2};
    }
}
