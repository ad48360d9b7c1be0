/*
 * Tests LicenseFactory's two license formats. An XML license is built with a random 32-byte key,
 * saved as license.xml and read back from the folder with the same key; it fails with any other
 * key. A legacy binary file, "license.", is built with an RSA public key and read with the private
 * key. It keeps only the grant date and the machine, and its end date is computed from the grant
 * date. Contract builds the shared contract. A missing machine, or an empty folder, gives null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using LorveNix;
using Xunit;

namespace EPI.Tests
{
    public class LicenseFactoryTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lic" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() { Directory.Delete(dir, true); }

        private static LicenseContract Contract()
        {
            LicenseContract c = new LicenseContract();
            c.LicenseeName = "Clinic";
            c.Version = new Version(4, 2);
            c.Secured.LicenseGrantDate = new DateTime(2026, 1, 10);
            c.Secured.LicenseEndDate = new DateTime(2027, 1, 10);
            c.Secured.Computers = new[] { new Computer("00:11:22:33:44:55") };
            c.Secured.Licensee = new Licensee { Type = "Clinic", ID = 7 };
            c.Secured.Permissions = new Permissions { ProductGroups = new ProductGroups { Group = new[] { "Fitting" } } };
            return c;
        }

        [Fact]
        public void XmlLicenseIsReadBackWithTheSameKey()
        {
            byte[] key = new byte[32];
            // Each test draws a fresh random key.
            RandomNumberGenerator.Create().GetBytes(key);
            XmlDocument doc = LicenseFactory.BuildLicenseXML(Contract(), key);
            // The built document has no plain Secured element, so the secured fields are not
            // stored as readable XML.
            Assert.Empty(doc.GetElementsByTagName("Secured"));
            doc.Save(Path.Combine(dir, "license.xml"));

            // ReadLicense takes the folder, not the file, and needs the key. The RSA argument is
            // null for the XML format.
            LicenseContract read = LicenseFactory.ReadLicense(dir, key, null);

            Assert.Equal("Clinic", read.LicenseeName);
            Assert.Equal(new DateTime(2027, 1, 10), read.Secured.LicenseEndDate);
            Assert.Equal("00:11:22:33:44:55", read.Secured.Computers[0].MACAddr);
            Assert.Equal(new[] { "Fitting" }, read.AllGroups);
            Assert.Equal(7, read.Secured.Licensee.ID);
        }

        [Fact]
        public void XmlLicenseDoesNotReadWithAnotherKey()
        {
            byte[] key = new byte[32], other = new byte[32];
            RandomNumberGenerator.Create().GetBytes(key);
            RandomNumberGenerator.Create().GetBytes(other);
            LicenseFactory.BuildLicenseXML(Contract(), key).Save(Path.Combine(dir, "license.xml"));

            // Any exception type passes; the test only needs reading with the wrong key to fail.
            Assert.ThrowsAny<Exception>(() => LicenseFactory.ReadLicense(dir, other, null));
        }

        [Fact]
        public void LegacyLicenseGivesGrantDatePlusTwoYearsAndTheMachine()
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
            // Only the public half of the key (false) is used to build the file.
            byte[] legacy = LicenseFactory.BuildLegacyLicense(Contract(), rsa.ToXmlString(false));
            File.WriteAllBytes(Path.Combine(dir, "license."), legacy);

            // Reading needs the private key XML (true). No symmetric key is given.
            LicenseContract read = LicenseFactory.ReadLicense(dir, null, rsa.ToXmlString(true));

            Assert.Equal(new DateTime(2026, 1, 10), read.Secured.LicenseGrantDate);
            // The end date is 730 days after the grant date, not the one-year end date set in the
            // contract.
            Assert.Equal(new DateTime(2026, 1, 10).AddDays(730), read.Secured.LicenseEndDate);
            Assert.Equal("00:11:22:33:44:55", read.Secured.Computers[0].MACAddr);
            // The legacy format does not carry the licensee name.
            Assert.Null(read.LicenseeName);
        }

        [Fact]
        public void NoLegacyLicenseWithoutAMachineAndNoLicenseInAnEmptyFolder()
        {
            LicenseContract c = Contract();
            c.Secured.Computers = null;
            Assert.Null(LicenseFactory.BuildLegacyLicense(c, new RSACryptoServiceProvider(1024).ToXmlString(false)));
            // An empty folder gives null even when a key is supplied.
            Assert.Null(LicenseFactory.ReadLicense(dir, new byte[32], null));
        }
    }
}
