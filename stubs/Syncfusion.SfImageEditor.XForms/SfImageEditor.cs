// Stand-in for Syncfusion.SfImageEditor.XForms: SfImageEditor shows its image and, on Save, hands it on encoded (SkiaSharp) in ImageSaving.
using System;
using System.IO;
using System.Threading;
using SkiaSharp;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public class ImageSavingEventArgs : EventArgs
    {
        public ImageSavingEventArgs(Stream stream) { Stream = stream; }
        public bool Cancel { get; set; }
        public Stream Stream { get; }
    }

    public class SfImageEditor : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor));
        public static readonly BindableProperty ColorPaletteProperty = BindableProperty.Create(nameof(ColorPalette), typeof(object), typeof(SfImageEditor));

        public SfImageEditor()
        {
            var image = new Image();
            image.SetBinding(Image.SourceProperty, new Binding(nameof(Source), source: this));
            // This stub offers only a Save button and no editing tools, unlike Syncfusion's
            // editor.
            Content = new StackLayout { Children = { image, new Button { Text = "Save", Command = new Command(Save) } } };
        }

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public object ColorPalette { get => GetValue(ColorPaletteProperty); set => SetValue(ColorPaletteProperty, value); }

        async void Save()
        {
            Stream input = Source is FileImageSource file ? File.OpenRead(file.File)
                : Source is StreamImageSource streamSource ? await streamSource.Stream(CancellationToken.None) : null;
            if (input == null)
            {
                return;
            }
            byte[] encoded;
            using (input)
            using (var data = SKData.Create(input))
            using (var codec = SKCodec.Create(data))
            using (var bitmap = SKBitmap.Decode(codec))
            using (var image = SKImage.FromBitmap(bitmap))
            {
                var format = codec.EncodedFormat == SKEncodedImageFormat.Jpeg || codec.EncodedFormat == SKEncodedImageFormat.Webp ? codec.EncodedFormat : SKEncodedImageFormat.Png;
                encoded = image.Encode(format, 90).ToArray();
            }
            // A Cancel set by a handler is never read here, whereas Syncfusion's editor uses it to
            // stop the save.
            ImageSaving?.Invoke(this, new ImageSavingEventArgs(new MemoryStream(encoded)));
        }
    }
}
