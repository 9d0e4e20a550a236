// Stand-in for the ZalrevelLicense library. No licence can be had here, so it always refuses,
// and the licence manager program it would open is not rebuilt: opening it only traces.
using System.Diagnostics;

namespace ZalrevelLicense
{
    public enum SimManLicense
    {
        NONE,
        SKILL_REPORTER
    }

    public class LicenseManager
    {
        public LicenseManager(bool enableZalrevelDomain)
        {
            Trace.WriteLine("Zalrevel domain enabled: " + enableZalrevelDomain, "LicenseManager");
        }

        public SimManLicense SimManLicense
        {
            get { return SimManLicense.NONE; }
        }

        public bool NeedNewPackagesMerge()
        {
            return false;
        }

        public void OpenLicenseManagerApplication(bool wait, bool mergePackages)
        {
            Trace.WriteLine("The licence manager program is not available (merge packages: " + mergePackages + ")", "LicenseManager");
        }
    }
}
