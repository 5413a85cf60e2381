/*
 * Image control defaulting to one retry, sixty-day disk caching and downsampling to its view size.
 */
using FFImageLoading.Forms;
using System;
using FFImageLoading.Cache;

namespace BelraRo.Views
{
    public class CustomCachedImage : CachedImage
    {
        public CustomCachedImage()
        {
            RetryCount = 1;
            CacheDuration = new TimeSpan(60, 0, 0, 0);
            CacheType = CacheType.Disk;
            DownsampleToViewSize = true;
        }
    }
}
