// Stand-in for Unity.VisualScripting (Unity package, not on this machine): the two helpers the game calls.
using UnityEngine;

namespace Unity.VisualScripting
{
    public static class StringUtility
    {
        public static string FirstCharacterToUpper(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return char.ToUpperInvariant(s[0]) + s.Substring(1);
        }
    }

    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this UnityEngine.Object uo) where T : Component
        {
            if (uo is GameObject go) return go.AddComponent<T>();
            return ((Component)uo).gameObject.AddComponent<T>();
        }
    }
}
