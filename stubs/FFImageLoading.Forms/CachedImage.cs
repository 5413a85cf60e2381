// Stand-in for FFImageLoading.Forms: CachedImage is a Xamarin.Forms Image that keeps its cache settings.
using System;
using FFImageLoading.Cache;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public int RetryCount { get; set; }

        public TimeSpan? CacheDuration { get; set; }

        public CacheType CacheType { get; set; }

        public bool DownsampleToViewSize { get; set; }
    }

    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => (ImageSource)value;
    }
}
