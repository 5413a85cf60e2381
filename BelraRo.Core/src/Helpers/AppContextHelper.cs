/*
 * A single mutable static Autofac container, which stays null until some code assigns it.
 */
using Autofac;

namespace BelraRo.Core.Helpers
{
    public static class AppContextHelper
    {
        public static IContainer AppContainer;
    }
}
