// Stand-in for HIMSA's NOAHlink I2C module (Himsa.NOAHlink.Interop.HI_I2C2): one I2C2 object per
// ear channel. Calls made between BeginMultiCmd and EndMultiCmd are queued as one batch; the batch
// runs at EndMultiCmd (when asked) and again at each ExecuteMultiCmd. A batch result is a 3-byte
// header (batch number, data length, status) followed by the input buffer; status 0 is done and
// 1 is a NACK (no Wolverine aid answers at the device address on that side).
using System;
using System.Collections.Generic;
using System.Threading;
using Himsa.NOAHlink.Interop.NOAHlinkdrv;
using SoundDesign.COMMIFNet;

namespace Himsa.NOAHlink.Interop.HI_I2C2
{
    public enum SIDE { Left = 0, Right = 1 }
    public enum PIN { SDAPin, SCLPin }
    public enum LEVEL { LEVEL_LOW, LEVEL_HI }
    public enum IOState { SDAPin, SCLPin, P0Pin, P1Pin, T0Pin, T1Pin }
    public enum LevelSelect { LEVEL_3_3V, LEVEL_5V }
    public enum Pull { UpCurrentSource, PullDown100K }
    public enum CLOCK_TYPE { CLOCK_PUSHPULL, CLOCK_OPENDRAIN }
    public enum CLOCK_TERMINATION { NO_TERM, TERM }

    public class I2C2
    {
        private const int BufferSize = 512;
        private int side = -1;
        private byte address;
        private byte voltage;
        private bool ioEnabled;
        private int inputSize = BufferSize;
        private byte[] input = new byte[0];
        private byte status;
        private List<Action> recording;
        private int recordingBatch;
        private readonly Dictionary<int, List<Action>> batches = new Dictionary<int, List<Action>>();

        public void Login(int p1, int p2, int p3, SIDE s, int channel, ref int remainder, ref int handleItem, ref byte handle)
        {
            if (!NOAHlinkClass.Present) throw NOAHlinkClass.Error(Interface_errors.IE_CHANNEL_NOT_FOUND);
            if (handle == 255) handle = 1;
            side = (int)s;
            NOAHlinkClass.LoggedIn[side] = handle;
            handleItem = side + 1;
            remainder = 0;
        }

        public void Logout(byte h)
        {
            if (side < 0 || !NOAHlinkClass.LoggedIn.ContainsKey(side)) throw NOAHlinkClass.Error(Interface_errors.IE_NOT_LOGGED_IN);
            NOAHlinkClass.LoggedIn.Remove(side);
        }

        public void BeginMultiCmd(int batch)
        {
            recording = new List<Action>();
            recordingBatch = batch;
        }

        /// <summary>Closes the batch being recorded; runs it when execute is nonzero.</summary>
        public void EndMultiCmd(byte h, int execute, out byte[] result)
        {
            CheckLogin(h);
            batches[recordingBatch] = recording ?? new List<Action>();
            int batch = recordingBatch;
            recording = null;
            result = execute != 0 ? Run(batch) : Header(batch);
        }

        public void ExecuteMultiCmd(byte h, byte batch, out byte[] result)
        {
            CheckLogin(h);
            if (!batches.ContainsKey(batch)) throw NOAHlinkClass.Error(Interface_errors.IE_BAD_HANDLE);
            result = Run(batch);
        }

        private byte[] Run(int batch)
        {
            status = 0;
            input = new byte[0];
            foreach (Action a in batches[batch])
            {
                a();
                if (status != 0) break;
            }
            return Header(batch);
        }

        private byte[] Header(int batch)
        {
            byte[] r = new byte[BufferSize];
            r[0] = (byte)batch;
            r[1] = (byte)Math.Min(input.Length, 255);
            r[2] = status;
            Array.Copy(input, 0, r, 3, Math.Min(input.Length, BufferSize - 3));
            return r;
        }

        private void Do(Action a)
        {
            if (recording != null) recording.Add(a);
            else { status = 0; a(); }
        }

        private void CheckLogin(byte h)
        {
            if (!NOAHlinkClass.Present) throw NOAHlinkClass.Error(Interface_errors.IE_NOT_CONNECTED);
            byte lh;
            if (side < 0 || !NOAHlinkClass.LoggedIn.TryGetValue(side, out lh)) throw NOAHlinkClass.Error(Interface_errors.IE_NOT_LOGGED_IN);
            if (lh != h) throw NOAHlinkClass.Error(Interface_errors.IE_BAD_HANDLE);
        }

        public void SetOutputVoltage(byte h, byte v) { Do(() => voltage = v); }
        public void SetIOSpecification(byte h, IOState pin, LevelSelect level, Pull pull) { Do(() => { }); }
        public void SetClockSpecification(byte h, PIN pin, CLOCK_TYPE type, CLOCK_TERMINATION term) { Do(() => { }); }
        public void SetupI2C(byte h, byte mode, byte speed, byte deviceAddress) { Do(() => address = deviceAddress); }
        public void SetI2CTiming(byte h, int a, int b, int c, int d, int e, int f, int g) { Do(() => { }); }
        public void SetOutputDataLines(byte h, PIN pin, LEVEL level) { Do(() => { }); }
        public void AllocateInputBuffer(byte h, int size) { Do(() => inputSize = size); }
        public void EnableIO(byte h, int on) { Do(() => ioEnabled = on != 0); }
        public void Delay(int ms) { Do(() => Thread.Sleep(ms)); }

        /// <summary>Sends bits/8 bytes of data to the aid.</summary>
        public void SendData(byte h, byte flags, int bits, ref byte[] data)
        {
            byte[] copy = (byte[])data.Clone();
            Do(() =>
            {
                SimAid aid = Target();
                if (aid != null) aid.I2CWrite(copy, bits / 8);
            });
        }

        /// <summary>Reads bits/8 bytes from the aid into the input buffer.</summary>
        public void ReceiveData(byte h, byte flags, int bits, byte ack)
        {
            Do(() =>
            {
                SimAid aid = Target();
                if (aid == null) return;
                int n = Math.Min(bits / 8, inputSize);
                try { input = aid.I2CRead(n); }
                catch (DeviceException) { status = 2; }
            });
        }

        /// <summary>The input buffer of the last transfer (empty while a batch is recorded).</summary>
        public void GetInputBuffer(byte h, out byte[] buffer)
        {
            buffer = (byte[])input.Clone();
        }

        /// <summary>The aid answering on this channel, or null with status NACK.</summary>
        private SimAid Target()
        {
            SimAid aid = ioEnabled && voltage != 0 ? SimAid.At(side) : null;
            if (aid == null || aid.Chip != ChipType.CT_WOLVERINE || address != SimAid.I2CAddress)
            {
                status = 1;
                return null;
            }
            return aid;
        }
    }
}
