using System.Drawing;

namespace Quaretix.InShop.Utils.CSSParser
{
    /// <summary>
    /// A colour as a CSS value: a known colour's name, else #rrggbb. Reads a name, #rgb or #rrggbb.
    /// </summary>
    public class ColorCssValue
    {
        public ColorCssValue(Color color)
        {
            Color = color;
            RawValue = color.IsKnownColor
                ? color.Name
                : "#" + color.R.ToString("x2") + color.G.ToString("x2") + color.B.ToString("x2");
        }

        public ColorCssValue(string cssText)
        {
            RawValue = cssText.Trim();
            string text = RawValue;
            if (text.Length == 4 && text[0] == '#')
                text = new string(new[] { '#', text[1], text[1], text[2], text[2], text[3], text[3] });
            Color = ColorTranslator.FromHtml(text);
        }

        public string RawValue { get; private set; }

        public Color Color { get; private set; }
    }
}
