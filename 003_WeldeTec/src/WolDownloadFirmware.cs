/*
 * Drives a hearing-aid DSP through the COMMIF TestLib to download a firmware image or write EEPROM
 * page patches, and analyzes EEPROM dumps against per-version baselines kept under a
 * Data\<version>\ folder relative to the current directory. Device work follows one sequence:
 * CheckTestLibVersion, then Init (which opens the programmer through ZH, resets the part and loads
 * the memory image), then the operation, then a reset and closing ZH.ZHComm with ZH.programmer set
 * to -1. The analysis path decodes dump text into bytes, and bytes into 20-bit words packed two
 * per five bytes. It writes reports through the shared static reportSW, which must be open before
 * any report method runs. Baseline lists and patch data are stored with BinaryFormatter, and reads
 * pass through a binder that admits only a fixed set of types.
 */
namespace WeldeTec
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security.Cryptography;

    using static WeldeTec.ZHEx;

    using SoundDesign.COMMIFNet;
    using SoundDesign.COMMIFNet.TestLibrary;

    internal class WolDownloadFirmware
    {
        /// <summary>
        /// Report writer shared by parseRawEEPROMBytes, parseTargetUserData and
        /// parseTargetXYMemData; ReadEEPROMMain creates and closes it around each report, so those
        /// methods fail if they run while it is null or closed.
        /// </summary>
        internal static StreamWriter reportSW;
        /// <summary>
        /// Folder of the running assembly; the memory image and the default firmware file are
        /// looked up here, while the Data folders used by ReadEEPROMMain are relative to the
        /// current directory.
        /// </summary>
        internal static string appPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Memory image that Init requires to exist and loads with LoadProgram at the end of every
        /// Init.
        /// </summary>
        internal static string memfname = appPath + @"\EEI2C_OTP_RW.mem";
        /// <summary>
        /// When this folder exists TestLib is constructed from it and CheckTestLibVersion inspects
        /// its TestLib.dll; when it is absent the parameterless TestLib constructor is used and the
        /// version check passes without checking.
        /// </summary>
        internal static string commifPath = @"C:\Program Files (x86)\Sound Design Technologies\COMMIF\2.0\bin";

        /// <summary>
        /// One firmware patch: the EEPROM pages that differ between a source and a target firmware
        /// version, in a byte format that ConvertToByteArray writes and ConvertFromByteArray reads
        /// back.
        /// </summary>
        [Serializable]
        public class FWPatch
        {
            public int fromFWVersion;
            public int toFWVersion;
            public List<EEPage> eePages;

            /// <summary>
            /// -1 marks versions not yet set; GenerateFWPatch and ConvertFromByteArray overwrite
            /// them.
            /// </summary>
            public FWPatch()
            {
                fromFWVersion = -1;
                toFWVersion = -1;
                eePages = new List<EEPage>();
            }

            /// <summary>
            /// Splits a buffer of concatenated patch records into FWPatch objects and does not use
            /// the instance it is called on. Each record is fromFWVersion, toFWVersion and page
            /// count as 4-byte ints, then per page a 4-byte address and 256 data bytes, then a
            /// 20-byte SHA-1 of everything before it in that record. A one-page record is 12 + 260
            /// + 20 = 292 bytes. An empty buffer gives an empty list; a record cut short makes
            /// BitConverter or Array.Copy throw.
            /// </summary>
            public List<FWPatch> ConvertFromByteArray(List<byte> byteArray)
            {
                List<FWPatch> patches = new List<FWPatch>();
                byte[] convert = byteArray.ToArray();
                int idx = 0;

                // Each pass consumes exactly one record, so idx lands on the first byte of the
                // next record.
                while (idx < byteArray.Count)
                {
                    int startIdx = idx;
                    FWPatch patch = new FWPatch();
                    patch.fromFWVersion = BitConverter.ToInt32(convert, idx);
                    idx += 4;
                    patch.toFWVersion = BitConverter.ToInt32(convert, idx);
                    idx += 4;
                    int nPages = BitConverter.ToInt32(convert, idx);
                    idx += 4;

                    for (int i = 0; i < nPages; i++)
                    {
                        // The address is read as a signed int and then converted, so an address
                        // with the top bit set makes Convert.ToUInt32 throw OverflowException.
                        UInt32 pageAddress = Convert.ToUInt32(BitConverter.ToInt32(convert, idx));
                        idx += 4;

                        // Page size is fixed at 256 bytes, the same size PatchFirmware writes and
                        // GenerateFWPatch loads.
                        byte[] newPageData = new byte[256];
                        Array.Copy(convert, idx, newPageData, 0, 256);
                        idx += 256;

                        patch.eePages.Add(new EEPage(pageAddress, newPageData));
                    }

                    byte[] chkStoredInFile = new byte[20];
                    Array.Copy(convert, idx, chkStoredInFile, 0, 20);
                    SHA1 sha1 = SHA1.Create();
                    byte[] chkRecalc = new byte[20];
                    // The hash covers the record from startIdx up to, but not including, the
                    // stored hash: the same span that ConvertToByteArray hashed.
                    chkRecalc = sha1.ComputeHash(convert, startIdx, idx - startIdx);
                    idx += 20;

                    // A record whose hash does not match is dropped without an error, and parsing
                    // continues with the following record.
                    if (chkStoredInFile.SequenceEqual(chkRecalc))
                    {
                        patches.Add(patch);
                    }
                }

                return patches;
            }

            /// <summary>
            /// Serializes this patch into one record in the layout ConvertFromByteArray reads, with
            /// a SHA-1 of the preceding bytes appended. Every page's Data must be exactly 256
            /// bytes, because the reader always takes 256 bytes per page and any other length would
            /// shift every later field.
            /// </summary>
            public List<byte> ConvertToByteArray()
            {
                List<byte> patch = new List<byte>();
                patch.AddRange(System.BitConverter.GetBytes(fromFWVersion));
                patch.AddRange(BitConverter.GetBytes(toFWVersion));
                patch.AddRange(BitConverter.GetBytes(eePages.Count));

                foreach (EEPage page in eePages)
                {
                    // address is UInt32, so GetBytes writes four bytes, which the reader takes
                    // back as an Int32.
                    patch.AddRange(BitConverter.GetBytes(page.address));
                    patch.AddRange(page.Data);
                }

                byte[] chk = new byte[20];
                SHA1 sha1 = SHA1.Create();
                chk = sha1.ComputeHash(patch.ToArray());
                patch.AddRange(chk);

                return patch;
            }
        }

        /// <summary>
        /// One EEPROM page: its device address and its data bytes, 256 of them wherever pages are
        /// built in this class.
        /// </summary>
        [Serializable]
        public class EEPage
        {
            public UInt32 address;
            public byte[] Data;

            public EEPage(UInt32 a, byte[] d)
            {
                address = a;
                Data = d;
            }
        }

        /// <summary>
        /// Expected value of one word at an address on bus X or Y, taken from the listing files;
        /// parseTargetXYMemData compares decoded EEPROM words against it.
        /// </summary>
        [Serializable]
        public class XYMemEntry
        {
            public string bus;
            public int address;
            public int value;

            public XYMemEntry(string b, int a, int v)
            {
                bus = b;
                address = a;
                value = v;
            }
        }

        /// <summary>
        /// Maps a block of blockLength words stored at EEPROMAddress (a byte offset into the dump)
        /// to the MDSP address it corresponds to on the given bus; filled by parseXYUserData from
        /// the layout file.
        /// </summary>
        [Serializable]
        public class XYMemLayout
        {
            public string bus;
            public int MDSPAddress;
            public int EEPROMAddress;
            public int blockLength;

            public XYMemLayout(string b, int ma, int ea, int l)
            {
                bus		= b;
                MDSPAddress = ma;
                EEPROMAddress = ea;
                blockLength = l;
            }
        }

        /// <summary>
        /// A named user-data item: address is a byte offset into the EEPROM dump and length a count
        /// of 20-bit words, which parseUserData derives from the gap to the next item.
        /// </summary>
        [Serializable]
        public class UserDataEntry
        {
            public string name;
            public int address;
            public int length;

            public UserDataEntry(string n, int a, int l)
            {
                name = n;
                address = a;
                length = l;
            }

        }

        /// <summary>
        /// A named inclusive address range on bus X or Y, used by FindMemBlock to label XY memory
        /// blocks in reports.
        /// </summary>
        [Serializable]
        public class MemoryBlock
        {
            public string name;
            public string bus;
            public int start;
            public int end;
            public bool dataAvailable;
            public string cluster;

            public MemoryBlock(string n, string b, int s, int e, bool dA, string c)
            {
                name = n;
                bus = b;
                start = s;
                end = e;
                dataAvailable = dA;
                cluster = c;
            }
        }

        /// <summary>
        /// Decoded fields of one entry in the descriptor table read by parseDescriptorTable.
        /// </summary>
        [Serializable]
        public class BlockDescriptor
        {
            public bool decrypt;
            public int decKeyPtr;
            public bool eeprom;
            public int nWords;
            public int sourceAddress;
            public bool destXMem;
            public int destAddress;

            public BlockDescriptor()
            {
            }
        }

        /// <summary>
        /// Limits what FileOps will deserialize to bytes and the list and entry types that
        /// ReadEEPROMMain stores.
        /// </summary>
        private sealed class FileOpsBinder : SerializationBinder
        {
            private static readonly Type[] allowedTypes = new Type[]
            {
                typeof(List<byte>), typeof(List<UserDataEntry>), typeof(List<XYMemLayout>), typeof(List<XYMemEntry>),
                typeof(UserDataEntry), typeof(XYMemLayout), typeof(XYMemEntry), typeof(byte)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                Type t = Type.GetType(typeName + ", " + assemblyName, false);
                // Arrays are checked by their element type, so byte[] passes while other arrays
                // fail; a type that does not resolve or is not listed throws
                // SerializationException and aborts the read.
                Type check = (t != null && t.IsArray) ? t.GetElementType() : t;
                if (check == null || Array.IndexOf(allowedTypes, check) < 0)
                {
                    throw new SerializationException("Unexpected type in data file: " + typeName);
                }
                return t;
            }
        }

        internal List<UserDataEntry> ude = new List<UserDataEntry>();

        /// <summary>
        /// Prepares the device for a TestLib operation and hands back the TestLib through testlib.
        /// It requires the memory image, builds TestLib, opens the programmer and selects the side
        /// from port. It then sets protocol and ear from the detected hearing aid, resets,
        /// initializes and loads the memory image. A failure after the programmer is opened closes
        /// ZH.ZHComm and sets ZH.programmer to -1 before rethrowing. On success the connection
        /// stays open, and the caller must close it the same way.
        /// </summary>
        internal static void Init(out TestLib testlib, int port, bool verify)
        {
            // Checked first so that no device access happens without the image LoadProgram needs
            // at the end.
            if (!File.Exists(memfname))
            {
                throw new Exception("The memory image file " + memfname + " was not found\n");
            }

            testlib = null;
            try
            {
                testlib = Directory.Exists(commifPath) ? new TestLib(commifPath) : new TestLib();
            }
            catch (Exception ex)
            {
                throw new Exception("Could not initialize TestLib object", ex);
            }

            try
            {
                ZH.zOpenProgrammer(-1);
            }
            catch (Exception e)
            {
                throw e;
            }

            ZH.SetSide(port);
            try
            {
                // Thrown inside this try, so the chip-type rejection reaches the caller as the
                // inner exception of the Reset and Init failure, with the connection already
                // closed.
                if (ZH.hearingAid[ZH.currentEar].chipType == ChipType.Voyageur)
                {
                    throw new UnsupportedProductException("This application cannot download firmware for Voyageur-based devices");
                }

                testlib.Protocol = ZH.hearingAid[ZH.currentEar].I2CMode ? CommProtocol.I2C : CommProtocol.Serial;
                testlib.Ear = (EarType)ZH.currentEar;
                TestLib.GlobalPreferences.VerifyNVMWrites = verify;
                // The fastest SDA baud preference is turned on only when the programmer reports
                // version 3.
                TestLib.GlobalPreferences.GotoFastestSDABaud = ZH.ZHComm.comm.GU_GetDSPProgrammerVersion == 3;
                // The reset uses the protocol chosen from the I2C flag; after a 1 s wait the
                // protocol is switched to Serial for InitDevice and every later call.
                testlib.ResetDevice(1);
                System.Threading.Thread.Sleep(1000);
                testlib.Protocol = CommProtocol.Serial;
                testlib.InitDevice();
            }
            catch (Exception e)
            {
                ZH.ZHComm.Close();
                ZH.programmer = -1;
                throw new Exception("Reset and Init failed!\n" + e.Message, e);
            }

            try
            {
                testlib.LoadProgram(memfname, false);
            }
            catch (Exception e)
            {
                ZH.ZHComm.Close();
                ZH.programmer = -1;
                throw new Exception("Memory file download failed!", e);
            }
        }

        /// <summary>
        /// Writes the pages of one FWPatch to the device EEPROM. An empty patch is rejected before
        /// the version check and before any device access. Init is called with verify false, so
        /// these writes are not verified. After writing, the device is reset and given 6 s before
        /// the connection is closed.
        /// </summary>
        internal static void PatchFirmware(FWPatch thePatch, int port)
        {
            if (thePatch.eePages.Count == 0)
            {
                throw new Exception("No data found in the firmware patch");
            }


            CheckTestLibVersion();

            {
                TestLib testlib = null;
                Init(out testlib, port, false);
                string nullTxt = "Dummy.txt";
                StreamReader sr = new StreamReader(new MemoryStream());

                // Loading from an empty reader yields an EEPROMPageCollection object to fill; it
                // is cleared and then holds only the patch pages, each at its own address.
                SoundDesign.COMMIFNet.TestLibrary.EEPROMPageCollection patchPages = testlib.LoadEEPROMPages(nullTxt, sr, 256);
                patchPages.Clear();
                foreach (EEPage p in thePatch.eePages)
                {
                    patchPages.Add(new SoundDesign.COMMIFNet.TestLibrary.EEPROMPage(p.address, p.Data));
                }

                try
                {
                    // A failure in the write, the reset or the wait closes the connection and is
                    // rethrown as a firmware update failure.
                    testlib.WriteEEPROMPages(patchPages, 256);
                    testlib.ResetDevice(2);
                    System.Threading.Thread.Sleep(6000);
                    ZH.ZHComm.Close();
                    ZH.programmer = -1;
                }
                catch (Exception e)
                {
                    ZH.ZHComm.Close();
                    ZH.programmer = -1;
                    throw new Exception("Firmware update failed!", e);
                }
            }
        }

        /// <summary>
        /// Downloads a whole .gfw firmware image. The argument /v turns on NVM write verification.
        /// An argument ending in .gfw or .GFW replaces the default image in the application folder,
        /// and the last such argument wins. Anything else, including other casings of the
        /// extension, throws ArgumentException before any device access.
        /// </summary>
        internal static void DownloadFirmware(string[] args, int port)
        {

            string fwFname = "Valtaren HA.gfw";
            bool verify = false;

            fwFname = appPath + "\\" + fwFname;

            foreach (string s in args)
            {
                if (s.Equals("/v"))
                {
                    verify = true;
                }
                else if (s.EndsWith(".gfw") || s.EndsWith(".GFW"))
                {
                    fwFname = s;
                }
                else
                {
                    throw new ArgumentException("Invalid parameter specified");
                }
            }

            if (string.IsNullOrEmpty(fwFname))
            {
                throw new Exception("No firmware image file was specified");
            }

            if (!File.Exists(fwFname))
            {
                throw new Exception("The firmware image " + fwFname + " file was not found\n");
            }

            // Version check, then Init, then download, reset and a 6 s wait; the connection is
            // closed on success and on failure.
            CheckTestLibVersion();

            {
                TestLib testlib = null;
                Init(out testlib, port, verify);

                try
                {
                    testlib.DownloadFirmware(fwFname);
                    testlib.ResetDevice(2);
                    System.Threading.Thread.Sleep(6000);
                    ZH.ZHComm.Close();
                    ZH.programmer = -1;
                }
                catch (Exception e)
                {
                    ZH.ZHComm.Close();
                    ZH.programmer = -1;
                    throw new Exception("Firmware download failed!", e);
                }
            }
        }

        internal static void CheckTestLibVersion()
        {
            string strCheckPath = commifPath + @"\TestLib.dll";
            FileInfo fileCheck = new FileInfo(strCheckPath);
            if (fileCheck.Exists)
            {
                FileVersionInfo info;
                info = FileVersionInfo.GetVersionInfo(strCheckPath);

                if (info.FileMajorPart != 2 ||
                    info.FileMinorPart != 0 ||
                    info.FileBuildPart != 1 ||
                    info.FilePrivatePart != 71)
                {
                    string msg = "Your COMMIF installation Ver " + info.FileMajorPart.ToString() + "." + info.FileMinorPart.ToString() + "." + info.FileBuildPart.ToString() + "." + info.FilePrivatePart.ToString() + " is out of date.\n\nPlease update it to Ver 2.0.1.71";
                    throw new Exception(msg);
                }
            }
        }

        /// <summary>
        /// Runs one of three EEPROM analysis actions. AnalyzeBaseline reads the source files for
        /// firmware tgtFWVersion, takes a dump, writes text reports and stores binary baselines.
        /// AnalyzeTarget dumps a device, identifies its firmware version from the dump and compares
        /// the dump against that version's baselines. GenerateFWPatch diffs stored dumps to build
        /// one patch record per base version. Any other action does nothing.
        /// </summary>
        internal static void ReadEEPROMMain(string action, string nameStr, int tgtFWVersion, int[] baseFWVersion, int port)
        {
            string dumpFname, eepromDataFname;
            object v = null;
            TestLib testlib = null;
            List<UserDataEntry> UserDataList = new List<UserDataEntry>();
            List<XYMemLayout> XYDataList = new List<XYMemLayout>();
            List<XYMemEntry> XYEntryList = new List<XYMemEntry>();
            List<byte> EEData = new List<byte>();
            List<MemoryBlock> memBlocks = new List<MemoryBlock>();
            List<BlockDescriptor> blockDesc = new List<BlockDescriptor>();

            InitMemoryBlocks(out memBlocks);

            // Data\<tgtFWVersion>\ is the source and baseline folder, for example Data\27\ for
            // version 27; AnalyzeTarget replaces it with the version found in the dump.
            eepromDataFname = "Data" + Path.DirectorySeparatorChar;

            string tgtFWVerStr = tgtFWVersion.ToString();
            eepromDataFname += tgtFWVerStr + Path.DirectorySeparatorChar;

            switch (action)
            {
                case "AnalyzeBaseline":
                    {
                        parseUserData(out UserDataList, eepromDataFname);

                        // Each of the three sources must give at least one entry; the listing
                        // check fails only when no listing file contributed any entry.
                        if (UserDataList.Count == 0)
                        {
                            throw new Exception("The User Data file was not found or could not be parsed");
                        }

                        parseXYUserData(out XYDataList, eepromDataFname);
                        if (XYDataList.Count == 0)
                        {
                            throw new Exception("The Memory layout file was not found or could not be parsed");
                        }

                        parseXYEntry(out XYEntryList, eepromDataFname);
                        if (XYEntryList.Count == 0)
                        {
                            throw new Exception("The list files were not found or could not be parsed");
                        }

                        dumpFname = eepromDataFname + "DumpFile_" + tgtFWVerStr + ".txt";

                        // An existing .gfw path is turned into a dump without the device: lines
                        // starting with '.' or '0x' are dropped and the rest is kept as the
                        // binary-digit text ConvertFileToBytes expects. Otherwise the device is
                        // dumped into the same file.
                        if (File.Exists(nameStr) && (nameStr.EndsWith(".GFW") || nameStr.EndsWith(".gfw")))
                        {
                            StreamReader srGFW = new StreamReader(nameStr);
                            StreamWriter swDmp = new StreamWriter(dumpFname);
                            string ln;
                            while (!srGFW.EndOfStream)
                            {
                                ln = srGFW.ReadLine();
                                if (!ln.StartsWith(".") && !ln.StartsWith("0x"))
                                    swDmp.WriteLine(ln);
                            }
                            srGFW.Close();
                            swDmp.Close();
                        }
                        else
                        {
                            Init(out testlib, port, false);
                            try
                            {
                                testlib.DumpEEPROM(dumpFname);
                            }
                            catch (Exception e)
                            {
                                ZH.ZHComm.Close();
                                ZH.programmer = -1;
                                throw new Exception("The EEPROM dump failed.\nInner exception: " + e.Message);
                            }
                            ZH.ZHComm.Close();
                            ZH.programmer = -1;
                        }


                        // The byte image built here feeds both reports and the stored RawEEPROM
                        // baseline.
                        ConvertFileToBytes(dumpFname, out EEData);




                        // The user-data report written here is read back line by line by
                        // parseTargetUserData in AnalyzeTarget, so its layout has to match between
                        // the two runs.
                        reportSW = new StreamWriter(eepromDataFname + "UserData_Baseline_" + tgtFWVerStr + ".txt");
                        parseTargetUserData(dumpFname, "", UserDataList, EEData);
                        reportSW.Close();

                        reportSW = new StreamWriter(eepromDataFname + "XYMemData_Baseline_" + tgtFWVerStr + ".txt");
                        parseTargetXYMemData(dumpFname, XYDataList, XYEntryList, UserDataList[0].address, EEData, memBlocks, false);
                        reportSW.Close();

                        // These baseline files carry a .txt name but hold BinaryFormatter data;
                        // AnalyzeTarget reads all four back through FileOps.
                        FileOps(EEData, out v, eepromDataFname + "RawEEPROM_Baseline_" + tgtFWVerStr + ".txt", true);
                        FileOps(UserDataList, out v, eepromDataFname + "UserDataEntry_Baseline_" + tgtFWVerStr + ".txt", true);
                        FileOps(XYDataList, out v, eepromDataFname + "XYLayout_Baseline_" + tgtFWVerStr + ".txt", true);
                        FileOps(XYEntryList, out v, eepromDataFname + "XYMemEntry_Baseline_" + tgtFWVerStr + ".txt", true);
                        break;
                    }

                case "AnalyzeTarget":
                    {
                        // An existing <nameStr>_DumpFile.txt is reused, so a second run compares
                        // the same dump without touching the device; only a fresh dump resets the
                        // device afterwards.
                        dumpFname = nameStr + "_DumpFile.txt";
                        if (!File.Exists(dumpFname))
                        {
                            Init(out testlib, port, false);
                            try
                            {
                                testlib.DumpEEPROM(dumpFname);
                                testlib.ResetDevice(2);
                                System.Threading.Thread.Sleep(6000);
                            }
                            catch (Exception e)
                            {
                                ZH.ZHComm.Close();
                                ZH.programmer = -1;
                                throw new Exception("The EEPROM dump failed.\nInner exception: " + e.Message);
                            }
                            ZH.ZHComm.Close();
                            ZH.programmer = -1;
                        }
                        ConvertFileToBytes(dumpFname, out EEData);
                        parseDescriptorTable(EEData, out blockDesc);

                        List<int> words = new List<int>();
                        // The firmware version is the single word decoded at byte offset 0xB005;
                        // baselines are then chosen by that version, not by the tgtFWVersion
                        // argument.
                        ConvertBytesToWords(EEData, 0xB005, 1, out words, false);

                        if (words.Count != 1)
                        {
                            throw new Exception("The firmware version could not be identified");
                        }
                        int tgtVer = words[0];
                        tgtFWVerStr = tgtVer.ToString();
                        eepromDataFname = "Data" + Path.DirectorySeparatorChar;
                        eepromDataFname += tgtFWVerStr + Path.DirectorySeparatorChar;


                        // Each cast assumes the file holds the list type AnalyzeBaseline wrote
                        // under that name; a missing file makes File.Open throw.
                        FileOps(null, out v, eepromDataFname + "UserDataEntry_Baseline_" + tgtFWVerStr + ".txt", false);
                        UserDataList = (List<UserDataEntry>)v;

                        FileOps(null, out v, eepromDataFname + "XYLayout_Baseline_" + tgtFWVerStr + ".txt", false);
                        XYDataList = (List<XYMemLayout>)v;

                        FileOps(null, out v, eepromDataFname + "XYMemEntry_Baseline_" + tgtFWVerStr + ".txt", false);
                        XYEntryList = (List<XYMemEntry>)v;

                        FileOps(null, out v, eepromDataFname + "RawEEPROM_Baseline_" + tgtFWVerStr + ".txt", false);
                        List<byte> EEDataBase = (List<byte>)v;


                        string baseFname = eepromDataFname + "UserData_Baseline_" + tgtFWVerStr + ".txt";
                        reportSW = new StreamWriter(nameStr + "_Report.txt");

                        // Report sections come in this order: raw byte differences, user data
                        // against the baseline text report, then XY memory against the listing
                        // values.
                        parseRawEEPROMBytes(EEDataBase, EEData);

                        parseTargetUserData(dumpFname, baseFname, UserDataList, EEData);
                        parseTargetXYMemData(dumpFname, XYDataList, XYEntryList, UserDataList[0].address, EEData, memBlocks, true);

                        reportSW.Close();
                        break;
                    }

                case "GenerateFWPatch":
                    {
                        List<byte> pData = new List<byte>();

                        // No device is opened here; TestLib only loads the stored dumps as
                        // 256-byte pages.
                        testlib = Directory.Exists(commifPath) ? new TestLib(commifPath) : new TestLib();
                        SoundDesign.COMMIFNet.TestLibrary.EEPROMPageCollection fwTo = testlib.LoadEEPROMPages("Data\\" + tgtFWVersion.ToString() + "\\DumpFile_" + tgtFWVersion.ToString() + ".txt", 256);
                        StreamWriter sw = new StreamWriter("UpdateTo_" + tgtFWVersion.ToString() + "_Comparison.txt");
                        foreach (int fromVer in baseFWVersion)
                        {
                            string baseDir = "Data\\" + fromVer.ToString() + "\\";
                            SoundDesign.COMMIFNet.TestLibrary.EEPROMPageCollection fwFrom = testlib.LoadEEPROMPages(baseDir + "DumpFile_" + fromVer.ToString() + ".txt", 256);
                            sw.WriteLine("From " + fromVer.ToString() + " to " + tgtFWVersion.ToString());
                            sw.WriteLine("-----------------");
                            sw.WriteLine();

                            FWPatch patch = new FWPatch();
                            patch.fromFWVersion = fromVer;
                            patch.toFWVersion = tgtFWVersion;

                            List<int> diffPageIdx = new List<int>();
                            // Pages are paired by index over the target's page count, so each base
                            // dump needs at least as many pages. A differing page is added with
                            // the target's address and data, and both versions are written to the
                            // comparison file in hex.
                            for (int o = 0; o < fwTo.Count; o++)
                            {
                                SoundDesign.COMMIFNet.TestLibrary.EEPROMPage oldPage = fwFrom[o];
                                SoundDesign.COMMIFNet.TestLibrary.EEPROMPage newPage = fwTo[o];

                                if (!oldPage.Data.SequenceEqual(newPage.Data))
                                {
                                    diffPageIdx.Add(o);
                                    patch.eePages.Add(new EEPage(fwTo[o].Address, fwTo[o].Data));
                                    sw.Write("0x" + oldPage.Address.ToString("X3") + "\t");
                                    for (int i = 0; i < 256; i++)
                                    {
                                        sw.Write(oldPage.Data[i].ToString("X2") + " ");
                                    }
                                    sw.WriteLine();
                                    sw.Write("0x" + newPage.Address.ToString("X3") + "\t");
                                    for (int i = 0; i < 256; i++)
                                    {
                                        sw.Write(newPage.Data[i].ToString("X2") + " ");
                                    }
                                    sw.WriteLine();
                                    sw.WriteLine();
                                }
                            }

                            sw.WriteLine("From " + fromVer.ToString() + " to " + tgtFWVersion.ToString() + " Pages patched " + patch.eePages.Count.ToString());
                            sw.WriteLine("------------------------------------");
                            sw.WriteLine();

                            // Records for all base versions are concatenated in order, the shape
                            // ConvertFromByteArray splits; a base version with no differing pages
                            // still adds a record with a page count of 0.
                            pData.AddRange(patch.ConvertToByteArray());
                        }

                        sw.Close();
                        // The combined bytes are stored as one serialized List<byte> under
                        // c.fwUpdateFile followed by the target version number.
                        FileOps(pData, out v, c.fwUpdateFile + tgtFWVersion.ToString(), true);
           
                        
                        break;
                    }
                default:
                         break;
            }
        }

        /// <summary>
        /// Writes dataOut to fName with BinaryFormatter, replacing any existing file, or reads
        /// fName back into dataIn; dataIn is null after a write. A read throws if the file is
        /// missing or holds a type FileOpsBinder does not admit, so only lists of bytes, user-data
        /// entries, layouts and memory entries can be loaded.
        /// </summary>
        public static void FileOps(object dataOut, out object dataIn, string fName, bool write)
        {
            dataIn = null;

            if (write)
            {
                using (Stream fs = File.Open(fName, FileMode.Create))
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Serialize(fs, dataOut);
                }
            }
            else
            {
                using (Stream fs = File.Open(fName, FileMode.Open))
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Binder = new FileOpsBinder();
                    dataIn = binaryFormatter.Deserialize(fs);
                }
            }
        }

        /// <summary>
        /// Reads a dump whose lines are binary digit strings and turns each group of eight
        /// characters into one byte, most significant bit first; 0001001000110100 gives 0x12 and
        /// 0x34. Characters left over when a line's length is not a multiple of 8 are ignored, and
        /// a non-binary character makes Convert.ToByte throw.
        /// </summary>
        public static void ConvertFileToBytes(string dumpFname, out List<byte> EEData)
        {
            StreamReader srDmp = new StreamReader(dumpFname);
            EEData = new List<byte>();
            string ln = "";

            while (!srDmp.EndOfStream)
            {
                ln = srDmp.ReadLine();
                for (int b = 0; b < ln.Length / 8; b++)
                {
                    EEData.Add(Convert.ToByte(ln.Substring(8 * b, 8), 2));
                }
            }
            srDmp.Close();
        }

        /// <summary>
        /// Decodes length 20-bit words packed two per five bytes, starting at byte offset address.
        /// An even word position takes two full bytes and the high nibble of a third. An odd
        /// position takes the low nibble of its first byte and the next two full bytes. Bytes 12 34
        /// 56 78 9A give 0x12345 and then 0x6789A. With checksumFirst set, decoding starts at the
        /// second word position, so the first word is skipped.
        /// </summary>
        public static void ConvertBytesToWords(List<byte> EEData, int address, int length, out List<int> Words, bool checksumFirst)
        {
            bool firstNibble = checksumFirst;
            Words = new List<int>();
            int nChksum = checksumFirst ? 1 : 0;
            int tmp = 0;
            for (int i = 0; i < length; i++)
            {
                // Word position k starts floor(k * 2.5) bytes after address, giving offsets 0, 2,
                // 5, 7, 10 for positions 0 to 4, so each five-byte group holds two words.
                int Idx = (int)Math.Floor((i + nChksum) * 2.5 + address);
                tmp = firstNibble ? ((EEData[Idx] & 0x0F) << 16) + (EEData[Idx + 1] << 8) + EEData[Idx + 2] : (EEData[Idx] << 12) + (EEData[Idx + 1] << 4) + ((EEData[Idx + 2] & 0xF0) >> 4);
                // The parity of the position selects the unpacking; starting with checksumFirst
                // true matches the odd position that follows the skipped word.
                firstNibble = !firstNibble;
                Words.Add(tmp);
            }
        }

        /// <summary>
        /// Builds the fixed table of named address ranges on buses X and Y, with inclusive ends. No
        /// two ranges on the same bus overlap, so the first match in FindMemBlock is the only
        /// match.
        /// </summary>
        public static void InitMemoryBlocks(out List<MemoryBlock> mb)
        {
            mb = new List<MemoryBlock>();
            mb.Add(new MemoryBlock("MDSP_Immediate_X", "X", 0x0000, 0x0BFF, true, "MDSP"));
            mb.Add(new MemoryBlock("MDSP_Peripherals", "X", 0x8000, 0x800F, false, "MDSP"));
            mb.Add(new MemoryBlock("DAPEE", "X", 0x8010, 0x802F, false, "MDSP"));
            mb.Add(new MemoryBlock("EEPROM_Buffer", "X", 0x8080, 0x80FF, false, "MDSP"));
            mb.Add(new MemoryBlock("PCIF", "X", 0x8100, 0x81FF, false, "MDSP"));
            mb.Add(new MemoryBlock("OTP_IF", "X", 0x8200, 0x82FF, false, "MDSP"));
            mb.Add(new MemoryBlock("CAP_Regs", "X", 0x8300, 0x837F, false, "MDSP"));
            mb.Add(new MemoryBlock("CAP_FENG_Regs", "X", 0x8380, 0x83FF, false, "MDSP"));
            mb.Add(new MemoryBlock("ADCIF", "X", 0x8400, 0x843F, false, "MDSP"));
            mb.Add(new MemoryBlock("WDT", "X", 0x8440, 0x8441, false, "MDSP"));
            mb.Add(new MemoryBlock("MTC_Config", "X", 0x8530, 0x8537, false, "MDSP"));
            mb.Add(new MemoryBlock("L2XPT", "X", 0x8540, 0x854F, false, "MDSP"));
            mb.Add(new MemoryBlock("GPIO_Config_Regs", "X", 0x8560, 0x85FF, false, "MDSP"));
            mb.Add(new MemoryBlock("MDSP_HW_BRKPT", "X", 0x8600, 0x8603, false, "MDSP"));
            mb.Add(new MemoryBlock("OPC_X", "X", 0x9000, 0x97FF, true, "UDSP"));
            mb.Add(new MemoryBlock("OPC_Y", "X", 0x9800, 0x9BFF, true, "UDSP"));
            mb.Add(new MemoryBlock("OPC_P", "X", 0x9C00, 0x9FFF, true, "UDSP"));
            mb.Add(new MemoryBlock("TPC_X", "X", 0xA000, 0xA7FF, true, "UDSP"));
            mb.Add(new MemoryBlock("TPC_Y", "X", 0xA800, 0xABFF, true, "UDSP"));
            mb.Add(new MemoryBlock("TPC_P", "X", 0xAC00, 0xAFFF, true, "UDSP"));
            mb.Add(new MemoryBlock("IPC_X", "X", 0xB000, 0xB7FF, true, "UDSP"));
            mb.Add(new MemoryBlock("IPC_Y", "X", 0xB800, 0xBBFF, true, "UDSP"));
            mb.Add(new MemoryBlock("IPC_P", "X", 0xBC00, 0xBFFF, true, "UDSP"));
            mb.Add(new MemoryBlock("FDC_X", "X", 0xC000, 0xCFFF, true, "UDSP"));
            mb.Add(new MemoryBlock("FDC_Y", "X", 0xD000, 0xDDBF, true, "UDSP"));
            mb.Add(new MemoryBlock("FDC_P", "X", 0xE000 + 0x0000, 0xE7FF, true, "UDSP"));
            mb.Add(new MemoryBlock("MDSP_Immediate_Y", "Y", 0x0000, 0x0BFF, true, "MDSP"));
            mb.Add(new MemoryBlock("MDSP_PMEM", "Y", 0x8000, 0x9FFF, true, "MDSP"));
        }

        /// <summary>
        /// Returns the block on the given bus whose inclusive range contains address, or null when
        /// none does; for example 0x9805 on bus X gives OPC_Y.
        /// </summary>
        public static MemoryBlock FindMemBlock(int address, string bus, List<MemoryBlock> memBlocks)
        {
            MemoryBlock m = memBlocks.Find(x => x.start <= address & x.end >= address & x.bus == bus);
            return m;
        }

        /// <summary>
        /// Writes each byte offset where target differs from baseline as offset, baseline byte and
        /// target byte, followed by a blank line from the embedded newline. Only baseline.Count
        /// bytes are compared, so target must be at least that long, and extra target bytes are not
        /// reported.
        /// </summary>
        public static void parseRawEEPROMBytes(List<byte> baseline, List<byte> target)
        {
            reportSW.WriteLine("Raw EEPROM");
            reportSW.WriteLine("----------");
            bool diff = false;
            for (int i = 0; i < baseline.Count; i++)
            {

                if (target[i] != baseline[i])
                {
                    reportSW.WriteLine("0x" + i.ToString("X5") + "\t0x" + baseline[i].ToString("X2") + "\t0x" + target[i].ToString("X2") + "\n");
                    diff = true;
                }
            }

            if (!diff)
            {
                reportSW.WriteLine("No differences in GFW");
            }
            reportSW.WriteLine();

        }

        /// <summary>
        /// Writes the user-data section of the report. Without a baseline file (an empty or missing
        /// name), every non-empty entry is written as its name and then one 0x-prefixed five-digit
        /// hex word per line; this is the baseline report format. With a baseline file, that file
        /// is read in step, and only entries with at least one differing word are written, each
        /// differing line showing target then baseline.
        /// </summary>
        public static void parseTargetUserData(string dumpFname, string baselineFname, List<UserDataEntry> ude, List<byte> EEData)
        {
            StreamReader srDmp = new StreamReader(dumpFname);
            StreamReader srB = null;

            bool showBaseline = true;
            if (!File.Exists(baselineFname))
            {
                showBaseline = false;
            }
            else
            {
                srB = new StreamReader(baselineFname);
            }

            string ln;
            bool diff = false;
            reportSW.WriteLine("User Data");
            reportSW.WriteLine("---------");

            // Skips the two heading lines this method wrote at the top of the baseline report.
            if (showBaseline)
            {
                srB.ReadLine();
                srB.ReadLine();
            }

            foreach (UserDataEntry uo in ude)
            {
                // Zero-length entries were also skipped when the baseline was written, which keeps
                // the two files aligned.
                if (uo.length == 0)
                    continue;

                string bLn = "";
                // Without a baseline every entry counts as changed, so all of them are written.
                bool ldiff = !showBaseline;
                List<string> lOut = new List<string>();
                lOut.Add(uo.name);

                // Consumes the entry's name line in the baseline so the next reads line up with
                // its words.
                if (showBaseline)
                {
                    bLn = srB.ReadLine();
                }

                List<int> data = new List<int>();

                ConvertBytesToWords(EEData, uo.address, uo.length, out data, false);

                for (int i = 0; i < uo.length; i++)
                {
                    ln = "0x" + data[i].ToString("X5");

                    if (showBaseline)
                    {
                        bLn = srB.ReadLine();
                    }

                    if (showBaseline & ln != bLn)
                    {
                        ldiff = true;
                        lOut.Add(ln + "\t\t\t" + bLn);
                    }
                    else
                    {
                        lOut.Add(ln);
                    }
                }

                if (ldiff)
                {
                    foreach (string s in lOut)
                    {
                        reportSW.WriteLine(s);
                    }
                    diff = true;
                }
            }

            // In baseline mode any non-empty entry sets diff, so this trailer does not appear in a
            // baseline report that has entries, and later comparisons stay aligned.
            if (!diff)
            {
                reportSW.WriteLine("\nNo differences were found\n");
            }
            srDmp.Close();
            if (showBaseline)
                srB.Close();
        }

        /// <summary>
        /// Writes the XY memory section. Each layout block is decoded from the EEPROM bytes without
        /// its first word and listed as bus, MDSP address and value. When a listing entry exists
        /// for that address and bus and its value differs, the expected value is appended. With
        /// compare false every block is written; with compare true only blocks with a mismatch are
        /// written.
        /// </summary>
        public static void parseTargetXYMemData(string dumpFname, List<XYMemLayout> xyLayout, List<XYMemEntry> xyEntry, int startOfUserData, List<byte> EEBytes, List<MemoryBlock> memBlocks, bool compare)
        {
            StreamReader srDmp = new StreamReader(dumpFname);

            string ln;
            bool diff = false;
            reportSW.WriteLine("XY Memory");
            reportSW.WriteLine("---------");

            foreach (XYMemLayout layout in xyLayout)
            {
                bool ldiff = !compare;
                List<string> lOut = new List<string>();

                List<int> data = new List<int>();

                ConvertBytesToWords(EEBytes, layout.EEPROMAddress, layout.blockLength, out data, true);


                // Every layout's MDSP address must lie in a block of memBlocks on its bus;
                // otherwise m is null and m.name throws.
                MemoryBlock m = FindMemBlock(layout.MDSPAddress, layout.bus, memBlocks);
                lOut.Add(m.name);

                for (int i = 0; i < layout.blockLength; i++)
                {

                    ln = layout.bus;

                    ln += " " + "0x" + (layout.MDSPAddress + i).ToString("X5");
                    ln += " " + "0x" + data[i].ToString("X5");

                    // Each word is looked up by a linear search, and if several entries share that
                    // address and bus, the first one is used.
                    XYMemEntry x = xyEntry.Find(item => item.address == (layout.MDSPAddress + i) & item.bus == layout.bus);

                    if (x != null)
                    {
                        if (data[i] != x.value)
                        {
                            ln += " " + "0x" + x.value.ToString("X5");
                            ldiff = true;
                        }
                    }

                    lOut.Add(ln);

                }

                if (ldiff)
                {
                    foreach (string s in lOut)
                    {
                        reportSW.WriteLine(s);
                    }
                    diff = true;
                }
            }

            if (!diff)
            {
                reportSW.WriteLine("\nNo memory differences were found\n");
            }
            srDmp.Close();
        }

        /// <summary>
        /// Collects expected word values from five listing files in a fixed order, adding each
        /// file's own X and Y base address to the listed offsets. In each file the XMEM section
        /// comes first, and a YMEM line switches to the Y bus and base. Data lines have exactly
        /// three space-separated fields: a hex offset, a middle field that is not used, and a hex
        /// value. After the five files, the PMEM section of the first listing is also read.
        /// </summary>
        public static void parseXYEntry(out List<XYMemEntry> XYEntryList, string dataDir)
        {
            XYEntryList = new List<XYMemEntry>();
            List<XYMemEntry> mdspYEntries = new List<XYMemEntry>();
            string[] fname = new string[5] { "Valtaren HA.MDSP.LST", "Valtaren HA.OPC_UDSP.LST", "Valtaren HA.TDC_UDSP.LST", "Valtaren HA.IPC_UDSP.LST", "Valtaren HA.FDC_UDSP.LST" };
            // Base addresses in the order of fname; they match the starts of the X and Y blocks in
            // InitMemoryBlocks, for example 0x9000 and 0x9800 for the second file.
            int[] xBase = new int[5] { 0, 0x9000, 0xA000, 0xB000, 0xC000 };
            int[] yBase = new int[5] { 0, 0x9800, 0xA800, 0xB800, 0xD000 };
            int curBase = 0;
            StreamReader srLST;
            string memType = "XMEM";
            string bus = "X";

            for (int fNameIdx = 0; fNameIdx < 5; fNameIdx++)
            {
                string lName = dataDir + fname[fNameIdx];
                // A missing listing ends the whole parse, keeping entries from earlier files and
                // skipping the PMEM pass.
                if (!File.Exists(lName))
                    return;

                srLST = new StreamReader(lName);
                memType = "XMEM";
                bus = "X";
                curBase = xBase[fNameIdx];

                while (!srLST.EndOfStream)
                {
                    string l = srLST.ReadLine();
                    if (l == memType)
                    {
                        // The three lines after the section title are skipped without checking
                        // them.
                        srLST.ReadLine();
                        srLST.ReadLine();
                        srLST.ReadLine();
                        while (!srLST.EndOfStream)
                        {
                            l = srLST.ReadLine();
                            if (l == "YMEM")
                            {
                                srLST.ReadLine();
                                srLST.ReadLine();
                                srLST.ReadLine();
                                memType = "YMEM";
                                bus = "Y";
                                curBase = yBase[fNameIdx];
                            }
                            else
                            {
                                string[] sArray = l.Split(' ');
                                // Lines without three fields are skipped in the X section but end
                                // the Y section.
                                if (sArray.Length != 3)
                                {
                                    if (memType == "YMEM")
                                        break;
                                    continue;
                                }

                                if (fNameIdx == 0 & memType == "YMEM")
                                {
                                    mdspYEntries.Add(new XYMemEntry(bus, Convert.ToInt32(sArray[0], 16) + curBase, Convert.ToInt32(sArray[2], 16)));
                                }
                                else
                                {
                                    XYEntryList.Add(new XYMemEntry(bus, Convert.ToInt32(sArray[0], 16) + curBase, Convert.ToInt32(sArray[2], 16)));
                                }
                            }
                        }

                        // Once a Y section has been read, the rest of the file is ignored.
                        if (memType == "YMEM")
                            break;
                    }
                }

                XYEntryList.AddRange(mdspYEntries);
                mdspYEntries.Clear();
                srLST.Close();
            }

            // The first listing's PMEM section adds Y-bus entries at unoffset addresses. The 17
            // characters from "0x" hold "address ? value", three fields as in the X and Y data
            // lines. The first line without "0x", or without those three fields, ends the scan.
            using (StreamReader srPLST = new StreamReader(dataDir + fname[0]))
            {
                while (!srPLST.EndOfStream)
                {
                    string l = srPLST.ReadLine();
                    if (l == "PMEM")
                    {
                        // Four header lines follow the PMEM title.
                        srPLST.ReadLine();
                        srPLST.ReadLine();
                        srPLST.ReadLine();
                        srPLST.ReadLine();
                        while (!srPLST.EndOfStream)
                        {
                            l = srPLST.ReadLine();
                            if (!l.Contains("0x"))
                                return;

                            int idx = l.IndexOf("0x");
                            string[] sArray = l.Substring(idx, 17).Split(' ');
                            if (sArray.Length < 3)
                                return;

                            XYEntryList.Add(new XYMemEntry("Y", Convert.ToInt32(sArray[0], 16), Convert.ToInt32(sArray[2], 16)));
                        }
                        return;
                    }
                }
            }

        }

        /// <summary>
        /// Reads the layout file and records one XYMemLayout per EEPROM block mapped to MEM_X or
        /// MEM_Y; blocks on other buses are skipped. Each block spans three lines. The MDSP address
        /// is the first quoted hex value after the third '=' on the first line. The EEPROM address
        /// is the first quoted hex value on the second line. The length is the second
        /// space-separated token after the first '=' on the third line, read as decimal. A missing
        /// file leaves the list empty.
        /// </summary>
        public static void parseXYUserData(out List<XYMemLayout> XYDataList, string dataDir)
        {
            XYDataList = new List<XYMemLayout>();
            if (!File.Exists(dataDir + "Valtaren HA Layout.txt"))
                return;

            StreamReader srEEPromLayout = new StreamReader(dataDir + "Valtaren HA Layout.txt");
            while (!srEEPromLayout.EndOfStream)
            {
                string ln = srEEPromLayout.ReadLine();
                string d = "";
                if (ln.StartsWith("\t<Block Target='EEP'"))
                {

                    if (ln.Contains("MDSPBus='MEM_X'"))
                    {
                        d = "X";
                    }
                    else if (ln.Contains("MDSPBus='MEM_Y'"))
                    {
                        d = "Y";
                    }
                    else
                    {
                        continue;
                    }

                    int eeBlockAddress;
                    int MDSPBlockAddress;
                    int iLen;

                    string[] sArray = ln.Split('=');
                    sArray = sArray[3].Split('\'');
                    MDSPBlockAddress = Convert.ToInt32(sArray[1], 16);

                    ln = srEEPromLayout.ReadLine();
                    sArray = ln.Split('\'');
                    eeBlockAddress = Convert.ToInt32(sArray[1], 16);

                    ln = srEEPromLayout.ReadLine();
                    sArray = ln.Split('=');
                    sArray = sArray[1].Split(' ');
                    iLen = Convert.ToInt32(sArray[1]);
                    XYDataList.Add(new XYMemLayout(d, MDSPBlockAddress, eeBlockAddress, iLen));
                }
            }
            srEEPromLayout.Close();
        }

        /// <summary>
        /// Reads #define EEPROM_ lines (a name, then a 0x-prefixed hex address) and turns them into
        /// entries sorted by address, with word lengths. Each length is the byte gap to the next
        /// entry divided by 2.5 and floored, so a 5-byte gap gives 2 words and a 3-byte gap gives
        /// 1. Names ending in END serve only as an upper bound and never appear in the result.
        /// Without such a bound at the highest address, the last entry keeps length 1.
        /// </summary>
        public static void parseUserData(out List<UserDataEntry> userDataList, string dataDir)
        {
            userDataList = new List<UserDataEntry>();

            List<UserDataEntry> unSortedUserData = new List<UserDataEntry>();
            if (!File.Exists(dataDir + "UserData.txt"))
                return;

            StreamReader srFWData = new StreamReader(dataDir + "userdata.txt");
            while (!srFWData.EndOfStream)
            {
                string ln = srFWData.ReadLine();
                if (ln.StartsWith("#define EEPROM_"))
                {
                    string[] sArray = ln.Split(' ');
                    // Remove(0, 2) drops the 0x prefix before hex parsing; each matching line must
                    // have at least three space-separated fields.
                    string valueStr = sArray[2].Remove(0, 2);
                    unSortedUserData.Add(new UserDataEntry(sArray[1], Convert.ToInt32(valueStr, 16), 1));
                }
            }
            srFWData.Close();
            if (unSortedUserData.Count == 0)
                return;

            unSortedUserData.Sort(delegate(UserDataEntry p, UserDataEntry q) { return p.address.CompareTo(q.address); }); ;
            // Captured before END names are removed, so only an END name at the highest address
            // comes back, as the final boundary.
            UserDataEntry END = unSortedUserData[unSortedUserData.Count - 1];
            unSortedUserData.RemoveAll(p => p.name.EndsWith("END"));
            if (END.name.EndsWith("END"))
            {
                unSortedUserData.Add(END);
            }

            for (int i = 0; i < unSortedUserData.Count; i++)
            {
                UserDataEntry cur = unSortedUserData[i];

                if (i < unSortedUserData.Count - 1)
                {
                    int length = unSortedUserData[i + 1].address - cur.address;
                    length = (int)Math.Floor(length / 2.5);
                    userDataList.Add(new UserDataEntry(cur.name, cur.address, length));
                }
                else
                {
                    if (!cur.name.EndsWith("END"))
                    {
                        userDataList.Add(cur);
                    }
                }
            }
        }

        /// <summary>
        /// Decodes the descriptor table at byte 3. It starts with a header of three words, the
        /// first being the descriptor count, followed by that many descriptors of three words each.
        /// Three words starting at an even position span exactly 8 bytes. So the header covers
        /// bytes 3 to 10, the first descriptor starts at byte 11, and each further descriptor
        /// starts 8 bytes later.
        /// </summary>
        public static void parseDescriptorTable(List<byte> EEData, out List<BlockDescriptor> blockDesc)
        {
            int startBD = 3;
            List<int> Words = new List<int>();
            ConvertBytesToWords(EEData, startBD, 3, out Words, false);
            int nBD = Words[0];
            int checksum = Words[1];
            int codeChk = Words[2];

            blockDesc = new List<BlockDescriptor>();
            int i = 0;
            int idx = startBD + 8;
            while (i < nBD)
            {
                Words.Clear();
                ConvertBytesToWords(EEData, idx, 3, out Words, false);
                BlockDescriptor b = new BlockDescriptor();
                int val = Words[0];
                // First word: bit 19 is decrypt, bits 17-18 the key pointer, bit 16 eeprom and
                // bits 0-15 the word count; 0x90010 gives decrypt true, key pointer 0, eeprom true
                // and 16 words. Third word: a clear bit 19 means the destination is X memory, and
                // bits 0-15 hold the destination address.
                b.decrypt = (val & 0x80000) == 0x80000;
                b.decKeyPtr = (val >> 17) & 0x03;
                b.eeprom = (val & 0x10000) == 0x10000;
                b.nWords = val & 0xFFFF;
                b.sourceAddress = Words[1];
                val = Words[2];
                b.destXMem = (val & 0x80000) == 0;
                b.destAddress = val & 0xFFFF;
                blockDesc.Add(b);
                i++;
                idx += 8;
            }
        }
    }
}
