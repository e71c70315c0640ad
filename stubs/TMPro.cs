// Stand-in for TextMeshPro: a UI text holds its rich text; nothing is rendered.
namespace TMPro
{
    public class TextMeshProUGUI
    {
        public string text { get; set; } = "";
        public bool enabled { get; set; }
    }
}
