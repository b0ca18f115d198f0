// Stand-in for UnityEngine (Unity engine, not on this machine): Animator. No animation runs; parameters are kept, and the current state is the one last played by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string stateName;

        public bool IsName(string name) => stateName != null && stateName == name;
    }

    public class Animator : Behaviour
    {
        // Runtime state only, made on first use, so a copy made by Instantiate starts with its own.
        private Dictionary<string, object> parameters;
        private string currentState;

        private Dictionary<string, object> values => parameters ??= new Dictionary<string, object>();

        public void SetBool(string name, bool value) => values[name] = value;
        public bool GetBool(string name) => values.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => values[name] = value;
        public int GetInteger(string name) => values.TryGetValue(name, out var v) && v is int n ? n : 0;
        public void SetTrigger(string name) => values[name] = true;
        public void ResetTrigger(string name) => values.Remove(name);

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => currentState = stateName;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { stateName = currentState };
    }
}
