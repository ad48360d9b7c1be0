using System;
using WeldeTec;

namespace PRIBELIO.Connections
{
    /// <summary>
    /// The NOAHlink Bluetooth programmer. The View copies the driver's state in (ZHCOMMIF's
    /// NoahLinkConnectionChanged); each change raises ConnectionChanged.
    /// </summary>
    public class NoahLinkDevice : BasicDevice
    {
        private bool connected;
        private bool loggedIn;

        public event EventHandler ConnectionChanged;

        public NoahLinkDevice()
        {
            FriendlyName = "NOAHlink";
        }

        public bool Connected
        {
            get { return connected; }
            set
            {
                if (connected != value)
                {
                    connected = value;
                    OnAvailableChanged();
                }
            }
        }

        public bool LoggedIn
        {
            get { return loggedIn; }
            set
            {
                if (loggedIn != value)
                {
                    loggedIn = value;
                    OnAvailableChanged();
                }
            }
        }

        /// <summary>
        /// Starts a search in the background; ZHCOMMIF reports its start, end and result.
        /// </summary>
        public void Rescan()
        {
            ZH.zSearchForNoahLinkDevice(false);
        }

        /// <summary>
        /// Logs out of the NOAHlink. With clearState the device then counts as gone, whatever the
        /// driver reported (it reports nothing when it held no connection).
        /// </summary>
        public void Disconnect(bool clearState)
        {
            ZH.zLogoutProgrammer(ProgType.NoahLink);
            if (clearState)
            {
                LoggedIn = false;
                Connected = false;
                Available = false;
            }
        }

        protected override void OnAvailableChanged()
        {
            EventHandler handler = ConnectionChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
