// Stand-in for the Noah host's module API (Himsa.Noah.Modules): module registration, recorded as
// a Module element in the store file (see Store.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Himsa.Noah.Modules
{
    public class RegistrationData : IDisposable
    {
        public string ModuleName { get; set; }
        public string Version { get; set; }
        /// <summary>0 fitting, 1 measurement, 2 other.</summary>
        public int ModuleCategory { get; set; }
        public string ExePath { get; set; }
        public int ManufacturerId { get; set; }
        public int ManufacturerModuleId { get; set; }
        public string ButtonDLLPath { get; set; }
        public string HelpPath { get; set; }
        public string PrintHandler { get; set; }
        public bool Show { get; set; }
        public List<Registration.DataType> ActionMake { get; set; }
        public List<Registration.DataType> ActionShow { get; set; }
        public List<string> Protocols { get; set; }
        public List<Registration.ModuleAlias> ModuleAlias { get; set; }
        public string IMCServer { get; set; }
        public string UninstallCmd { get; set; }

        public void Dispose()
        {
        }
    }

    public class Registration : IDisposable
    {
        public class DataType
        {
            public int DataTypeCode { get; set; }
            public int DataFmtStd { get; set; }
        }

        public class ModuleAlias
        {
            public int ManufacturerId { get; set; }
            public int ModuleId { get; set; }
        }

        /// <summary>A module's ID in Noah: the manufacturer ID in the high 16 bits.</summary>
        private static int ModuleId(int manufacturerId, int manufacturerModuleId)
        {
            return (manufacturerId << 16) + manufacturerModuleId;
        }

        /// <summary>Records the module (replacing an earlier registration of it).</summary>
        public bool RegisterModule(RegistrationData data)
        {
            if (data.ManufacturerId <= 0 || data.ManufacturerModuleId <= 0 || String.IsNullOrEmpty(data.ModuleName))
                throw new ArgumentException("Module name, manufacturer ID and module ID are required");
            XElement root = Store.Load();
            int id = ModuleId(data.ManufacturerId, data.ManufacturerModuleId);
            root.Elements("Module").Where(m => (int)m.Attribute("Id") == id).Remove();
            root.AddFirst(new XElement("Module",
                new XAttribute("Id", id),
                new XAttribute("ManufacturerId", data.ManufacturerId),
                new XAttribute("ManufacturerModuleId", data.ManufacturerModuleId),
                new XAttribute("Name", data.ModuleName),
                new XAttribute("Version", data.Version ?? String.Empty),
                new XAttribute("Category", data.ModuleCategory),
                new XAttribute("ExePath", data.ExePath ?? String.Empty),
                new XAttribute("Show", data.Show),
                (data.ActionMake ?? new List<DataType>()).Select(t => new XElement("ActionMake", new XAttribute("Code", t.DataTypeCode), new XAttribute("Format", t.DataFmtStd))),
                (data.ActionShow ?? new List<DataType>()).Select(t => new XElement("ActionShow", new XAttribute("Code", t.DataTypeCode), new XAttribute("Format", t.DataFmtStd))),
                (data.ModuleAlias ?? new List<ModuleAlias>()).Select(a => new XElement("Alias", new XAttribute("ManufacturerId", a.ManufacturerId), new XAttribute("ModuleId", a.ModuleId)))));
            Store.Save(root);
            return true;
        }

        /// <summary>
        /// Removes the module's registration; moduleId may be the manufacturer's module ID or the
        /// full Noah module ID. Returns false when it was not registered.
        /// </summary>
        public bool UnRegisterModule(int manufacturerId, int moduleId)
        {
            XElement root = Store.Load();
            List<XElement> found = root.Elements("Module").Where(m => (int)m.Attribute("ManufacturerId") == manufacturerId
                && ((int)m.Attribute("ManufacturerModuleId") == moduleId || (int)m.Attribute("Id") == moduleId)).ToList();
            if (found.Count == 0)
                return false;
            found.ForEach(m => m.Remove());
            Store.Save(root);
            return true;
        }

        public void Dispose()
        {
        }
    }
}
