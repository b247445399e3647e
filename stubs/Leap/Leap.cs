// Stand-in for the Leap Motion SDK (namespaces Leap and LeapInternal) and its Unity HandController;
// no device is here. The host fills LeapInternal.Connection with frames made of hands.
using System.Collections.Generic;
using UnityEngine;

namespace LeapInternal
{
    // host: the device's feed, newest frame first
    public static class Connection
    {
        public static bool IsConnected;
        public static readonly List<Leap.Frame> frames = new List<Leap.Frame>();
        public static void Push(Leap.Frame frame) => frames.Insert(0, frame);
    }
}

namespace Leap
{
    public class Vector
    {
        public float x, y, z;
        public Vector(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        // Leap's frame is right-handed (+z towards the user), Unity's left-handed: z flips.
        public Vector3 ToUnity() => new Vector3(x, y, -z);
        // Millimetres to metres.
        public Vector3 ToUnityScaled() => ToUnity() * 0.001f;
    }

    public class FingerList
    {
        public int Count { get; }
        public FingerList(int count) { Count = count; }
    }

    public class Hand
    {
        public static Hand Invalid => new Hand();
        public bool IsValid { get; }
        public bool IsLeft { get; }
        public bool IsRight => IsValid && !IsLeft;
        public float SphereRadius { get; }
        public Vector PalmPosition { get; } = new Vector(0, 0, 0);
        public Vector PalmNormal { get; } = new Vector(0, -1, 0);
        public Vector Direction { get; } = new Vector(0, 0, -1);
        public FingerList Fingers { get; } = new FingerList(0);

        public Hand() { }
        // host: a tracked hand
        public Hand(bool isLeft, Vector palmPosition, Vector palmNormal, Vector direction, float sphereRadius, int fingers)
        {
            IsValid = true;
            IsLeft = isLeft;
            PalmPosition = palmPosition;
            PalmNormal = palmNormal;
            Direction = direction;
            SphereRadius = sphereRadius;
            Fingers = new FingerList(fingers);
        }
    }

    public class Frame
    {
        public static readonly Frame Invalid = new Frame();
        public List<Hand> Hands { get; }
        public FingerList Fingers { get; }

        public Frame(params Hand[] hands)
        {
            Hands = new List<Hand>(hands);
            int fingers = 0;
            foreach (var hand in hands) fingers += hand.Fingers.Count;
            Fingers = new FingerList(fingers);
        }

        // How far the palms moved on average from that frame to this one, in millimetres, in Leap's frame.
        public Vector Translation(Frame sinceFrame)
        {
            if (Hands.Count == 0 || sinceFrame.Hands.Count == 0) return new Vector(0, 0, 0);
            Vector3 move = MeanPalm() - sinceFrame.MeanPalm();
            return new Vector(move.x, move.y, move.z);
        }

        Vector3 MeanPalm()
        {
            Vector3 sum = Vector3.zero;
            foreach (var hand in Hands) sum = sum + new Vector3(hand.PalmPosition.x, hand.PalmPosition.y, hand.PalmPosition.z);
            return sum / Hands.Count;
        }
    }

    public class Controller
    {
        public enum PolicyFlag { POLICY_DEFAULT, POLICY_OPTIMIZE_HMD }

        public PolicyFlag Policy { get; private set; }
        public void SetPolicyFlags(PolicyFlag flags) => Policy = flags;

        // history 1 is the frame before the newest; with no such frame an invalid one.
        public Frame Frame(int history = 0) =>
            history < LeapInternal.Connection.frames.Count ? LeapInternal.Connection.frames[history] : Leap.Frame.Invalid;
    }
}

public class HandController : MonoBehaviour
{
    public Vector3 handMovementScale = Vector3.one;
    public bool isHeadMounted;
    public bool IsConnected() => LeapInternal.Connection.IsConnected;
}
