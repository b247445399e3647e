/*
 * Reads Leap Motion tracking every frame and turns it into values that other scripts query: the
 * left, right and frontmost hands, hand positions and angles in Unity space, a palm orientation
 * class, and open, close and swipe gestures. Start picks the Rift or normal camera from the Rift
 * check made in Awake, and places the HandController according to the LMOnTable preference, which
 * ChangeLeapOrientation can reapply. Update refreshes the hands. CheckSwipe reschedules itself
 * with Invoke every _callInterval seconds and overwrites the detected gesture and swipe each time,
 * so a result is visible only until the next call.
 */
using UnityEngine;
using System;
using Leap;


public class LeapMotionVR_MNG : MonoBehaviour
{
    #region Atributos
    public bool _trackOpen;
    public bool _trackClose;
    public bool _trackSwipe;

    /// <summary>
    /// Seconds between CheckSwipe runs; it also sets how long a swipe must last, since _swipeLength
    /// counts these runs.
    /// </summary>
    public float _callInterval = 0.2f;
    /// <summary>
    /// Static, so every instance shares the latest frame; Update and CheckSwipe both overwrite it.
    /// </summary>
    static Leap.Frame _currentFrame = Leap.Frame.Invalid;
    public Leap.Controller _leapController = new Leap.Controller();

    /// <summary>
    /// Threshold for the hand's SphereRadius: below it the hand counts as closed.
    /// </summary>
    private float _openHandRadius = 40;
    /// <summary>
    /// Number of consecutive CheckSwipe runs with motion in one direction needed for a swipe; 8
    /// runs at 0.2 s is about 1.6 s.
    /// </summary>
    public int _swipeLength = 8;
    /// <summary>
    /// Minimum translation along x or z between the newest and the previous Leap frame for a run to
    /// count toward a swipe.
    /// </summary>
    public float _swipeSpeed = 4;
    public bool _isRiftConnected;
    public Vector3 _normalHandlocalPos = new Vector3(0, 2.5f, .7f);
    public Vector3 _riftHandlocalPos = new Vector3(0, 2.5f, .7f);
    public Vector3 _handScale = new Vector3(2, 2, 2);


    /// <summary>
    /// Refreshed in Update; a hand absent from the current frame is replaced with a new Hand rather
    /// than keeping the last one seen.
    /// </summary>
    [System.NonSerialized]
    public Leap.Hand _leftHand = new Leap.Hand();
    [System.NonSerialized]
    public Leap.Hand _rightHand = new Leap.Hand();
    [System.NonSerialized]
    public Leap.Hand _firstHand = new Leap.Hand();

    private Camera _activeCamera;
    /// <summary>
    /// Counts of consecutive CheckSwipe runs moving in each direction; any run without that motion
    /// resets its count to zero.
    /// </summary>
    private int _motionToRight = 0;
    private int _motionToLeft = 0;
    private int _motionToUp = 0;
    private int _motionToDown = 0;

    [HideInInspector]
    public bool _forceTableLeapVR = false;
    public GameObject _normalCamera;
    public GameObject _OVRCamera;
    public GameObject LM_EmbeddedDevice;
    public GameObject LM_Peripheral;
    public HandController _handController;
    private bool bLMIsConnected = false;


    public enum Orientation
    {
        TYPE_NONE,
        TYPE_DOWN,
        TYPE_UP,
        TYPE_VERTICAL,
        TYPE_MIRRORVERTICAL,
    };



    public enum SwipeGestures
    {
        TYPE_NONE,
        TYPE_SWIPE_LEFT,
        TYPE_SWIPE_RIGHT,
        TYPE_SWIPE_UP,
        TYPE_SWIPE_DOWN,
    }

    public enum CustomGestures
    {
        TYPE_NONE,
        TYPE_OPEN,
        TYPE_CLOSE,
    }

    CustomGestures _detectedGesture;
    SwipeGestures _detectedSwipe;





    #endregion




    #region Metodos







    //Public methods
    //---------------

    public Camera GetActiveCamera()
    {
        return _activeCamera;
    }

    public CustomGestures GetDetectedGesture()
    {
        return _detectedGesture;
    }

    public SwipeGestures GetDetectedSwipe()
    {
        return _detectedSwipe;
    }


    public CustomGestures GetHandGestures(Leap.Hand hand)
    {
        if (hand.IsValid == false)
        {
            return CustomGestures.TYPE_NONE;
        }
        // A radius of exactly _openHandRadius counts as open here, while CheckSwipe reports
        // neither gesture for it.
        if (hand.SphereRadius < _openHandRadius)
        {
            return CustomGestures.TYPE_CLOSE;
        }
        return CustomGestures.TYPE_OPEN;

    }

    private Vector3 GetHandPalmOffset(Leap.Hand hand)
    {
        // handMovementScale minus one is the extra movement beyond the raw palm position. With
        // handMovementScale (2,2,2) the offset equals the palm position again, so the palm moves
        // twice as far from the controller. Subtracting the controller position leaves a
        // world-space displacement rather than a point.
        if (_handController == null || hand == null) { return Vector3.zero; }
        Vector3 outOffset = _handController.handMovementScale - Vector3.one;
        Vector3 leapPalmPos = Vector3.Scale(outOffset, hand.PalmPosition.ToUnityScaled());


        return _handController.transform.TransformPoint(leapPalmPos) - _handController.transform.position;
    }

    public Vector3 GetHandPalmPosition(Leap.Hand hand)
    {
        // World palm point from the HandController transform, plus the movement-scale offset.
        return _handController.transform.TransformPoint(hand.PalmPosition.ToUnityScaled()) + GetHandPalmOffset(hand);
    }

    public Vector3 GetHandPalmCenter(Leap.Hand hand)
    {
        // Moves the point 0.015 back along the hand's pointing direction, in world space scaled by
        // this object's localScale.
        var localUp = 0.015f * Vector3.Scale(_handController.transform.TransformDirection(hand.Direction.ToUnity()), transform.localScale);
        return GetHandPalmPosition(hand) - localUp;
    }

    //return hand angles
    public Vector3 GetHandAngles(Leap.Hand hand)
    {
        // Each component is the angle between a reference axis and the palm normal projected onto
        // a plane. x is measured in XZ against forward, y in XY against up, and z in XZ against
        // right for a left hand or left for a right hand. An invalid hand returns zero.
        Vector3 _handAngles = Vector3.zero;
        if (hand.IsValid == true)
        {
            Vector2 forwardDirection, visionDirection;
            Vector3 pointXZ = Vector3.forward * 2;
            forwardDirection = new Vector2(pointXZ.x, pointXZ.z);
            pointXZ = hand.PalmNormal.ToUnity() * 2;
            visionDirection = new Vector2(pointXZ.x, pointXZ.z);

            // The Vector2 values become Vector3 with z = 0, so cross.z gives the turn direction; a
            // positive turn is mapped to 360 - angle, keeping results in [0, 360). Example: palm
            // normal (1,0,0) gives forward (0,2) and vision (2,0), an angle of 90, and cross.z =
            // 0·0 − 2·2 = −4, so x stays 90.
            Vector3 cross = Vector3.Cross(forwardDirection, visionDirection);

            _handAngles.x = Vector2.Angle(forwardDirection, visionDirection);
            if (cross.z > 0)
            {
                _handAngles.x = 360 - _handAngles.x;
            }


            pointXZ = Vector3.up * 2;
            forwardDirection = new Vector2(pointXZ.x, pointXZ.y);
            pointXZ = hand.PalmNormal.ToUnity() * 2;
            visionDirection = new Vector2(pointXZ.x, pointXZ.y);



            cross = Vector3.Cross(forwardDirection, visionDirection);

            _handAngles.y = Vector2.Angle(forwardDirection, visionDirection);
            if (cross.z > 0)
            {
                _handAngles.y = 360 - _handAngles.y;
            }






            if (hand.IsLeft == true)
            {
                pointXZ = Vector3.right * 2;
            }
            else
            {
                pointXZ = Vector3.left * 2;
            }
            forwardDirection = new Vector2(pointXZ.x, pointXZ.z);
            pointXZ = hand.PalmNormal.ToUnity() * 2;
            visionDirection = new Vector2(pointXZ.x, pointXZ.z);


            cross = Vector3.Cross(forwardDirection, visionDirection);

            _handAngles.z = Vector2.Angle(forwardDirection, visionDirection);
            if (cross.z > 0)
            {
                _handAngles.z = 360 - _handAngles.z;
            }


        }

        return _handAngles;
    }


    #endregion






    void Awake()
    {
        // Rift presence is read once here and used by Start and by other scripts that read
        // _isRiftConnected.
        _isRiftConnected = OVRManager.display.isPresent;
        //Ignore Hands
        _leapController.SetPolicyFlags(Leap.Controller.PolicyFlag.POLICY_OPTIMIZE_HMD);
    }



    public void ChangeLeapOrientation()
    {
        // Does nothing without a Rift. It repeats Start's Rift placement from the current
        // LMOnTable value but leaves localPosition unchanged.
        if (_isRiftConnected == true)
        {
            _forceTableLeapVR = Convert.ToBoolean(PlayerPrefs.GetInt("LMOnTable"));

            _handController.isHeadMounted = !_forceTableLeapVR;

            Quaternion infoRot = GameObject.Find("OVRPlayerController/ForwardDirection").transform.rotation;
            _handController.transform.localScale = _handScale;
            // Table mode keeps the forward rotation and base scale; head-mounted mode enlarges the
            // controller 1.5× and turns it by Euler(270, 190, 0) relative to that forward
            // rotation.
            if (_forceTableLeapVR == true)
                _handController.transform.rotation = infoRot;
            else
            {
                _handController.transform.localScale = _handScale * 1.5f;
                _handController.transform.rotation = infoRot * Quaternion.Euler(270, 190, 0);
            }  
        }
        
    }


    // Use this for initialization
    void Start()
    {
        //Hand mode
        if (!PlayerPrefs.HasKey("LMOnTable"))
        {
            // The default of 0 means head-mounted.
            PlayerPrefs.SetInt("LMOnTable", 0);
        }
        _forceTableLeapVR = Convert.ToBoolean(PlayerPrefs.GetInt("LMOnTable"));
        bLMIsConnected = _handController.IsConnected();

        Quaternion infoRot = GameObject.Find("OVRPlayerController/ForwardDirection").transform.rotation;

        _handController.isHeadMounted = !_forceTableLeapVR;

        // Only one camera rig is active: the OVR rig with a Rift, the normal camera without one.
        _OVRCamera.gameObject.SetActive(_isRiftConnected);
        _normalCamera.SetActive(!_isRiftConnected);
        _handController.transform.localScale = _handScale;

        if (_isRiftConnected == true)
        {
            // In VR the left eye camera serves as the active camera.
            _activeCamera = _OVRCamera.transform.FindChild("LeftEyeAnchor").camera;
            _handController.transform.localPosition = _riftHandlocalPos;

            if (_forceTableLeapVR == true)
                _handController.transform.rotation = infoRot;
            else
            {
                _handController.transform.localScale = _handScale * 1.5f;
                _handController.transform.rotation = infoRot * Quaternion.Euler(270, 190, 0);
            }    

        }
        else
        {
            _activeCamera = _normalCamera.camera;
            // Without a Rift the controller is scaled to 2× _handScale and shifted 1.5 forward and
            // 1 down along its own axes before being turned to the forward rotation.
            _handController.transform.localScale = _handScale * 2;
            _handController.transform.position += _handController.transform.forward * 1.5f - _handController.transform.up*1;
            _handController.transform.rotation = infoRot;
        }


        if (_isRiftConnected == false)
        {
            // The peripheral model is parented to the normal camera so it follows it.
            LM_Peripheral.transform.parent = GetActiveCamera().transform;
        }




        // Starts the self-rescheduling CheckSwipe loop.
        Invoke("CheckSwipe", _callInterval);
    }

    // Update is called once per frame
    void Update()
    {
        if (_isRiftConnected == true)
        {
            if (Input.GetKeyDown(KeyCode.R))
            {
                OVRManager.display.RecenterPose();
            }
        }



        if (bLMIsConnected != _handController.IsConnected())
        {
            bLMIsConnected = _handController.IsConnected();
        }

        var _leftOk = false;
        var _rightOk = false;

        // The frame must be fetched before frontmostHand, which reads _currentFrame.
        _currentFrame = _leapController.Frame();
        _firstHand = frontmostHand();

        // Loop through the avaliable hands
        foreach (Hand hand in _currentFrame.Hands)
        {
            if (hand.IsLeft == true)
            {
                _leftHand = hand; //If there is more than one hand (due to occlusions) the last will be used
                _leftOk = true;
            }
            else if (hand.IsRight == true)
            {
                _rightHand = hand; //If there is more than one hand (due to occlusions) the last will be used
                _rightOk = true;
            }
        }

        if (_leftOk == false)
        {
            _leftHand = new Hand();
        }

        if (_rightOk == false)
        {
            _rightHand = new Hand();
        }
    }

    public Leap.Hand frontmostHand()
    {
        float frontMostZ = float.MaxValue;
        Leap.Hand frontMostHand = Leap.Hand.Invalid;

        // Loop through the avaliable hands
        foreach (Hand hand in _currentFrame.Hands)
        {
            // The lowest palm z wins; with no hands the result stays Hand.Invalid.
            if (hand.PalmPosition.z < frontMostZ)
            {
                frontMostZ = hand.PalmPosition.z;
                frontMostHand = hand;
            }
        }

        return frontMostHand;
    }


    public Orientation HandOrientation(Leap.Hand hand)
    {
        if (hand.IsValid)
        {
            // A palm normal x beyond ±0.6 means a sideways palm. Both branches classify it the
            // same way, mirrored between left and right hands. Otherwise the sign of normal y
            // picks UP or DOWN, and table mode swaps the two. Example: head-mounted with normal
            // (0, −1, 0): y is not above 0 and x is 0, so the result is TYPE_UP.
            if (hand.PalmNormal.y > 0 && hand.PalmNormal.y <= 1) //Normal
            {
                if (hand.PalmNormal.x > 0.6f && hand.PalmNormal.x <= 1)
                {
                    if (hand.IsLeft)
                    {
                        return Orientation.TYPE_VERTICAL;
                    }
                    else
                    {
                        return Orientation.TYPE_MIRRORVERTICAL;
                    }
                }
                else if (hand.PalmNormal.x >= -1 && hand.PalmNormal.x < -0.6f)
                {
                    if (hand.IsLeft)
                    {
                        return Orientation.TYPE_MIRRORVERTICAL;
                    }
                    else
                    {
                        return Orientation.TYPE_VERTICAL;
                    }
                }
                else
                {
                    return _forceTableLeapVR == true ? Orientation.TYPE_UP : Orientation.TYPE_DOWN;
                }

            }
            else //reversed
            {
                if (hand.PalmNormal.x > 0.6f && hand.PalmNormal.x <= 1)
                {
                    if (hand.IsLeft)
                    {
                        return Orientation.TYPE_VERTICAL;
                    }
                    else
                    {
                        return Orientation.TYPE_MIRRORVERTICAL;
                    }
                }
                else if (hand.PalmNormal.x >= -1 && hand.PalmNormal.x < -0.6f)
                {
                    if (hand.IsLeft)
                    {
                        return Orientation.TYPE_MIRRORVERTICAL;
                    }
                    else
                    {
                        return Orientation.TYPE_VERTICAL;
                    }
                }
                else
                {
                    return _forceTableLeapVR == true ? Orientation.TYPE_DOWN : Orientation.TYPE_UP;
                }

            }
        }

        return Orientation.TYPE_NONE;
    }



    public static bool isHandOpen(Hand hand)
    {
        // Open means more than two fingers in hand.Fingers.
        return (hand.Fingers.Count > 2);
    }


    void CheckSwipe()
    {
        // Results are cleared on every run, so callers see a gesture only until the next run.
        _detectedGesture = CustomGestures.TYPE_NONE;
        _detectedSwipe = SwipeGestures.TYPE_NONE;

        _currentFrame = _leapController.Frame();

        // Gestures are checked against _firstHand from Update.
        if (_firstHand.IsValid)
        {
            // Close is checked before open. Open also needs a radius strictly above the threshold
            // and at least four fingers counted across the whole frame, not only in _firstHand.
            if ((_trackClose == true) && (_firstHand.SphereRadius < _openHandRadius))
            {
                _detectedGesture = CustomGestures.TYPE_CLOSE;
                Debug.Log("Closing");
            }
            else if ((_trackOpen == true) && (_firstHand.SphereRadius > _openHandRadius) && (_currentFrame.Fingers.Count >= 4))
            {
                _detectedGesture = CustomGestures.TYPE_OPEN;
                Debug.Log("Opening");
            }

            if (_trackSwipe == true)
            {
                // Translation between the newest frame and the one before it covers a single
                // device frame, not the whole _callInterval. z below −_swipeSpeed counts as up,
                // and z above _swipeSpeed as down.
                var motion = _currentFrame.Translation(_leapController.Frame(1));
                if (motion.x > _swipeSpeed)
                {
                    _motionToRight += 1;
                }
                else
                {
                    _motionToRight = 0;
                }
                if (motion.x < -_swipeSpeed)
                {
                    _motionToLeft += 1;
                }
                else
                {
                    _motionToLeft = 0;
                }

                if (motion.z < -_swipeSpeed)
                {
                    _motionToUp += 1;
                }
                else
                {
                    _motionToUp = 0;
                }
                if (motion.z > _swipeSpeed)
                {
                    _motionToDown += 1;
                }
                else
                {
                    _motionToDown = 0;
                }

                // Checked in the order right, left, up, down; the first count reaching
                // _swipeLength wins. Counts are not reset on detection, so the swipe is reported
                // on every run while the motion continues.
                if (_motionToRight >= _swipeLength)
                {
                    _detectedSwipe = SwipeGestures.TYPE_SWIPE_RIGHT;
                }
                else if (_motionToLeft >= _swipeLength)
                {
                    _detectedSwipe = SwipeGestures.TYPE_SWIPE_LEFT;
                }
                else if (_motionToUp >= _swipeLength)
                {
                    _detectedSwipe = SwipeGestures.TYPE_SWIPE_UP;
                }
                else if (_motionToDown >= _swipeLength)
                {
                    _detectedSwipe = SwipeGestures.TYPE_SWIPE_DOWN;
                }
                else
                {
                    _detectedSwipe = SwipeGestures.TYPE_NONE;
                }
            }
        }

        // Rescheduling at the end keeps the loop running at one call per _callInterval.
        Invoke("CheckSwipe", _callInterval);
    }
}
