// Stand-in for the Unity engine's UI, which is not rebuilt here: the controls hold their state for
// the host program to set and read; layout and focus have nothing to draw, so they do nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text { get; set; } = string.Empty;

        public void SetLayoutDirty()
        {
        }
    }

    public class InputField : Component
    {
        public string text { get; set; } = string.Empty;

        public void ActivateInputField()
        {
        }
    }

    public class Button : Component
    {
        public class ButtonClickedEvent
        {
            readonly List<Action> m_Listeners = new List<Action>();

            public void AddListener(Action call)
            {
                m_Listeners.Add(call);
            }

            public void Invoke()
            {
                foreach (var listener in m_Listeners.ToArray())
                    listener();
            }
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
        public bool interactable { get; set; } = true;
    }

    public class ScrollRect : Component
    {
        public float verticalNormalizedPosition { get; set; }

        public void CalculateLayoutInputHorizontal()
        {
        }

        public void CalculateLayoutInputVertical()
        {
        }
    }
}
