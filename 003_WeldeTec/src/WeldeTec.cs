using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using Himsa.NOAHlink.Interop.HI_I2C2;
using Himsa.NOAHlink.Interop.NOAHlinkdrv;

namespace WeldeTec
{
    /// <summary>
    /// One device command: its name, header words, the sections it sends and the sections it reads
    /// back, and the firmware versions that accept it.
    /// </summary>
    class cmdRecord
    {
        public string command;
        public int[] header;
        public List <uint> supportingFWVersions;
        public cmdSection[] outSections;
        public cmdSection[] inSections;

        public cmdRecord(string cmd, int[] hdr, cmdSection[] outS, cmdSection[] inS)
        {
            this.command = cmd;
            this.header = hdr;
            this.outSections = outS;
            this.inSections = inS;

            // With no list given, the command counts as supported on these eight firmware
            // versions; the list is built fresh for each record, so changing one record's list
            // leaves the others alone.
            this.supportingFWVersions = new List<uint>() { 2532u, 2800u, 
                3120u, 3550u, 3675u, 3710u, 
                3800u, 4200u };
        }

        /// <summary>
        /// The given versions replace the default list completely. Passing an empty array gives a
        /// command that matches no firmware, and passing null throws at sFW.Length.
        /// </summary>
        public cmdRecord(string cmd, int[] hdr, cmdSection[] outS, cmdSection[] inS, uint[] sFW)
        {
            this.command = cmd;
            this.header = hdr;
            this.outSections = outS;
            this.inSections = inS;
            // The versions are copied into a new list, so later changes to the caller's array do
            // not reach this record.
            this.supportingFWVersions = new List<uint>();
            for (int i = 0; i < sFW.Length; i++)
            {
                this.supportingFWVersions.Add(sFW[i]);
            }
        }
    }

    /// <summary>
    /// One named field of a command's data, with a format code and a length used when building or
    /// reading that command.
    /// </summary>
    class cmdSection
    {
        public string name;
        public int format;
        public int length;

        public cmdSection(string n, int f, int l)
        {
            this.name = n;
            this.format = f;
            this.length = l;
        }
    }

    /// <summary>
    /// Holds the fields read back from a device status query; every field keeps its default value
    /// until a caller sets it.
    /// </summary>
    class DevStatus
    {
        public int type;
        public int level;
        public int length;
        public int icCode;
        public bool crcGood;
        public bool preambleGood;
        public bool crcEn;
        public bool mdspBit;
        public int idWord;
        public bool GC5055_Error;

        public DevStatus()
        {
        }
    }


    public class ZHEx
    {
        #region Exceptions
        /// <summary>
        /// Occurs when the product being programmed is not supported by the library.
        /// </summary>
        public class UnsupportedProductException : Exception
        {
            public UnsupportedProductException(string message)
                : base(message) { }
            public UnsupportedProductException(string message, Exception inner)
                : base(message, inner) { }
        }

        /// <summary>
        /// The hearing aid doesn't appear to be connected.
        /// </summary>
        public class HearingAidNotDetectedException : Exception
        {
            public HearingAidNotDetectedException(string message)
                : base(message) { }
            public HearingAidNotDetectedException(string message, Exception inner)
                : base(message, inner) { }
        }
 
        /// <summary>
        /// Occurs when I2C-related reading/writing operation returns unexpected error.
        /// </summary>
        public class ProgrammerBoxException : Exception
        {
            public ProgrammerBoxException(string message)
                : base(message) { }
            public ProgrammerBoxException(string message, Exception inner)
                : base(message, inner) { }
        }

        /// <summary>
        /// Occurs when there is a specific timing-related execution error.
        /// </summary>
        public class TimingException : Exception
        {
            public TimingException(string message)
                : base(message) { }
            public TimingException(string message, Exception inner)
                : base(message, inner) { }
        }

        #region Noah link exceptions
        /// <summary>
        /// Occurs when a NOAH link device is not recognized or a general NOAH link error.
        /// </summary>
        public class NoahLinkException : Exception
        {
            public NoahLinkException(string message)
                : base(message) { }
            public NoahLinkException(string message, Exception inner)
                : base(message, inner) { }
        }

        /// <summary>
        /// Occurs when an error is identified opening or maintaining a communication channel
        /// with the NOAH link device (basically mimicing the NOAH link toolkit)
        /// </summary>
        public class NoahLinkChannelException : Exception
        {
            /// <summary>
            /// Unlike the other exceptions here, this one can only be created with an inner
            /// exception, so the underlying cause is always kept with it.
            /// </summary>
            public NoahLinkChannelException(string message, Exception inner)
                : base(message, inner) { }
        }
        #endregion
        #endregion
    }
}
