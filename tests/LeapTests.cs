/*
 * Drives the LeapMotionVR_MNG player rig with scripted Leap frames and checks what it reports:
 * which hand is which, open and closed gestures, palm positions mapped into Unity space, hand
 * angles and orientations, swipe directions, and the camera and recentre handling with a headset.
 * Start builds the rig through GemTable and turns on its tracking, and every test calls it before
 * pushing any frame. Move drives the swipes: each call pushes twelve right-hand frames through
 * Connection and steps once per frame, so swipe lengths below are counted in calls to Move.
 */
using Leap;
using LeapInternal;
using UnityEngine;
using Xunit;

public class LeapTests : SceneTest
{
    LeapMotionVR_MNG mng;

    /// <summary>
    /// Palm at (x, 0, z) in Leap millimetres, normal (normalX, normalY, 0) and direction (0, 0,
    /// -1); the tests read radius 60 as TYPE_OPEN and radius 30 as TYPE_CLOSE.
    /// </summary>
    static Hand HandAt(bool left, float x, float z, float radius = 60, float normalX = 0, float normalY = -1) =>
        new Hand(left, new Vector(x, 0, z), new Vector(normalX, normalY, 0), new Vector(0, 0, -1), radius, 5);

    void Start(bool headset)
    {
        // Set before the rig is built, so the headset test gets the eye camera as the active one.
        OVRManager.display.isPresent = headset;
        mng = GemTable.PlayerRig();
        mng._trackOpen = mng._trackClose = mng._trackSwipe = true;
        // One step lets the rig start before any frame is pushed.
        Engine.Step(Frame);
    }

    // One poll's worth of frames, the palm moving by (dx, dz) millimetres each frame.
    void Move(ref Vector3 palm, float dx, float dz, float radius = 60)
    {
        for (int n = 0; n < 12; n++)
        {
            // The palm advances through the ref, so consecutive calls continue one path: a single
            // Move(ref p, 5, 0) from zero ends at x = 60.
            palm = palm + new Vector3(dx, 0, dz);
            Connection.Push(new Frame(HandAt(false, palm.x, palm.z, radius)));
            Engine.Step(Frame);
        }
    }

    [Fact]
    public void TracksHandsGesturesAndPalmsOnTheDesktop()
    {
        Start(false);
        Assert.Same(mng._normalCamera.camera, mng.GetActiveCamera());
        Connection.Push(new Frame(HandAt(true, -50, 20), HandAt(false, 100, -10)));
        Run(0.25f);
        Assert.True(mng._leftHand.IsLeft);
        Assert.True(mng._rightHand.IsRight);
        // Both hands are in the frame, and _firstHand is the right one, which was pushed second.
        Assert.Same(mng._rightHand, mng._firstHand);
        Assert.Equal(LeapMotionVR_MNG.CustomGestures.TYPE_OPEN, mng.GetDetectedGesture());
        Assert.Equal(LeapMotionVR_MNG.CustomGestures.TYPE_CLOSE, mng.GetHandGestures(HandAt(true, 0, 0, 30)));
        Assert.True(LeapMotionVR_MNG.isHandOpen(mng._rightHand));

        // The hand controller sits 1.5 forward and 1 down, at twice the hand scale.
        Hand still = HandAt(false, 0, 0);
        Vector3 palm = mng.GetHandPalmPosition(still);
        Assert.Equal(new[] { 0f, -1f, 1.5f }, new[] { palm.x, palm.y, palm.z });
        // Leap's +z, towards the user, is Unity's -z: (100, 0, 30) mm lands 0.4 right and 0.12 nearer.
        Vector3 moved = mng.GetHandPalmPosition(HandAt(false, 100, 30));
        Assert.Equal(0.4f, moved.x, 4);
        // From the 1.5 forward offset, 0.12 nearer gives 1.5 - 0.12 = 1.38.
        Assert.Equal(1.38f, moved.z, 4);
        // The palm centre steps 0.015 back along the hand direction, Leap's -z, which is Unity's +z.
        Assert.Equal(1.485f, mng.GetHandPalmCenter(still).z, 4);
        Vector3 angles = mng.GetHandAngles(still);
        // Rounding to two places absorbs float error in the 180 degree yaw.
        Assert.Equal(new[] { 0.0, 180, 0 }, new[] { System.Math.Round(angles.x, 2), System.Math.Round(angles.y, 2), System.Math.Round(angles.z, 2) });
        // The default normal (0, -1, 0) reads TYPE_UP on the desktop.
        Assert.Equal(LeapMotionVR_MNG.Orientation.TYPE_UP, mng.HandOrientation(still));

        var p = Vector3.zero;
        Move(ref p, 5, 0);
        Assert.Equal(LeapMotionVR_MNG.SwipeGestures.TYPE_NONE, mng.GetDetectedSwipe());
        // Nine unbroken polls at 5 mm per frame report a right swipe where one poll did not.
        for (int poll = 0; poll < 8; poll++) Move(ref p, 5, 0);
        Assert.Equal(LeapMotionVR_MNG.SwipeGestures.TYPE_SWIPE_RIGHT, mng.GetDetectedSwipe());
    }

    [Fact]
    public void SwipesInEachDirectionNeedUnbrokenFastPolls()
    {
        Start(false);
        var p = Vector3.zero;
        // Leap's -z gives TYPE_SWIPE_UP and +z gives TYPE_SWIPE_DOWN.
        var swipes = new (float dx, float dz, LeapMotionVR_MNG.SwipeGestures swipe)[]
        {
            (-5, 0, LeapMotionVR_MNG.SwipeGestures.TYPE_SWIPE_LEFT),
            (0, -5, LeapMotionVR_MNG.SwipeGestures.TYPE_SWIPE_UP),
            (0, 5, LeapMotionVR_MNG.SwipeGestures.TYPE_SWIPE_DOWN),
        };
        foreach (var s in swipes)
        {
            // A still poll separates each direction from the one before.
            Move(ref p, 0, 0);
            for (int poll = 0; poll < 7; poll++) Move(ref p, s.dx, s.dz);
            // Seven fast polls and then one at half speed, 2.5 mm per frame, still report
            // TYPE_NONE.
            Move(ref p, s.dx / 2, s.dz / 2);
            Assert.Equal(LeapMotionVR_MNG.SwipeGestures.TYPE_NONE, mng.GetDetectedSwipe());
            for (int poll = 0; poll < 8; poll++) Move(ref p, s.dx, s.dz);
            Assert.Equal(s.swipe, mng.GetDetectedSwipe());
        }
        // A still poll at radius 30 closes the hand.
        Move(ref p, 0, 0, 30);
        Assert.Equal(LeapMotionVR_MNG.CustomGestures.TYPE_CLOSE, mng.GetDetectedGesture());
    }

    [Fact]
    public void OrientationIsMirroredBetweenHandsAndInvertedOnTheTable()
    {
        Start(false);
        Assert.Equal(LeapMotionVR_MNG.Orientation.TYPE_VERTICAL, mng.HandOrientation(HandAt(true, 0, 0, 60, 0.8f, 0.5f)));
        Assert.Equal(LeapMotionVR_MNG.Orientation.TYPE_MIRRORVERTICAL, mng.HandOrientation(HandAt(false, 0, 0, 60, 0.8f, 0.5f)));
        Assert.Equal(LeapMotionVR_MNG.Orientation.TYPE_DOWN, mng.HandOrientation(HandAt(false, 0, 0, 60, 0, 1)));
        // Table mode turns the upward normal that gave TYPE_DOWN into TYPE_UP.
        mng._forceTableLeapVR = true;
        Assert.Equal(LeapMotionVR_MNG.Orientation.TYPE_UP, mng.HandOrientation(HandAt(false, 0, 0, 60, 0, 1)));
        // A default Hand gives TYPE_NONE and a yaw of 0.
        Assert.Equal(LeapMotionVR_MNG.Orientation.TYPE_NONE, mng.HandOrientation(new Hand()));
        Assert.Equal(0, mng.GetHandAngles(new Hand()).y);
    }

    [Fact]
    public void OnAHeadsetTheEyeCameraIsUsedRRecentresAndTheTableSettingApplies()
    {
        Start(true);
        var cameraRig = mng._OVRCamera;
        Assert.Same(cameraRig.transform.FindChild("LeftEyeAnchor").camera, mng.GetActiveCamera());
        Assert.False(mng._normalCamera.activeSelf);
        Assert.True(mng._handController.isHeadMounted);
        // R with one step recentres the display exactly once.
        Input.PressKey(KeyCode.R);
        Engine.Step(Frame);
        Assert.Equal(1, OVRManager.display.recentered);
        PlayerPrefs.SetInt("LMOnTable", 1);
        // With LMOnTable at 1, ChangeLeapOrientation takes the controller off the head into table
        // mode, back to _handScale and to an identity rotation.
        mng.ChangeLeapOrientation();
        Assert.False(mng._handController.isHeadMounted);
        Assert.True(mng._forceTableLeapVR);
        Assert.Equal(mng._handScale, mng._handController.transform.localScale);
        Assert.Equal(0, Quaternion.Angle(Quaternion.identity, mng._handController.transform.rotation), 3);
    }
}
