namespace RenneBex
{
    internal static class LicenseChecking
    {
        /// <summary>
        /// No development licence is installed with this build, so the check always refuses.
        /// </summary>
        internal static bool VerifyDevelopmentLicense()
        {
            return false;
        }
    }
}
