/*
 * Holds compile-time string constants for service setup, read without an instance through the
 * nested static Environment class.
 */
using System;
namespace BelraRo.Resources
{
    public class Identifiers
    {
        public Identifiers()
        {
        }
        public static class Environment
        {
            //appcenter keys
            public const string AppCenterKeys = "ios=YOUR_IOS_APPCENTER_SECRET;android=YOUR_ANDROID_APPCENTER_SECRET;";
            //synfusion license key
            public const string SynfusionKey = "YOUR_SYNCFUSION_LICENSE_KEY";
        }
    }
}
