/*
 * Says whether a Bluetooth radio is present and holds the one NOAHlink device object. On Mono the
 * answer comes from the bench file; elsewhere the Windows Bluetooth API is asked for a first
 * radio, and the handles it returns are closed before answering.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIBELIO.Connections
{
    /// <summary>
    /// The Bluetooth devices (Program.BluetoothDevices): the NOAHlink.
    /// </summary>
    public class Bluetooth
    {
        public NoahLinkDevice NoahLink { get; private set; }

        public Bluetooth()
        {
            NoahLink = new NoahLinkDevice();
        }

        /// <summary>
        /// A Bluetooth radio is present. Mono has no Bluetooth API here: the bench file says
        /// ("bluetooth", by default as "noahlink").
        /// </summary>
        public static bool RadioConnected
        {
            get
            {
                if (BenchFile.OnMono)
                {
                    // An absent or empty "bluetooth" key falls back to "noahlink", which falls
                    // back to false.
                    return BenchFile.GetBool("bluetooth", BenchFile.GetBool("noahlink", false));
                }
                return FindRadio();
            }
        }

        #region Windows Bluetooth API

        [StructLayout(LayoutKind.Sequential)]
        private struct BLUETOOTH_FIND_RADIO_PARAMS
        {
            public int dwSize;
        }

        [DllImport("bthprops.cpl", SetLastError = true)]
        private static extern IntPtr BluetoothFindFirstRadio(ref BLUETOOTH_FIND_RADIO_PARAMS pbtfrp, out IntPtr phRadio);

        [DllImport("bthprops.cpl", SetLastError = true)]
        private static extern bool BluetoothFindRadioClose(IntPtr hFind);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        private static bool FindRadio()
        {
            try
            {
                BLUETOOTH_FIND_RADIO_PARAMS findParams = new BLUETOOTH_FIND_RADIO_PARAMS();
                // The API reads dwSize as the size of the structure, so it must be set before the
                // call.
                findParams.dwSize = Marshal.SizeOf(typeof(BLUETOOTH_FIND_RADIO_PARAMS));
                IntPtr radio;
                IntPtr find = BluetoothFindFirstRadio(ref findParams, out radio);
                // A zero find handle means no radio was found, and the radio handle is not used.
                if (find == IntPtr.Zero)
                {
                    return false;
                }
                // Both handles are released on every successful check, so repeated polling does
                // not leak handles.
                CloseHandle(radio);
                BluetoothFindRadioClose(find);
                return true;
            }
            catch (Exception)
            {
                // No Bluetooth stack installed
                return false;
            }
        }

        #endregion Windows Bluetooth API
    }
}
