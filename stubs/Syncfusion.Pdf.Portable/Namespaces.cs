// Stand-in for Syncfusion.Pdf.Portable: the app only imports its namespace Syncfusion.Pdf.Graphics.
namespace Syncfusion.Pdf.Graphics
{
    internal static class PdfGraphicsMarker { }
}
