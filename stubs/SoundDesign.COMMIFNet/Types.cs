// Stand-in for the Sound Design COMMIF SDK (SoundDesign.COMMIFNet): the enums and the exception
// that WeldeTec uses. Synonyms used by different parts of WeldeTec share one value.
using System;

namespace SoundDesign.COMMIFNet
{
    /// <summary>Side of the programmer box; the value is the ear index 0/1.</summary>
    public enum EarType
    {
        EAR_LEFT = 0,
        Left = EAR_LEFT,
        EAR_RIGHT = 1,
        Right = EAR_RIGHT
    }

    /// <summary>DSP chip inside the hearing aid.</summary>
    public enum ChipType
    {
        CT_UNKNOWN = 0,
        UNKNOWN = CT_UNKNOWN,
        Unknown = CT_UNKNOWN,
        CT_VOYAGEUR_REV_1_OR_2 = 1,
        Voyageur = CT_VOYAGEUR_REV_1_OR_2,
        cipv2 = CT_VOYAGEUR_REV_1_OR_2,
        CT_WOLVERINE = 2,
        CHIP_WOLVERINE = CT_WOLVERINE,
        Wolverine = CT_WOLVERINE
    }

    /// <summary>Programmer box. COMM_USB is the NOAHlink.</summary>
    public enum ProgrammerType
    {
        COMM_IR = 1,
        COMM_DSP = 3,
        COMM_USB = 4,
        NOAHLink = COMM_USB
    }

    /// <summary>Raised by the programmer when a device does not answer as expected.</summary>
    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message) { }
        public DeviceException(string message, Exception inner) : base(message, inner) { }
    }
}
