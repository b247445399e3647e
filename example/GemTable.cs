// The host's part for the gem table: its scene, built in code from the project's classes as Unity
// would load it, with the player rig that Game_Logic reads through Global.player.
using UnityEngine;

public static class GemTable
{
    public static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    static AudioClip Clip(string name, float length) => new AudioClip { name = name, length = length };

    // The player with the Leap manager, its hand controller and the desktop and headset cameras.
    public static LeapMotionVR_MNG PlayerRig()
    {
        var rig = new GameObject("LeapVR");
        var ovr = Child(rig, "OVRPlayerController");
        ovr.layer = 8;
        ovr.AddComponent<Collider>();
        ovr.AddComponent<OVRPlayerController>();
        var player = ovr.AddComponent<PlayerController>();
        Child(ovr, "ForwardDirection");
        var normalCamera = Child(ovr, "NormalCamera");
        normalCamera.AddComponent<Camera>();
        normalCamera.AddComponent<Frost>().enabled = false;
        var cameraRig = Child(ovr, "OVRCameraRig");
        foreach (var eye in new[] { "LeftEyeAnchor", "RightEyeAnchor" })
        {
            var anchor = Child(cameraRig, eye);
            anchor.AddComponent<Camera>();
            anchor.AddComponent<Frost>().enabled = false;
        }
        var mng = rig.AddComponent<LeapMotionVR_MNG>();
        mng._normalCamera = normalCamera;
        mng._OVRCamera = cameraRig;
        mng._handController = Child(ovr, "HandController").AddComponent<HandController>();
        mng.LM_Peripheral = Child(ovr, "LM_Peripheral");
        player.lm_Controller = mng;
        return mng;
    }

    // A gem of the given level: bonus 2^level, told apart by its tag.
    static GameObject GemPrefab(int level, GameObject locker)
    {
        var gem = Engine.Prefab("Gem" + (1 << level));
        gem.tag = gem.name;
        gem.AddComponent<Animator>();
        gem.AddComponent<AudioSource>();
        Child(gem, "P_JemMatch").SetActive(false);
        var g = gem.AddComponent<Gem>();
        g.bonus = 1 << level;
        g.spawnScaleCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.3f, 1));
        g.spawnRotationCurve = new AnimationCurve(new Keyframe(0, 180), new Keyframe(0.3f, 0));
        g.locker = locker;
        g.mergeSounds.Add(Clip("merge", 0.5f));
        return gem;
    }

    // The board with gems of levels 1 to kinds; its level has four target cells of gem level
    // target (the cells of the four hint gems) and no timer.
    public static Game_Logic Build(int kinds = 6, int target = 4)
    {
        var lm = PlayerRig();
        var board = new GameObject("Board");
        board.AddComponent<AudioSource>();
        var logic = board.AddComponent<Game_Logic>();
        logic.lm_Controller = lm;
        var level = Child(board, "Level").AddComponent<Level_Editor>();
        level.cells_23 = new Vector4(0, target, 0, target);
        level.cells_33 = new Vector4(target, 0, target, 0);
        level.maxGemNum = kinds;
        level.bTimeEnabled = false;
        logic.levels.Add(level);
        logic.portal = Child(board, "Portal");
        logic.portal.AddComponent<Animator>();
        logic.hintGems = new System.Collections.Generic.List<GameObject>();
        for (int i = 0; i < 4; i++)
        {
            var hint = Child(board, "HintGem" + i);
            hint.AddComponent<Renderer>().material = new Material();
            logic.hintGems.Add(hint);
        }
        Child(board, "Stones");
        logic.gemMoveAudio = Child(board, "GemMoveAudio").AddComponent<AudioSource>();
        logic.gemMoves.Add(Clip("move", 0.3f));
        var locker = Engine.Prefab("Locker");
        for (int n = 1; n <= kinds; n++) logic.gemStones.Add(GemPrefab(n, locker));
        return logic;
    }
}
