/*
 * Defines the data-contract shape of a license: a public part with version and licensee name, and
 * a nested section holding grant and end dates, licensee, bound computers and permitted product
 * groups. The serializer writes members in their Order values. Other code finds the nested section
 * by the element name Secured, which comes from the property name, so renaming that property
 * changes what gets encrypted.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;

#endregion

namespace LorveNix
{
    #region Licensing Primitives

    [DataContract(Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class LicenseContract
    {
        /// <summary>
        /// Creates the nested section up front so LicenseExpiration and callers that fill Secured
        /// fields can dereference it without a null check.
        /// </summary>
        public LicenseContract()
        {
            Secured = new EncryptedSection();
        }        

        [DataMember(Order = 0)]
        public Version Version { get; set; }

        [DataMember(Order = 1)]
        public string LicenseeName { get; set; }

        /// <summary>
        /// Derived from Secured.LicenseEndDate in the current culture's short date pattern. The
        /// empty private setter gives the serializer something to call on read, which discards the
        /// value, so the end date inside Secured is what counts.
        /// </summary>
        [DataMember(Order = 2)]
        public string LicenseExpiration 
        {
            get { return Secured.LicenseEndDate.ToString("d"); }
            private set { ; }
        }

        [DataMember(Order = 3)]
        public EncryptedSection Secured { get; set; }
        
        /// <summary>
        /// Returns null, not an empty array, when any link from Secured down to the group array is
        /// missing, so callers must handle null.
        /// </summary>
        public string[] AllGroups
        {
            get 
            { 
                if (Secured == null || Secured.Permissions == null || 
                    Secured.Permissions.ProductGroups == null || Secured.Permissions.ProductGroups.Group == null)
                {
                    return null;
                }
                return Secured.Permissions.ProductGroups.Group; 
            }
        }
    }

    #region Private Containers used for XML Serialization

    [DataContract]
    public class EncryptedSection
    {
        [DataMember(Order = 0)]
        public DateTime LicenseGrantDate { get; set; }
        
        [DataMember(Order = 1)]
        public DateTime LicenseEndDate { get; set; }

        [DataMember(Order = 2)]
        public Licensee Licensee { get; set; }

        [DataMember(Order = 3)]
        public Computer[] Computers { get; set; }

        [DataMember(Order = 4)]
        public Permissions Permissions { get; set; }
    }

    [DataContract]
    public class Licensee
    {
        [DataMember(Order = 0)]
        public string Type { get; set; }

        [DataMember(Order = 1)]
        public int ID { get; set; }
    }

    [DataContract]
    public class Computer
    {
        /// <summary>
        /// The serializer creates instances without running constructors, so this constructor only
        /// matters when code builds a computer entry directly.
        /// </summary>
        public Computer(string macAddr) 
        {
            MACAddr = macAddr;
        }

        [DataMember]
        public string MACAddr { get; set; }
    }

    [DataContract]
    public class Permissions
    {
        [DataMember]
        public ProductGroups ProductGroups { get; set; }
    }

    [DataContract]
    public class ProductGroups
    {        
        [DataMember]
        public string[] Group { get; set; }
    }

    #endregion

    #endregion
}
