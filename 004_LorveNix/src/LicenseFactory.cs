/*
 * Turns a license object into XML with its Secured element encrypted by a symmetric key, and reads
 * licenses back from either that XML form or an older RSA-encrypted byte form. Building serializes
 * with DataContractSerializer, loads the result into an XmlDocument, and then swaps the Secured
 * element for an EncryptedData element. Reading checks a directory for license.xml first and uses
 * the legacy file only when that file is absent. The XML path decrypts in place before
 * deserializing, while the legacy path rebuilds a contract from a grant date and one MAC address.
 * The writer and the reader must use the same symmetric key and matching RSA key XML.
 */
#region Using Directives

using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Runtime.Serialization;

#endregion

namespace LorveNix
{
    public static class LicenseFactory
    {
        /// <summary>
        /// Returns the document without saving it. The stream is rewound to 0 before Load, because
        /// otherwise Load would start at the end of the written data and find nothing.
        /// </summary>
        public static XmlDocument BuildLicenseXML(LicenseContract xmlLicense, byte[] symmetricKey)
        {
            MemoryStream xmlWriter = new MemoryStream();
            DataContractSerializer ser = new DataContractSerializer(typeof(LicenseContract));
            ser.WriteObject(xmlWriter, xmlLicense);

            XmlDocument doc = new XmlDocument();
            xmlWriter.Position = 0;
            doc.Load(xmlWriter);

            // Encrypt the "Secured" element.
            SymmetricAlgorithm symCrypt = new RijndaelManaged();
            // The key length sets the key size. EncryptData stores the generated IV alongside the
            // ciphertext, so only the key has to be shared with the reader.
            symCrypt.Key = symmetricKey;
            EncryptSecuredSection(doc, symCrypt);

            return doc;
        }

        /// <summary>
        /// Uses only the grant date and the first listed computer's MAC address, so the end date,
        /// licensee and permissions are not carried in this form. Returns null when there is no
        /// computer or its MAC is null, so callers must check.
        /// </summary>
        public static byte[] BuildLegacyLicense(LicenseContract license, string RSAXML)
        {
            byte[] legacyData = null;

            if (license.Secured.Computers != null && 
                license.Secured.Computers.Length > 0 &&
                license.Secured.Computers[0].MACAddr != null )
            {
                legacyData = EncryptLegacyLicense(license.Secured.LicenseGrantDate, 
                                                  license.Secured.Computers[0].MACAddr,
                                                  RSAXML);
            }
            
            return legacyData;
        }

        #region Crypto Methods

        /// <summary>
        /// The message is the grant date in the current culture's short date format, a comma, then
        /// the MAC, encoded as UTF-16. PKCS#1 v1.5 padding (the false argument) caps the input at
        /// key bytes minus 11. For example, a 1024-bit key allows 117 bytes, which is about 58
        /// characters.
        /// </summary>
        private static byte[] EncryptLegacyLicense(DateTime grantDate, string macAddress, string RSAXML)
        {
            byte[] bytes = null;

            UnicodeEncoding bytEncode = new UnicodeEncoding();

            string strMessage = grantDate.ToShortDateString() + "," + macAddress;

            RSACryptoServiceProvider crypt = new RSACryptoServiceProvider();
            // Keeps the imported key out of the machine's key container.
            crypt.PersistKeyInCsp = false;       
            crypt.FromXmlString(RSAXML);

            byte[] dataToEncrypt = bytEncode.GetBytes(strMessage);

             try
            {
                bytes = crypt.Encrypt(dataToEncrypt, false);
            }
            catch (CryptographicException caughtEx)
            {                
                throw caughtEx;
            }

            return bytes;
        }
                
        /// <summary>
        /// Handles only the first element named Secured. The false argument encrypts the whole
        /// element, tags included, rather than just its content, and that element is replaced in
        /// the caller's document by an EncryptedData element of type Element.
        /// </summary>
        private static void EncryptSecuredSection(XmlDocument xmlDoc, SymmetricAlgorithm key)
        {            
            XmlElement elementToEncrypt = xmlDoc.GetElementsByTagName("Secured")[0] as XmlElement;
                        
            // Create an EncryptedXml object.
            EncryptedXml exml = new EncryptedXml();

            // Encrypt the element.
            byte[] encryptedElement = exml.EncryptData(elementToEncrypt, key, false);

            // Create an EncryptedData object and populate it.
            EncryptedData ed = new EncryptedData();
            ed.Type = EncryptedXml.XmlEncElementUrl;

            // Specify the encryption method.
            string encryptionMethod = EncryptedXml.XmlEncAES256Url;
            ed.EncryptionMethod = new EncryptionMethod(encryptionMethod);

            // Add the encrypted element data to the 
            // EncryptedData object.
            ed.CipherData.CipherValue = encryptedElement;

            // Replace the element in the EncryptedXml object
            // with the EncryptedData element.
            EncryptedXml.ReplaceElement(elementToEncrypt, ed, false);
        }
        
        /// <summary>
        /// Reverses EncryptSecuredSection. It reads the first EncryptedData element, decrypts it
        /// with the same key, and ReplaceData parses the plaintext back into an element in its
        /// place, changing the caller's document.
        /// </summary>
        private static void DecryptSecuredSection(XmlDocument xmlDoc, SymmetricAlgorithm key)
        {
            if (xmlDoc == null)
                throw new ArgumentException("xmlDoc");
            if (key == null)
                throw new ArgumentNullException("key");

            // Find the EncryptedData element in the XmlDocument.
            XmlElement encryptedElement = xmlDoc.GetElementsByTagName("EncryptedData")[0] as XmlElement; 
            
            // If the EncryptedData element was not found, throw an exception.
            if ( encryptedElement == null )
                throw new XmlException("The EncryptedData element was not found.");

            // Create an EncryptedData object and populate it.
            EncryptedData edElement = new EncryptedData();
            edElement.LoadXml(encryptedElement);

            // Create an EncryptedXml object.
            EncryptedXml exml = new EncryptedXml();
                       
            // Decrypt the element using the symmetric key.
            byte[] rgbOutput = exml.DecryptData(edElement, key);

            // Replace the encryptedData element with the plaintext XML element.
            exml.ReplaceData(encryptedElement, rgbOutput);
           
        }

        #endregion

        #region Read Licenses

        /// <summary>
        /// Returns null when neither file exists in the directory, and license.xml wins when both
        /// exist. Decryption or parse failures propagate as exceptions rather than null.
        /// </summary>
        public static LicenseContract ReadLicense(string searchDirectory, byte[] symmetricKey, string RSAXML)
        {
            LicenseContract retval = null;                       

            // Load from the licensefilename directly
            string LicenseFileName = Path.Combine(searchDirectory, "license.xml");
            if (File.Exists(LicenseFileName))
            {
                XmlDocument document = new XmlDocument();
                // Stops Load from fetching external resources such as DTDs referenced by the file.
                document.XmlResolver = null;
                document.Load(LicenseFileName);
                retval = ReadLicenseXML(document, symmetricKey);                
            }
            else
            {
                LicenseFileName = Path.Combine(searchDirectory, "license.");
                if (File.Exists(LicenseFileName))
                {
                    byte[] encryptedData = File.ReadAllBytes(LicenseFileName);
                    retval = ReadLegacyLicense(encryptedData, RSAXML);
                }                
            }
            
            return retval;
        }

        #region Private Read Helpers

        /// <summary>
        /// Decrypts in place, then round-trips the document through a stream for the serializer.
        /// The rewind to 0 is needed for the same reason as in BuildLicenseXML.
        /// </summary>
        private static LicenseContract ReadLicenseXML(XmlDocument xmlDoc, byte[] symmetricKey)
        {
            MemoryStream xmlWriter = new MemoryStream();
            DataContractSerializer ser = new DataContractSerializer(typeof(LicenseContract));

            SymmetricAlgorithm symCrypt = new RijndaelManaged();
            symCrypt.Key = symmetricKey;
            DecryptSecuredSection(xmlDoc, symCrypt);

            xmlDoc.Save(xmlWriter);
            xmlWriter.Position = 0;

            LicenseContract license = (LicenseContract)ser.ReadObject(xmlWriter);

            return license;
        }

        /// <summary>
        /// Decryption needs the private key in RSAXML. Only a message of at least 10 bytes and 10
        /// characters that splits on commas into exactly two parts is accepted, and any other shape
        /// returns null. For example, a 10-character date, a comma and a 17-character MAC give 28
        /// characters in two parts, while a MAC containing a comma gives three parts and is
        /// rejected.
        /// </summary>
        private static LicenseContract ReadLegacyLicense(byte[] encryptedData, string RSAXML)
        {
            LicenseContract license = null;
                   
            RSACryptoServiceProvider crypt = new RSACryptoServiceProvider();
            crypt.PersistKeyInCsp = false;
            crypt.FromXmlString(RSAXML);

            byte[] dataBytes = crypt.Decrypt(encryptedData, false);

            if (dataBytes.Length < 10)
                return null;

            UnicodeEncoding bytEncode = new UnicodeEncoding();
            string strRawText = bytEncode.GetString(dataBytes);
            if (strRawText.Length < 10)
                return null;

            string[] strSplit = strRawText.Split(new char[] { ',' });
            if (strSplit.Length != 2)
                return null;

            license = new LicenseContract();

            // DateTime.Parse uses the current culture, so it reads the text written by
            // ToShortDateString reliably only when both sides share date settings. An unparsable
            // date throws instead of returning null.
            license.Secured.LicenseGrantDate = DateTime.Parse(strSplit[0].Trim());

            // The legacy form carries no end date, so it is fixed at 730 days after the grant
            // date.
            license.Secured.LicenseEndDate = license.Secured.LicenseGrantDate.AddDays(730);

            // The MAC part is kept untrimmed, unlike the date part.
            license.Secured.Computers = new Computer[] { new Computer(strSplit[1]) };

            return license;
        }
        #endregion

        #endregion
    }
}
