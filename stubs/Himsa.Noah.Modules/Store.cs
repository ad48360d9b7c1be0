// Stand-in for the Noah host's module API (Himsa.Noah.Modules): the Noah database is replaced
// by one plain XML file, the store.
//
// Location: the file named by the environment variable NOAH_STORE; without it, NoahStore.xml
// beside this assembly. A missing file is an empty store; it is created on the first write.
// Every call reads the file afresh and every change writes it at once, so a test or a person
// can seed or inspect it between calls.
//
// <NoahStore LaunchModule="11403396" LaunchAction="7" Print="false" Language="1033"
//            Patient="1" User="Anna Berg" ConnectResult="">
//   <Module Id="11403396" ManufacturerId="174" ManufacturerModuleId="132" Name="..." .../>
//   <Patient Id="1" FirstName="Ann" MiddleName="" LastName="Doe" BirthDate="1950-02-03" Gender="2">
//     <Session Id="2" CreateDate="2026-11-02T10:00:00">
//       <Action Id="3" Code="1" Format="500" FormatExt="0" ModuleId="11403265" Module="Audiometer"
//               Description="Audiogram" UserInitials="AB" CreateDate="2026-11-02T10:05:00">
//         <PublicData><HIMSAAudiometricStandard xmlns="...">...</HIMSAAudiometricStandard></PublicData>
//         <PrivateData>base64</PrivateData>
//       </Action>
//
// LaunchModule: present = the program was started by Noah (GetLaunchInfo.ModuleId); LaunchAction
// names the action Noah opens with. Patient / User: the patient and user selected in Noah.
// Language: Noah's language ID (1033 when absent). ConnectResult: a ConnectRes name that Connect
// returns instead of its own answer. Module: a registration (written by RegisterModule).
// PublicData holds either an XML element (taken as its UTF-8 text) or base64 text; the module
// API always writes base64. Dates are XML dates; Gender is 1 male, 2 female.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Himsa.Noah.Modules
{
    internal static class Store
    {
        internal static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("NOAH_STORE");
                if (String.IsNullOrEmpty(path))
                    path = Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location), "NoahStore.xml");
                return path;
            }
        }

        /// <summary>Reads the store afresh; returns its root element.</summary>
        internal static XElement Load()
        {
            string path = FilePath;
            XDocument doc = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("NoahStore"));
            return doc.Root;
        }

        /// <summary>Writes the document that holds the given element.</summary>
        internal static void Save(XElement any)
        {
            any.Document.Save(FilePath);
        }

        internal static int NextId(XElement root, string name)
        {
            return root.Descendants(name).Select(e => (int?)e.Attribute("Id") ?? 0).DefaultIfEmpty(0).Max() + 1;
        }

        internal static string Text(XElement e, string name)
        {
            return (string)e.Attribute(name) ?? String.Empty;
        }

        internal static byte[] ReadData(XElement e)
        {
            if (e == null)
                return null;
            XElement xml = e.Elements().FirstOrDefault();
            if (xml != null)
                return System.Text.Encoding.UTF8.GetBytes(xml.ToString(SaveOptions.DisableFormatting));
            return Convert.FromBase64String(e.Value.Trim());
        }

        internal static void WriteData(XElement action, string name, byte[] data)
        {
            action.Elements(name).Remove();
            if (data != null)
                action.Add(new XElement(name, Convert.ToBase64String(data)));
        }
    }
}
