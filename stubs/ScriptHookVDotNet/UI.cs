// Stand-in for ScriptHookVDotNet's v2 API (GTA.UI, UIText, UIRectangle): no renderer.
// Draw puts the element in the lists of what the current frame drew, for a host to read.
using System.Collections.Generic;
using System.Drawing;

namespace GTA
{
    public static class UI
    {
        // The HUD's coordinate space is 1280 wide.
        public const int WIDTH = 1280;

        public static readonly List<UIText> Texts = new List<UIText>();
        public static readonly List<UIRectangle> Rectangles = new List<UIRectangle>();
    }

    public class UIText
    {
        public string Caption { get; }
        public Point Position { get; }

        /// <summary>
        /// Ignores scale and color, which ScriptHookVDotNet's UIText draws with.
        /// </summary>
        public UIText(string caption, Point position, float scale, Color color)
        {
            Caption = caption;
            Position = position;
        }

        public void Draw()
        {
            UI.Texts.Add(this);
        }
    }

    public class UIRectangle
    {
        public Point Position { get; }
        public Size Size { get; }
        public Color Color { get; }

        public UIRectangle(Point position, Size size, Color color)
        {
            Position = position;
            Size = size;
            Color = color;
        }

        public void Draw()
        {
            UI.Rectangles.Add(this);
        }
    }
}
