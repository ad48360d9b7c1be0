using System;

namespace PRIBELIO.Connections
{
    /// <summary>
    /// A known USB device, found by its vendor and product id. Available and Connected are the
    /// same for USB devices.
    /// </summary>
    public class USBDevice : BasicDevice
    {
        public delegate void OldDriverEventHandler(object sender, OldDriverEventArgs e);

        public class OldDriverEventArgs : EventArgs
        {
            public OldDriverEventArgs(USBDevice device)
            {
                Device = device;
            }

            public USBDevice Device { get; private set; }
        }

        /// <summary>
        /// Raised when the device connects with a driver below MinimumDriver.
        /// </summary>
        public event OldDriverEventHandler OldDriverVersion;

        public USBDeviceType Type { get; private set; }
        public ushort VendorId { get; private set; }
        public ushort ProductId { get; private set; }
        public Version MinimumDriver { get; private set; }
        /// <summary>
        /// Driver version of the connected device; null while it is not connected.
        /// </summary>
        public Version Driver { get; private set; }

        public bool Connected
        {
            get { return Available; }
        }

        public USBDevice(USBDeviceType type, string friendlyName, ushort vendorId, ushort productId, Version minimumDriver)
        {
            Type = type;
            FriendlyName = friendlyName;
            VendorId = vendorId;
            ProductId = productId;
            MinimumDriver = minimumDriver;
        }

        /// <summary>
        /// Takes the result of an enumeration; true when the device has just connected with a
        /// driver below the minimum (the old-driver warning is given once, when it connects).
        /// </summary>
        internal bool Update(bool connected, Version driver)
        {
            bool newlyConnected = connected && !Available;
            Driver = connected ? driver : null;
            Available = connected;
            return newlyConnected && driver != null && driver < MinimumDriver;
        }

        internal void RaiseOldDriverVersion()
        {
            OldDriverEventHandler handler = OldDriverVersion;
            if (handler != null)
            {
                handler(this, new OldDriverEventArgs(this));
            }
        }
    }
}
