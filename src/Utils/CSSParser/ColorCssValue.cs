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
            Color = ColorTranslator.FromHtml(RawValue);
        }

        public string RawValue { get; private set; }

        public Color Color { get; private set; }
    }
}
