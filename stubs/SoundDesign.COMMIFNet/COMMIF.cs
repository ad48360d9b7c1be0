// Stand-in for the Sound Design COMMIF programmer-box API (class COMMIF in SoundDesign.COMMIFNet).
// The boxes are simulated: the DSP box speaks I2C and SDA, the HiPro speaks SDA only. Which boxes
// are attached comes from the bench file (Bench); the aids behind them are SimAid objects.
using System;

namespace SoundDesign.COMMIFNet
{
    public class COMMIF
    {
        private static COMMIF instance;
        private ProgrammerType selected = ProgrammerType.COMM_DSP;
        private bool open;
        private byte i2cAddress;
        private int i2cTimeout = 1000;   // the simulated aids answer at once, so it never runs out
        private EarType side = EarType.EAR_LEFT;

        /// <summary>The shared instance of the SDK.</summary>
        public static COMMIF CurrentInstance
        {
            get { return instance ?? (instance = new COMMIF()); }
        }

        public void SelectProgrammer(ProgrammerType theProgrammer)
        {
            if (open) Close();
            selected = theProgrammer;
        }

        public void Open()
        {
            Bench.Reload();
            string key = selected == ProgrammerType.COMM_DSP ? "programmer.dsp" : selected == ProgrammerType.COMM_IR ? "programmer.hipro" : "noahlink";
            if (!Bench.GetBool(key, false))
                throw new DeviceException("The " + Name + " programmer was not found");
            open = true;
        }

        public void Close()
        {
            open = false;
        }

        private string Name
        {
            get { return selected == ProgrammerType.COMM_DSP ? "DSP" : selected == ProgrammerType.COMM_IR ? "HI-PRO" : "USB"; }
        }

        /// <summary>Only the DSP box has an I2C master.</summary>
        public bool IsI2CSupported
        {
            get { return open && selected == ProgrammerType.COMM_DSP; }
        }

        public bool IsSDASupported
        {
            get { return open && selected != ProgrammerType.COMM_USB; }
        }

        /// <summary>Hardware version of the DSP box as set on the bench.</summary>
        public int GU_GetDSPProgrammerVersion
        {
            get { return Bench.GetInt("programmer.dsp.version", 3); }
        }

        public void SetI2CDevAddr(byte address)
        {
            CheckOpen();
            i2cAddress = address;
        }

        public void SetI2CTimeout(int timeoutInMs)
        {
            CheckOpen();
            i2cTimeout = timeoutInMs;
        }

        public void SetSideAndCheckConnection(EarType ear)
        {
            Aid(ear);
            side = ear;
        }

        /// <summary>Measures the SDA bit time of the aid in microseconds.</summary>
        public double TimingSDA(EarType ear)
        {
            return Aid(ear).SdaBitTime;
        }

        public ChipType WhichChip(EarType ear)
        {
            return Aid(ear).Chip;
        }

        public byte[] ReadI2C(EarType ear, int nBytes)
        {
            return I2CAid(ear).I2CRead(nBytes);
        }

        public void WriteI2C(EarType ear, byte[] data, int nBytes)
        {
            I2CAid(ear).I2CWrite(data, nBytes);
        }

        /// <summary>Sends preambleBits + data bits and returns what the aid drove back: the
        /// 3-byte status preamble and the payload.</summary>
        public byte[] ReadSDA(EarType ear, byte[] outData, int preambleBits, int totalBits)
        {
            if (!IsSDASupported) throw new DeviceException("SDA is not supported by the " + Name + " programmer");
            return Aid(ear).SdaTransfer(outData, preambleBits, totalBits);
        }

        public byte[] WriteSDA(EarType ear, byte[] outData, int preambleBits, int totalBits)
        {
            if (!IsSDASupported) throw new DeviceException("SDA is not supported by the " + Name + " programmer");
            return Aid(ear).SdaTransfer(outData, preambleBits, totalBits);
        }

        private void CheckOpen()
        {
            if (!open) throw new DeviceException("The programmer is not open");
        }

        private SimAid Aid(EarType ear)
        {
            CheckOpen();
            SimAid aid = SimAid.At((int)ear);
            if (aid == null) throw new DeviceException("No hearing aid was detected");
            return aid;
        }

        private SimAid I2CAid(EarType ear)
        {
            if (!IsI2CSupported) throw new DeviceException("I2C is not supported by the " + Name + " programmer");
            SimAid aid = Aid(ear);
            if (i2cAddress != SimAid.I2CAddress) throw new DeviceException("I2C: no acknowledge from device 0x" + i2cAddress.ToString("X2"));
            return aid;
        }
    }
}
