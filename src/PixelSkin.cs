using UnityEngine;

namespace CasPrepared
{
    /// <summary>
    /// The IMGUI skin of the loadout UI: the game's frames and pixel font where they are found,
    /// else a plain generated frame and the default font.
    /// </summary>
    internal static class PixelSkin
    {
        private static Sprite _small;
        private static Sprite _nano;
        private static Font _font;
        private static int _height;

        public static GUISkin Skin { get; private set; }
        public static GUIStyle Panel { get; private set; }
        public static GUIStyle BigButton { get; private set; }
        public static GUIStyle Accent { get; private set; }
        public static GUIStyle Muted { get; private set; }

        /// <summary>One layout unit, from the screen height, so the UI scales with the resolution.</summary>
        public static float Unit
        {
            get { return Mathf.Max(12f, Screen.height / 45f); }
        }

        public static void Ensure()
        {
            Sprite small = GameAssets.UiBlockSmall;
            Sprite nano = GameAssets.UiBlockNano;
            Font font = GameAssets.PixelFont;
            // The game's assets can turn up after the first draw, and the sizes follow the screen.
            if (Skin != null && small == _small && nano == _nano && font == _font && Screen.height == _height)
            {
                return;
            }
            _small = small;
            _nano = nano;
            _font = font;
            _height = Screen.height;

            Texture2D frame = small != null ? small.texture : Plain(new Color(0.08f, 0.08f, 0.1f, 0.94f));
            Texture2D button = nano != null ? nano.texture : Plain(new Color(0.25f, 0.25f, 0.3f));
            int size = Mathf.RoundToInt(Unit * 0.8f);
            Color text = new Color(0.95f, 0.95f, 0.95f);
            Panel = Style(frame, size, text, TextAnchor.UpperLeft);
            BigButton = Style(button, Mathf.RoundToInt(Unit), text, TextAnchor.MiddleCenter);
            Accent = Style(null, size, new Color(1f, 0.8f, 0.3f), TextAnchor.MiddleLeft);
            Muted = Style(null, size, new Color(0.6f, 0.6f, 0.6f), TextAnchor.MiddleLeft);
            Skin = new GUISkin
            {
                font = font,
                box = Panel,
                button = Style(button, size, text, TextAnchor.MiddleCenter),
                label = Style(null, size, text, TextAnchor.MiddleLeft),
                textField = Style(button, size, text, TextAnchor.MiddleLeft)
            };
        }

        private static GUIStyle Style(Texture2D background, int fontSize, Color color, TextAnchor alignment)
        {
            return new GUIStyle
            {
                font = _font,
                fontSize = fontSize,
                alignment = alignment,
                border = new RectOffset(4, 4, 4, 4),
                normal = { background = background, textColor = color }
            };
        }

        private static Texture2D Plain(Color color)
        {
            Texture2D texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, color);
            texture.Apply();
            return texture;
        }
    }
}
