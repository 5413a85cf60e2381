// Stand-in for Xamarin.CommunityToolkit: the app and core only import its namespaces, so each gets one marker type.
namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class XctExtensionsMarker { }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    internal static class XctViewsMarker { }
}

namespace Xamarin.CommunityToolkit.Converters
{
    internal static class XctConvertersMarker { }
}

namespace Xamarin.CommunityToolkit.Behaviors
{
    internal static class XctBehaviorsMarker { }
}

namespace Xamarin.CommunityToolkit.Behaviors.Internals
{
    internal static class XctBehaviorsInternalsMarker { }
}

namespace Xamarin.CommunityToolkit.Effects
{
    internal static class XctEffectsMarker { }
}
