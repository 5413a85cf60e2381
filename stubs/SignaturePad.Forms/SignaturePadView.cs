// Stand-in for SignaturePad.Forms: the pad keeps its strokes, clears them from its Clear link and renders them to a PNG with SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png
    }

    public class SignaturePadView : Grid
    {
        const float StrokeWidth = 2f;

        // Touch stands in as text: what is typed on the pad's line becomes a stroke, one point per character.
        // The pad's own Clear link is under the drawing.
        public SignaturePadView()
        {
            var line = new Entry { Placeholder = "sign here" };
            line.Completed += (s, e) => Strokes.Add((line.Text ?? "").Select((c, i) => new Point(i * 12 + c % 5, c % 2 == 0 ? 4 : 24)).ToList());
            Children.Add(line);
            var clear = new Label { Text = "Clear" };
            clear.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Clear) });
            Children.Add(clear);
        }

        public Color StrokeColor { get; set; } = Color.Black;

        /// <summary>
        /// These colours are only stored and nothing on this pad uses them, whereas
        /// SignaturePad.Forms applies them to its signature line, prompt, Clear link and caption.
        /// </summary>
        public Color SignatureLineColor { get; set; }

        public Color PromptTextColor { get; set; }

        public Color ClearTextColor { get; set; }

        public Color CaptionTextColor { get; set; }

        public IList<IEnumerable<Point>> Strokes { get; } = new List<IEnumerable<Point>>();

        public void Clear() => Strokes.Clear();

        static SKColor ToSkia(Color color) =>
            color.IsDefault ? SKColors.Transparent : new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));

        /// <summary>
        /// The format argument is ignored and a PNG is always encoded here, while
        /// SignaturePad.Forms can also encode JPEG.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            var points = Strokes.SelectMany(s => s).ToList();
            if (points.Count == 0)
            {
                return Task.FromResult<Stream>(null);
            }
            var left = shouldCrop ? points.Min(p => p.X) - StrokeWidth : 0;
            var top = shouldCrop ? points.Min(p => p.Y) - StrokeWidth : 0;
            var right = Math.Max(shouldCrop ? 0 : Width, points.Max(p => p.X) + StrokeWidth);
            var bottom = Math.Max(shouldCrop ? 0 : Height, points.Max(p => p.Y) + StrokeWidth);
            using (var surface = SKSurface.Create(new SKImageInfo((int)Math.Ceiling(right - left), (int)Math.Ceiling(bottom - top))))
            using (var paint = new SKPaint { Color = ToSkia(StrokeColor), StrokeWidth = StrokeWidth, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, IsAntialias = true })
            {
                surface.Canvas.Clear(ToSkia(BackgroundColor));
                surface.Canvas.Translate((float)-left, (float)-top);
                foreach (var stroke in Strokes)
                {
                    surface.Canvas.DrawPoints(SKPointMode.Polygon, stroke.Take(1).Concat(stroke).Select(p => new SKPoint((float)p.X, (float)p.Y)).ToArray(), paint);
                }
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
                }
            }
        }
    }
}
