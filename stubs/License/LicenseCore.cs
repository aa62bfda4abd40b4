// Stand-in for the maker's licence check (EType.License.LicenseCore), compiled into EType.
// The maker's algorithm is not known here and is not made up: this stand-in refuses every
// name and key, so the trial's limit stays in force.
namespace EType.License
{
    public static class LicenseCore
    {
        /// <summary>
        /// Always false: no name, key, setting or date is accepted by this stand-in
        /// </summary>
        public static bool ComplexValidLicenseKey(string userName, string key)
        {
            return false;
        }
    }
}
