// Stand-in for FFImageLoading: the cache kinds the app names, and its root namespace.
namespace FFImageLoading
{
    internal static class FFImageLoadingMarker
    {
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Disk
    }
}
