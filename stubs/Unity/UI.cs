// Stands in for TextMeshPro's text and Unity UI's raw image: they keep what the game and the
// plugin put on screen, for the host to print.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text { get; set; } = "";
    }
}

namespace UnityEngine.UI
{
    public class RawImage : Behaviour
    {
        public Texture texture { get; set; }
    }
}
