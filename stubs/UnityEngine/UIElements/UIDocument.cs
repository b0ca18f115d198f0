// Stand-in for UnityEngine.UIElements (Unity UI Toolkit, not on this machine): UI documents and panel settings.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class PanelSettings : ScriptableObject
    {
        [NonSerialized] internal Panel panel;
    }

    public class UIDocument : MonoBehaviour
    {
        internal static readonly List<UIDocument> enabledDocuments = new List<UIDocument>();
        static readonly Panel defaultPanel = new Panel();

        [SerializeField] PanelSettings m_PanelSettings;
        [SerializeField] VisualTreeAsset m_VisualTreeAsset;
        [SerializeField] float m_SortingOrder;
        [NonSerialized] TemplateContainer m_Root;

        public PanelSettings panelSettings
        {
            get => m_PanelSettings;
            set
            {
                m_PanelSettings = value;
                if (m_Root != null) m_Root.ownPanel = PanelFor(value);
            }
        }

        public VisualTreeAsset visualTreeAsset
        {
            get => m_VisualTreeAsset;
            set
            {
                m_VisualTreeAsset = value;
                if (m_Root == null) return;
                m_Root.Clear();
                if (value != null) value.CloneTree(m_Root);
            }
        }

        public float sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        // The document's own tree: a clone of its visualTreeAsset, made when first asked for.
        public VisualElement rootVisualElement
        {
            get
            {
                if (m_Root == null)
                {
                    m_Root = new TemplateContainer(gameObject.name + "-container");
                    m_Root.ownPanel = PanelFor(m_PanelSettings);
                    if (m_VisualTreeAsset != null) m_VisualTreeAsset.CloneTree(m_Root);
                }
                return m_Root;
            }
        }

        static Panel PanelFor(PanelSettings settings)
        {
            if (ReferenceEquals(settings, null)) return defaultPanel;
            return settings.panel ??= new Panel();
        }

        void OnEnable()
        {
            if (!enabledDocuments.Contains(this)) enabledDocuments.Add(this);
        }

        void OnDisable() => enabledDocuments.Remove(this);
    }
}
