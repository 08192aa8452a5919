// Stand-in for the Unity engine: the TextMesh Pro types the scripts use (TMPro namespace).
// Text is stored; TMP_InputField.text raises onValueChanged when it changes.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        string _text = "";
        float _fontSize = 36, _fontSizeMax = 72;

        public virtual string text { get => _text; set => _text = value ?? ""; }
        public float fontSize { get => _fontSize; set => _fontSize = value; }
        public float fontSizeMax { get => _fontSizeMax; set => _fontSizeMax = value; }
        /// <summary>1.2 * fontSize per line of text.</summary>
        public float preferredHeight => 1.2f * _fontSize * (_text.Count(ch => ch == '\n') + 1);

        /// <summary>Holds the &lt;link="id"&gt; tags of the current text, in order.</summary>
        public TMP_TextInfo textInfo => new TMP_TextInfo
        {
            linkInfo = Regex.Matches(_text, "<link=\"?([^\">]*)\"?>").Select(m => new TMP_LinkInfo { _id = m.Groups[1].Value }).ToArray()
        };
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;
    }

    public struct TMP_LinkInfo
    {
        internal string _id;
        public string GetLinkID() => _id;
    }

    public static class TMP_TextUtilities
    {
        /// <summary>Always -1: the stand-in does no text layout, so the pointer is never over a link.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        string _text = "";
        bool _readOnly;
        OnChangeEvent _onValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged => _onValueChanged;
        public bool readOnly { get => _readOnly; set => _readOnly = value; }
        public string text
        {
            get => _text;
            set { value ??= ""; if (_text == value) return; _text = value; _onValueChanged.Invoke(value); }
        }
    }
}
