// Stand-in for UnityEngine.UI.Selectable, Button, Toggle, Slider and InputField: controls that keep their value
// and raise their events when the player program clicks or sets them; nothing is drawn.
using UnityEngine.Events;
namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour { }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on = true;
        /// <summary>Setting a different value raises onValueChanged, as a click on the toggle does.</summary>
        public bool isOn { get { return on; } set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
    }

    public class Slider : Selectable
    {
        public float value;
    }

    public class InputField : Selectable
    {
        public string text = "";
    }
}
