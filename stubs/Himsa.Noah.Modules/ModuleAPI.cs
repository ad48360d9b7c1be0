// Stand-in for the Noah host's module API (Himsa.Noah.Modules): the module's connection to
// Noah, answered from the store file (see Store.cs).
using System;
using System.Linq;
using System.Xml.Linq;

namespace Himsa.Noah.Modules
{
    public enum ConnectRes
    {
        Success,
        NotConnected,
        NotRegistered,
        MultipleConnections,
        AutoConnectionNotReleased
    }

    /// <summary>Calls Noah makes into a connected module.</summary>
    public interface ICallbackHandler
    {
        bool AcceptToDisconnect();
        bool CanSwitchPatient();
    }

    public class LaunchInfo
    {
        /// <summary>Null unless Noah started the program.</summary>
        public int? ModuleId { get; internal set; }
        /// <summary>The action Noah opens the module with, or null.</summary>
        public Action Action { get; internal set; }
        public bool Print { get; internal set; }
    }

    public class User
    {
        public string Name { get; internal set; }
    }

    public enum NotificationType
    {
        AddAction = 1,
        PreviewPatient = 2,
        RemoveAction = 3,
        PurgeAction = 4,
        RestoreAction = 5,
        UpdateAction = 6,
        DialogShown = 7,
        DialogHid = 8,
        PreviewPatientCanceled = 9,
        PreviewPatientEnded = 10,
        AddSession = 11,
        RemoveSession = 12,
        Demographics = 13,
        FilterActivated = 14,
        FilterDeactivated = 15,
        PatientUnseleted = 16,
        LaunchViaIMC = 17,
        ActivePatient = 18,
        Disconnect = 25,
        Metadata = 28
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotificationType Notification { get; set; }
        public int ActionId { get; set; }
        public int SessionId { get; set; }
    }

    /// <summary>Noah's notifications to the module; the store has no other modules, so none are
    /// raised here.</summary>
    public class EventPublisher
    {
#pragma warning disable CS0067 // never raised: the store has no other modules to notify about
        public event EventHandler Notify;
#pragma warning restore CS0067
    }

    public class ModuleAPI
    {
        private int connectedModuleId;
        private readonly EventPublisher eventPublisher = new EventPublisher();

        public EventPublisher EventPublisher
        {
            get { return eventPublisher; }
        }

        public LaunchInfo GetLaunchInfo()
        {
            XElement root = Store.Load();
            LaunchInfo info = new LaunchInfo { ModuleId = (int?)root.Attribute("LaunchModule"), Print = (bool?)root.Attribute("Print") ?? false };
            int? actionId = (int?)root.Attribute("LaunchAction");
            if (info.ModuleId != null && actionId != null)
            {
                XElement action = root.Descendants("Action").FirstOrDefault(a => (int)a.Attribute("Id") == actionId);
                if (action != null)
                    info.Action = new Action(action);
            }
            return info;
        }

        /// <summary>
        /// Connects when the store holds a registration with this module ID. The callback handler
        /// is not called, as no other module asks to switch patient or disconnect; the two flags'
        /// meaning is not known from the callers and they are ignored.
        /// </summary>
        public ConnectRes Connect(int moduleId, ICallbackHandler handler, bool flag1, bool flag2)
        {
            XElement root = Store.Load();
            string forced = (string)root.Attribute("ConnectResult");
            if (!String.IsNullOrEmpty(forced))
                return (ConnectRes)Enum.Parse(typeof(ConnectRes), forced);
            if (!root.Elements("Module").Any(m => (int)m.Attribute("Id") == moduleId))
                return ConnectRes.NotRegistered;
            connectedModuleId = moduleId;
            return ConnectRes.Success;
        }

        public void Disconnect()
        {
            connectedModuleId = 0;
        }

        private XElement PatientElement(XElement root)
        {
            if (connectedModuleId == 0)
                return null;
            int? id = (int?)root.Attribute("Patient");
            return id == null ? null : root.Elements("Patient").FirstOrDefault(p => (int)p.Attribute("Id") == id);
        }

        public Patient CurrentPatient
        {
            get
            {
                XElement patient = PatientElement(Store.Load());
                return patient == null ? null : new Patient(patient, connectedModuleId);
            }
        }

        /// <summary>Today's session of the current patient; created when there is none yet.</summary>
        public Session CurrentSession
        {
            get
            {
                XElement root = Store.Load();
                XElement patient = PatientElement(root);
                if (patient == null)
                    return null;
                XElement session = patient.Elements("Session").LastOrDefault(s => ((DateTime)s.Attribute("CreateDate")).Date == DateTime.Today);
                if (session == null)
                {
                    session = new XElement("Session", new XAttribute("Id", Store.NextId(root, "Session")), new XAttribute("CreateDate", DateTime.Now));
                    patient.Add(session);
                    Store.Save(root);
                }
                return new Session(session, connectedModuleId);
            }
        }

        public User CurrentUser
        {
            get
            {
                string name = (string)Store.Load().Attribute("User");
                return (connectedModuleId == 0 || name == null) ? null : new User { Name = name };
            }
        }

        public int LanguageId
        {
            get { return (int?)Store.Load().Attribute("Language") ?? 1033; }
        }

        /// <summary>
        /// Selects a patient: the given one, or with null the first patient in the store (there is
        /// no patient dialog here). Without one, returns false with errorCode -1 (nothing chosen).
        /// </summary>
        public bool SetPatientByInfo(Patient info, out int errorCode)
        {
            errorCode = -1;
            if (connectedModuleId == 0)
                throw new InvalidOperationException("Not connected to Noah");
            XElement root = Store.Load();
            XElement patient = root.Elements("Patient").FirstOrDefault(p => info == null || (int)p.Attribute("Id") == info.Id);
            if (patient == null)
                return false;
            root.SetAttributeValue("Patient", (int)patient.Attribute("Id"));
            Store.Save(root);
            errorCode = 0;
            return true;
        }

        /// <summary>There is no Noah window here; only the connection is checked.</summary>
        public void StartNoahGUI()
        {
            if (connectedModuleId == 0)
                throw new InvalidOperationException("Not connected to Noah");
        }
    }
}
