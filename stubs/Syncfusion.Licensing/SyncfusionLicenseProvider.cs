// Stand-in for Syncfusion.Licensing: the licence check stays in force, and no key is valid here.
using System;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static bool reported;

        public static void RegisterLicense(string licenseKey)
        {
            if (reported)
            {
                return;
            }
            reported = true;
            Console.Error.WriteLine("Syncfusion: the licence key was not accepted; the controls run unlicensed.");
        }
    }
}
