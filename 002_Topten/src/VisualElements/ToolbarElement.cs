/*
 * A toolbar container that records the names of its selectable children in add order and marks one
 * as selected by moving the "selected" class between them. Selection looks children up by name
 * with Q, so each selectable child needs its name set before it is added.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace VisualElements
{
    public class ToolbarElement : VisualElement
    {
        public class UxmlFactory : UxmlFactory<ToolbarElement>{}

        private List<string> _itemNames;

        /// <summary>
        /// -1 means nothing is selected, and ClearArray restores it.
        /// </summary>
        public int _selectedIndex = -1;

        public ToolbarElement() : base()
        {
            _itemNames = new List<string>();
        }

        public void SelectByElementName(string newSelectedName)
        {
            if (_itemNames.Contains(newSelectedName) == false)
            {
                return;
            }

            // Removes the class from the previous item first, so the old selection stops showing
            // as selected.
            if (_selectedIndex > -1)
            {
                this.Q(_itemNames[_selectedIndex]).RemoveFromClassList("selected");
            }

            this.Q(newSelectedName).AddToClassList("selected");
            // FindIndex returns the first match, so with duplicate names the earliest registered
            // index is stored.
            _selectedIndex = _itemNames.FindIndex(s => s == newSelectedName);
        }

        public void SelectByIndex(int index)
        {
            if (index >= _itemNames.Count)
            {
                return;
            }

            SelectByElementName(_itemNames[index]);
        }

        public void AddSelectableElementToArray(VisualElement element)
        {
            Add(element);
            _itemNames.Add(element.name);
        }

        public void AddUnselectableElementToContainer(VisualElement element)
        {
            Add(element);
        }

        public void ClearArray()
        {
            Clear();
            _itemNames.Clear();
            _selectedIndex = -1;
        }

        public int GetElementCount()
        {
            return _itemNames.Count;
        }

        VisualElement GetSelectedElement()
        {
            return this.Q(_itemNames[_selectedIndex]);
        }
    }
}
