// Stand-in for the Noah host's module API (Himsa.Noah.Modules): patients, sessions and actions,
// kept as elements of the store file (see Store.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Himsa.Noah.Modules
{
    public class Patient
    {
        private readonly XElement element;
        private readonly int moduleId;

        internal Patient(XElement element, int moduleId)
        {
            this.element = element;
            this.moduleId = moduleId;
            Id = (int)element.Attribute("Id");
            FirstName = Store.Text(element, "FirstName");
            MiddleName = Store.Text(element, "MiddleName");
            LastName = Store.Text(element, "LastName");
            BirthDate = (DateTime?)element.Attribute("BirthDate") ?? DateTime.MinValue;
            Gender = (short?)(int?)element.Attribute("Gender") ?? 0;
        }

        public int Id { get; private set; }
        public string FirstName { get; private set; }
        public string MiddleName { get; private set; }
        public string LastName { get; private set; }
        public DateTime BirthDate { get; private set; }
        /// <summary>1 male, 2 female, 0 unknown.</summary>
        public short Gender { get; private set; }

        public IEnumerable<Session> Sessions
        {
            get { return element.Elements("Session").Select(s => new Session(s, moduleId)).ToList(); }
        }
    }

    public class Session
    {
        internal Session(XElement element, int moduleId)
        {
            Id = (int)element.Attribute("Id");
            CreateDate = (DateTime)element.Attribute("CreateDate");
            Actions = new ActionCollection(element, moduleId);
        }

        public int Id { get; private set; }
        public DateTime CreateDate { get; private set; }
        public ActionCollection Actions { get; private set; }
    }

    public class ActionCollection : IEnumerable<Action>
    {
        private readonly XElement session;
        private readonly int moduleId;

        internal ActionCollection(XElement session, int moduleId)
        {
            this.session = session;
            this.moduleId = moduleId;
        }

        private List<Action> Items
        {
            get { return session.Elements("Action").Select(a => new Action(a)).ToList(); }
        }

        public int Count
        {
            get { return session.Elements("Action").Count(); }
        }

        public Action this[int index]
        {
            get { return Items[index]; }
        }

        /// <summary>
        /// Stores the action in the session, stamped with the connected module, its name, the
        /// user's initials and the time; returns the new action ID.
        /// </summary>
        public int Add(Action action)
        {
            if (moduleId == 0)
                throw new InvalidOperationException("Not connected to Noah");
            if (action.DataType == null)
                throw new ArgumentException("The action has no data type");
            XElement root = session.Document.Root;
            XElement module = root.Elements("Module").FirstOrDefault(m => (int)m.Attribute("Id") == moduleId);
            string user = (string)root.Attribute("User") ?? String.Empty;
            DateTime now = DateTime.Now;
            XElement element = new XElement("Action",
                new XAttribute("Id", Store.NextId(root, "Action")),
                new XAttribute("ModuleId", moduleId),
                new XAttribute("Module", module == null ? String.Empty : Store.Text(module, "Name")),
                new XAttribute("UserInitials", new string(user.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(w => w[0]).ToArray())),
                new XAttribute("CreateDate", now));
            Action.Write(element, action, now);
            session.Add(element);
            Store.Save(session);
            return (int)element.Attribute("Id");
        }

        public IEnumerator<Action> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class DataType
    {
        /// <summary>1 audiogram, 129/130 L/R selection, 131/132 L/R fitting, 256 journal.</summary>
        public short Code { get; set; }
        /// <summary>500 and 502 are XML formats.</summary>
        public short Format { get; set; }
        public short FormatExt { get; set; }
    }

    public class ModuleInfo
    {
        public string Name { get; internal set; }
    }

    /// <summary>
    /// A Noah action. A new one is detached until Session.Actions.Add stores it; one read from a
    /// session writes its data changes and updates straight to the store.
    /// </summary>
    public class Action
    {
        private XElement element;
        private byte[] publicData;
        private byte[] privateData;

        public Action()
        {
        }

        internal Action(XElement element)
        {
            this.element = element;
            Id = (int)element.Attribute("Id");
            DataType = new DataType { Code = (short)(int)element.Attribute("Code"), Format = (short)((int?)element.Attribute("Format") ?? 0), FormatExt = (short)((int?)element.Attribute("FormatExt") ?? 0) };
            Description = Store.Text(element, "Description");
            ModuleId = (int?)element.Attribute("ModuleId") ?? 0;
            Module = new ModuleInfo { Name = Store.Text(element, "Module") };
            UserInitials = Store.Text(element, "UserInitials");
            CreateDate = (DateTime)element.Attribute("CreateDate");
            LastModifiedDate = (DateTime?)element.Attribute("LastModifiedDate") ?? CreateDate;
            ActionGroup = (DateTime?)element.Attribute("ActionGroup") ?? CreateDate;
            publicData = Store.ReadData(element.Element("PublicData"));
            privateData = Store.ReadData(element.Element("PrivateData"));
        }

        public int Id { get; set; }
        public DataType DataType { get; set; }
        public string Description { get; set; }
        public DateTime ActionGroup { get; set; }
        public DateTime CreateDate { get; private set; }
        public DateTime LastModifiedDate { get; private set; }
        public int ModuleId { get; private set; }
        public ModuleInfo Module { get; private set; }
        public string UserInitials { get; private set; }

        public byte[] GetPublicData()
        {
            return publicData;
        }

        public void SetPublicData(byte[] data)
        {
            publicData = data;
            Persist();
        }

        public byte[] GetPrivateData()
        {
            return privateData;
        }

        public void SetPrivateData(byte[] data)
        {
            privateData = data;
            Persist();
        }

        /// <summary>Throws FormatException when the data type is missing or XML-format public
        /// data is not XML.</summary>
        public void ValidateData()
        {
            if (DataType == null)
                throw new FormatException("The action has no data type");
            if ((DataType.Format == 500 || DataType.Format == 502) && !IsXml(publicData))
                throw new FormatException("The public data is not XML");
        }

        /// <summary>
        /// Returns a copy in the given format. Only data that already is XML can be carried over;
        /// otherwise the copy has no public data.
        /// </summary>
        public Action ConvertData(int format)
        {
            Action copy = Copy();
            copy.DataType.Format = (short)format;
            if (!IsXml(publicData))
                copy.publicData = null;
            return copy;
        }

        /// <summary>A detached copy with the same data, dates and module.</summary>
        public Action Copy()
        {
            Action copy = (Action)MemberwiseClone();
            copy.element = null;
            if (DataType != null)
                copy.DataType = new DataType { Code = DataType.Code, Format = DataType.Format, FormatExt = DataType.FormatExt };
            return copy;
        }

        /// <summary>Replaces this stored action's type, description, group and data with those of
        /// the given action.</summary>
        public bool Update(Action source)
        {
            if (element == null)
                return false;
            DataType = source.DataType;
            Description = source.Description;
            ActionGroup = source.ActionGroup;
            publicData = source.publicData;
            privateData = source.privateData;
            Persist();
            return true;
        }

        private void Persist()
        {
            if (element == null)
                return;
            LastModifiedDate = DateTime.Now;
            Write(element, this, LastModifiedDate);
            Store.Save(element);
        }

        internal static void Write(XElement element, Action action, DateTime modified)
        {
            element.SetAttributeValue("Code", action.DataType.Code);
            element.SetAttributeValue("Format", action.DataType.Format);
            element.SetAttributeValue("FormatExt", action.DataType.FormatExt);
            element.SetAttributeValue("Description", action.Description ?? String.Empty);
            element.SetAttributeValue("LastModifiedDate", modified);
            element.SetAttributeValue("ActionGroup", action.ActionGroup == default(DateTime) ? modified : action.ActionGroup);
            Store.WriteData(element, "PublicData", action.publicData);
            Store.WriteData(element, "PrivateData", action.privateData);
        }

        private static bool IsXml(byte[] data)
        {
            if (data == null || data.Length == 0)
                return false;
            try
            {
                using (XmlReader reader = XmlReader.Create(new System.IO.MemoryStream(data)))
                    while (reader.Read()) { }
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }
    }
}
