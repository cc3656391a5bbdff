// Stand-in for TextMeshPro (TMPro): 3D and UI texts with text, colour and a plain size estimate.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{

    public abstract class TMP_Text : MaskableGraphic
    {
        string content = "";
        public string text { get => content; set => content = value ?? ""; }
        public void SetText(string value) => text = value;
        public float fontSize { get; set; } = 36f;

        static string Plain(string s) => System.Text.RegularExpressions.Regex.Replace(s, "<[^>]*>", "");
        string[] Lines => text.Split('\n');

        /// <summary>A plain estimate: half the font size a character, the longest line wide.</summary>
        public float preferredWidth { get { float w = 0; foreach (var l in Lines) w = Mathf.Max(w, Plain(l).Length * fontSize * 0.5f); return w; } }
        /// <summary>A plain estimate: 1.2 times the font size a line.</summary>
        public float preferredHeight => Lines.Length * fontSize * 1.2f;
        public void ForceMeshUpdate() { }
    }

    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }
}
