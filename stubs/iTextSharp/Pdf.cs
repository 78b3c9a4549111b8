// Stand-in for iTextSharp 5 (namespaces iTextSharp.text.pdf and .draw): iText 5 shaped classes over iTextSharp.LGPLv2.Core.
extern alias lgpl;
using Lgpl = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf
{
    public class BaseFont
    {
        public const string TIMES_ROMAN = Lgpl.BaseFont.TIMES_ROMAN;
        public const string CP1252 = Lgpl.BaseFont.CP1252;

        /// <summary>
        /// This stub's BaseFont hides the font it creates, unlike iText 5's BaseFont, which offers
        /// metrics such as GetWidthPoint.
        /// </summary>
        private readonly Lgpl.BaseFont font;

        private BaseFont(Lgpl.BaseFont font)
        {
            this.font = font;
        }

        public static BaseFont CreateFont(string name, string encoding, bool embedded)
        {
            return new BaseFont(Lgpl.BaseFont.CreateFont(name, encoding, embedded));
        }
    }

    public class PdfPTable : Lgpl.PdfPTable
    {
        public PdfPTable(int numColumns) : base(numColumns)
        {
        }

        public float PaddingTop { get; set; }
    }

    public class PdfPCell : Lgpl.PdfPCell
    {
        public PdfPCell(Phrase phrase) : base(phrase)
        {
        }
    }

    public class PdfWriter : Lgpl.PdfWriter
    {
        private PdfWriter()
        {
        }
    }
}

namespace iTextSharp.text.pdf.draw
{
    public class VerticalPositionMark : lgpl::iTextSharp.text.pdf.draw.VerticalPositionMark
    {
    }
}
