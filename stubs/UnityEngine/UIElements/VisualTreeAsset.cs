// Stand-in for UnityEngine.UIElements (Unity UI Toolkit, not on this machine): UXML documents and style sheets.
using System;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    // Style sheets are placeholders: no USS is read or applied.
    public class StyleSheet : ScriptableObject
    {
    }

    public class VisualTreeAsset : ScriptableObject
    {
        [NonSerialized] XElement uxml;

        // Reads plain UXML: a UXML root holding nested elements with names; each becomes a plain VisualElement.
        internal static VisualTreeAsset FromUxml(string name, string uxmlText)
        {
            var asset = new VisualTreeAsset { name = name };
            asset.uxml = XDocument.Parse(uxmlText.TrimStart((char)0xFEFF)).Root;
            return asset;
        }

        public void CloneTree(VisualElement target)
        {
            if (uxml == null) return;
            foreach (var child in uxml.Elements())
                target.Add(Create(child));
        }

        static VisualElement Create(XElement x)
        {
            var e = new VisualElement { name = (string)x.Attribute("name") };
            foreach (var child in x.Elements())
                e.Add(Create(child));
            return e;
        }
    }
}
