// Stand-in for UnityEngine (Unity engine, not on this machine): Object.Instantiate, which clones a hierarchy and its
// components' serialized fields, pointing references inside the hierarchy at the clones.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                foreach (var f in Serializer.fields(original.GetType()))
                    f.SetValue(copy, Serializer.copy(f.GetValue(original), new Dictionary<Object, Object>(), 0));
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            var root = cloneObjects(source, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                foreach (var f in Serializer.fields(from.GetType()))
                    f.SetValue(to, Serializer.copy(f.GetValue(from), map, 0));
                if (from is Behaviour b)
                    ((Behaviour)to).enabledFlag = b.enabledFlag;
                Serializer.fillEmpty(to);
            }

            var t = root.transform;
            var src = source.transform;
            if (position != null)
            {
                t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent == null || worldPositionStays)
            {
                t.SetParent(parent, false);
                t.position = src.position;
                t.rotation = src.rotation;
            }
            else
                t.SetParent(parent, false);

            if (root.activeInHierarchy)
                EngineHost.activationChanged(root, true);
            return map[original];
        }

        static GameObject cloneObjects(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name)
            {
                tag = source.tag,
                layer = source.layer
            };
            go.activeFlag = source.activeFlag;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.components)
            {
                if (c is Transform)
                    continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                go.attach(clone);
                map[c] = clone;
                pairs.Add((c, clone));
            }
            foreach (var child in source.transform.children)
            {
                var childClone = cloneObjects(child.gameObject, map, pairs);
                childClone.transform.SetParent(go.transform, false);
            }
            return go;
        }
    }
}
