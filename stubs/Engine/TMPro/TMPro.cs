// Stand-in for TextMeshPro: texts, the input field (setting text raises onValueChanged) and the dropdown.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [SerializeField] string content = "";

        public virtual string text
        {
            get { return content; }
            // In this stub, setting text only stores the string, with null kept as empty; the real
            // TMP_Text also marks its mesh and layout to be rebuilt.
            set { content = value ?? ""; }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public TMP_Text textComponent;
        [SerializeField] string content = "";

        public string text
        {
            get { return content; }
            set
            {
                string v = value ?? "";
                if (v == content) return;
                content = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        public TMP_Text captionText;
        [SerializeField] int selected;

        public int value
        {
            get { return selected; }
            set
            {
                int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (v == selected) return;
                selected = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }

        public void AddOptions(List<string> texts)
        {
            foreach (string t in texts) options.Add(new OptionData(t));
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            // In this stub only the caption text is refreshed; the real TMP_Dropdown also updates
            // its caption image.
            if (captionText != null) captionText.text = selected < options.Count ? options[selected].text : "";
        }
    }
}
