// Stand-in for Syncfusion.SfPdfViewer.XForms: SfPdfViewer reads the PDF stream it is given (PdfPig) and shows its pages' text.
using System;
using System.IO;
using System.Linq;
using UglyToad.PdfPig;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class Toolbar
    {
        public bool Enabled { get; set; } = true;
    }

    public class SfPdfViewer : ContentView
    {
        public static readonly BindableProperty InputFileStreamProperty = BindableProperty.Create(nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer),
            propertyChanged: (b, o, n) => ((SfPdfViewer)b).Load((Stream)n));

        public Stream InputFileStream { get => (Stream)GetValue(InputFileStreamProperty); set => SetValue(InputFileStreamProperty, value); }
        /// <summary>
        /// Enabled is never read here, so no toolbar appears either way.
        /// </summary>
        public Toolbar Toolbar { get; } = new Toolbar();

        void Load(Stream stream)
        {
            var pages = new StackLayout();
            Content = pages;
            if (stream == null)
            {
                return;
            }
            try
            {
                var data = new MemoryStream();
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
                stream.CopyTo(data);
                using (var document = PdfDocument.Open(data.ToArray()))
                {
                    pages.Children.Add(new Label { Text = $"{document.NumberOfPages} page(s)" });
                    foreach (var page in document.GetPages())
                    {
                        // Each page is shown only as its words in plain text, where Syncfusion's
                        // viewer renders the page.
                        pages.Children.Add(new Label { Text = $"Page {page.Number}: {string.Join(" ", page.GetWords().Select(w => w.Text))}" });
                    }
                }
            }
            catch (Exception ex)
            {
                pages.Children.Add(new Label { Text = "The PDF could not be opened: " + ex.Message });
            }
        }
    }
}
