// Stand-in for UnityEngine.UIElements (Unity UI Toolkit, not on this machine): UI documents.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class UIDocument : MonoBehaviour
    {
        internal static readonly List<UIDocument> enabledDocuments = new List<UIDocument>();
        static readonly Panel panel = new Panel();

        [SerializeField] VisualTreeAsset treeAsset;
        [NonSerialized] TemplateContainer root;

        public VisualTreeAsset visualTreeAsset
        {
            get => treeAsset;
            set
            {
                treeAsset = value;
                if (root == null) return;
                root.Clear();
                if (value != null) value.CloneTree(root);
            }
        }

        public float sortingOrder { get; set; }

        // The document's own tree: a clone of its visualTreeAsset, made when first asked for.
        public VisualElement rootVisualElement
        {
            // Built on first read and then kept; Unity rebuilds it on each enable.
            get
            {
                if (root == null)
                {
                    root = new TemplateContainer(gameObject.name + "-container");
                    root.ownPanel = panel;
                    if (treeAsset != null) treeAsset.CloneTree(root);
                }
                return root;
            }
        }

        void OnEnable()
        {
            if (!enabledDocuments.Contains(this)) enabledDocuments.Add(this);
        }

        void OnDisable() => enabledDocuments.Remove(this);
    }
}
