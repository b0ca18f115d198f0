// Stand-in for UnityEngine (Unity engine, not on this machine): Animator. No animation runs and no state is entered, so no state name matches; parameters are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public bool IsName(string name) => false;
    }

    public class Animator : Behaviour
    {
        // Runtime state only, made on first use, so a copy made by Instantiate starts with its own.
        private Dictionary<string, object> parameters;

        private Dictionary<string, object> values => parameters ??= new Dictionary<string, object>();

        public void SetBool(string name, bool value) => values[name] = value;
        public bool GetBool(string name) => values.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => values[name] = value;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo();
    }
}
