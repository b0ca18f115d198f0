// Stand-in for UnityEngine (Unity engine, not on this machine): Input, read from the state that EngineHost's device sets.
using System;

namespace UnityEngine
{
    public static class Input
    {
        static bool held(KeyCode key) => EngineHost.keysHeld[(int)key];
        static bool heldBefore(KeyCode key) => EngineHost.keysHeldLastFrame[(int)key];

        public static bool GetKey(KeyCode key) => held(key);
        public static bool GetKeyDown(KeyCode key) => held(key) && !heldBefore(key);
        public static bool GetKeyUp(KeyCode key) => !held(key) && heldBefore(key);

        public static Vector2 mouseScrollDelta => EngineHost.mouseScrollDelta;

        static float keyAxis(KeyCode positive, KeyCode negative, KeyCode altPositive, KeyCode altNegative) =>
            (held(positive) || held(altPositive) ? 1f : 0f) - (held(negative) || held(altNegative) ? 1f : 0f);

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return EngineHost.mouseDelta.x;
                case "Mouse Y": return EngineHost.mouseDelta.y;
                // Values jump straight to -1, 0 or 1 here, with no smoothing. Unity's default
                // Horizontal and Vertical axes ramp toward these values over several frames.
                case "Horizontal": return keyAxis(KeyCode.D, KeyCode.A, KeyCode.RightArrow, KeyCode.LeftArrow);
                case "Vertical": return keyAxis(KeyCode.W, KeyCode.S, KeyCode.UpArrow, KeyCode.DownArrow);
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }
    }
}
