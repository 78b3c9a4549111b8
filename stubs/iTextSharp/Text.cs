// Stand-in for iTextSharp 5 (namespace iTextSharp.text): iText 5 shaped classes over iTextSharp.LGPLv2.Core.
extern alias lgpl;
using Lgpl = lgpl::iTextSharp.text;

namespace iTextSharp.text
{
    public abstract class Element : Lgpl.Element
    {
    }

    public class BaseColor : Lgpl.BaseColor
    {
        public static readonly BaseColor RED = new BaseColor(Lgpl.BaseColor.Red);
        public static readonly BaseColor PINK = new BaseColor(Lgpl.BaseColor.Pink);
        public static readonly BaseColor BLUE = new BaseColor(Lgpl.BaseColor.Blue);
        public static readonly BaseColor BLACK = new BaseColor(Lgpl.BaseColor.Black);
        public static readonly BaseColor GRAY = new BaseColor(Lgpl.BaseColor.Gray);
        public static readonly BaseColor LIGHT_GRAY = new BaseColor(Lgpl.BaseColor.LightGray);

        /// <summary>
        /// In this stub only these six colors exist, whereas iText 5's BaseColor has public
        /// constructors that take RGB values.
        /// </summary>
        private BaseColor(Lgpl.BaseColor color) : base(color.ToArgb())
        {
        }
    }

    public class Font : Lgpl.Font
    {
        public enum FontFamily
        {
            /// <summary>
            /// This stub has only COURIER, whereas iText 5's FontFamily also has HELVETICA,
            /// TIMES_ROMAN, SYMBOL and ZAPFDINGBATS.
            /// </summary>
            COURIER = Lgpl.Font.COURIER
        }

        public Font()
        {
        }

        public Font(Lgpl.Font other) : base(other)
        {
        }

        public Font(FontFamily family, float size) : base((int)family, size)
        {
        }

        public Font(FontFamily family, float size, int style, BaseColor color) : base((int)family, size, style, color)
        {
        }
    }

    public static class FontFactory
    {
        public static Font GetFont(string fontname, float size)
        {
            return new Font(Lgpl.FontFactory.GetFont(fontname, size));
        }
    }

    public class Rectangle : Lgpl.Rectangle
    {
        public Rectangle(float urx, float ury) : base(urx, ury)
        {
        }
    }

    public class Image : Lgpl.Image
    {
        private Image(Lgpl.Image image) : base(image)
        {
        }

        /// <summary>
        /// In this stub only a file name works, whereas iText 5 also loads images from URLs and
        /// byte arrays.
        /// </summary>
        public static new Image GetInstance(string filename)
        {
            return new Image(Lgpl.Image.GetInstance(filename));
        }
    }

    public class Chunk : Lgpl.Chunk
    {
        public Chunk(string content) : base(content)
        {
        }

        public Chunk(string content, Font font) : base(content, font)
        {
        }

        public Chunk(Chunk ck) : base(ck)
        {
        }

        public Chunk(pdf.draw.VerticalPositionMark separator) : base(separator)
        {
        }

        public Chunk(Image image, float offsetX, float offsetY, bool changeLeading) : base(image, offsetX, offsetY, changeLeading)
        {
        }
    }

    public class Phrase : Lgpl.Phrase
    {
        public Phrase()
        {
        }

        public Phrase(Chunk chunk) : base(chunk)
        {
        }
    }

    public class Paragraph : Lgpl.Paragraph
    {
    }

    public class Document : Lgpl.Document
    {
    }
}
