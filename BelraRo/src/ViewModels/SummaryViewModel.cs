/*
 * Renders a submitted form as an A4 PDF for viewing. Init takes the title and category list from
 * its argument. CreatePdf writes the title, then each category name, question and answer, through
 * a local Write that wraps text with Wrap and starts a new page when the current one runs out.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelraRo.Base;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace BelraRo.ViewModels
{
    /// <summary>
    /// Form summary: a PDF listing each category with its questions and answers. The argument is
    /// an ArrayList of the categories and the form title, in that order.
    /// </summary>
    public class SummaryViewModel : BaseViewModel
    {
        Stream pdfDocumentStream;
        public Stream PdfDocumentStream
        {
            get => pdfDocumentStream;
            set
            {
                if (Equals(pdfDocumentStream, value)) return;
                pdfDocumentStream = value;
                OnPropertyChanged(nameof(PdfDocumentStream));
            }
        }

        public SummaryViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService) : base(app, dialogsService, navigationService, insightsService)
        {
        }

        public override void Init(object args)
        {
            base.Init(args);
            // Anything other than an ArrayList of at least two items leaves Title and the stream
            // unset. A first item that is not a List<FormSubmissionCategory> gives a PDF holding
            // only the title.
            if (args is ArrayList list && list.Count > 1)
            {
                Title = list[1] as string;
                PdfDocumentStream = new MemoryStream(CreatePdf(Title, list[0] as List<FormSubmissionCategory> ?? new List<FormSubmissionCategory>()));
            }
        }

        static byte[] CreatePdf(string title, List<FormSubmissionCategory> categories)
        {
            var builder = new PdfDocumentBuilder();
            var regular = builder.AddStandard14Font(Standard14Font.Helvetica);
            var bold = builder.AddStandard14Font(Standard14Font.HelveticaBold);
            PdfPageBuilder page = null;
            double y = 0;

            // Line width in characters is 530 points less the indent, divided by half the font
            // size. So 16-point text fits 66 characters, and 10-point text indented by 20 fits
            // 102. A page is added when none exists or y drops below 50, and writing starts 50
            // below the top. Each line moves y down by size plus 6.
            void Write(string text, PdfDocumentBuilder.AddedFont font, double size, double indent)
            {
                foreach (var line in Wrap(text, (int)((530 - indent) / (size * 0.5))))
                {
                    if (page == null || y < 50)
                    {
                        page = builder.AddPage(PageSize.A4);
                        y = page.PageSize.Height - 50;
                    }
                    page.AddText(line, size, new PdfPoint(40 + indent, y), font);
                    y -= size + 6;
                }
            }

            Write(title, bold, 16, 0);
            foreach (var category in categories)
            {
                y -= 8;
                Write(category.Name, bold, 13, 0);
                foreach (var question in category.FormSubmissionQuestions ?? new List<FormSubmissionQuestion>())
                {
                    Write(question.Question, bold, 10, 10);
                    // A null answer still writes one empty line, keeping the gap under the
                    // question.
                    Write(question.FormSubmissionAnswer?.AnswerValue, regular, 10, 20);
                }
            }
            return builder.Build();
        }

        /// <summary>
        /// Splits text into lines of at most width characters at spaces, keeping only characters the
        /// standard fonts can draw.
        /// </summary>
        static IEnumerable<string> Wrap(string text, int width)
        {
            var line = string.Empty;
            // The text is split on single spaces, so runs of spaces give empty words. The break
            // test ignores the joining space: with width 10, "aaaa bbbb cc" gives "aaaa bbbb" and
            // "cc". A word longer than width is kept whole, and null or empty text yields one
            // empty line.
            foreach (var word in new string((text ?? string.Empty).Select(c => c >= ' ' && c < 127 ? c : ' ').ToArray()).Split(' '))
            {
                if (line.Length > 0 && line.Length + word.Length >= width)
                {
                    yield return line;
                    line = string.Empty;
                }
                line = line.Length == 0 ? word : line + " " + word;
            }
            yield return line;
        }
    }
}
