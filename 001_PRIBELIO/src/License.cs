using System;
using System.Linq;
using System.Net.NetworkInformation;
using LorveNix;

namespace PRIBELIO
{
    /// <summary>
    /// The application licence: read through LorveNix from the licence folder and checked against
    /// this machine's MAC address, which is also the Machine ID a customer sends to get a licence.
    /// </summary>
    public class License
    {
        public enum LicenseStatusCode
        {
            VALID,
            TRIAL,
            EXPIRED,
            INVALID
        }

        // The licence keys are the maker's and are not part of this code, so without them no
        // licence file can be read and the application runs as TRIAL.
        private static readonly byte[] symmetricKey = null;
        private static readonly string rsaKeyXml = null;

        public LicenseStatusCode LicenseStatus;
        public DateTime dateOfExpiry;
        public string macAddress;

        public License() : this(AppConst.LICENSE_FOLDER)
        {
        }

        /// <summary>
        /// No readable licence gives TRIAL until today. A licence of type TRIAL keeps its end date.
        /// A licence for another machine is INVALID, one past its end date EXPIRED.
        /// </summary>
        internal License(string licenseFolder)
        {
            macAddress = GetMacAddress();

            LicenseContract contract;
            try
            {
                contract = LicenseFactory.ReadLicense(licenseFolder, symmetricKey, rsaKeyXml);
            }
            catch (Exception)
            {
                contract = null;
            }

            if (contract == null || contract.Secured == null)
            {
                LicenseStatus = LicenseStatusCode.TRIAL;
                dateOfExpiry = DateTime.Today;
                return;
            }

            dateOfExpiry = contract.Secured.LicenseEndDate;
            if (contract.Secured.Computers == null ||
                !contract.Secured.Computers.Any(c => c != null && NormalizeMac(c.MACAddr) == NormalizeMac(macAddress)))
            {
                LicenseStatus = LicenseStatusCode.INVALID;
            }
            else if (DateTime.Today > dateOfExpiry.Date)
            {
                LicenseStatus = LicenseStatusCode.EXPIRED;
            }
            else if (contract.Secured.Licensee != null && string.Equals(contract.Secured.Licensee.Type, "TRIAL", StringComparison.OrdinalIgnoreCase))
            {
                LicenseStatus = LicenseStatusCode.TRIAL;
            }
            else
            {
                LicenseStatus = LicenseStatusCode.VALID;
            }
        }

        /// <summary>
        /// The MAC of the first network adapter that has one (adapters that are up first), as
        /// "00-1A-2B-3C-4D-5E"; all zeros when the machine has none.
        /// </summary>
        internal static string GetMacAddress()
        {
            byte[] mac = null;
            try
            {
                mac = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .OrderBy(n => n.OperationalStatus == OperationalStatus.Up ? 0 : 1)
                    .Select(n => n.GetPhysicalAddress().GetAddressBytes())
                    .FirstOrDefault(b => b.Length == 6 && b.Any(x => x != 0));
            }
            catch (Exception)
            {
            }
            return string.Join("-", (mac ?? new byte[6]).Select(b => b.ToString("X2")));
        }

        private static string NormalizeMac(string mac)
        {
            return (mac ?? "").Replace("-", "").Replace(":", "").ToUpperInvariant();
        }
    }
}
