using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LorveNix;
using PRIBELIO;
using WeldeTec;
using HearingAid = PRIBELIO.HearingAid;
using Xunit;

namespace EPI.Tests
{
    [CollectionDefinition("EPIProgram", DisableParallelization = true)]
    public class EPIProgramCollection { }

    // EPI's start, its visit file (.pribelio) and its licence. The View is built as EPI.exe builds
    // it (Program.Start) and is driven only along paths that show no message box.
    [Collection("EPIProgram")]
    public class EPICoreTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "epicore " + Guid.NewGuid().ToString("N"))).FullName;

        public EPICoreTests()
        {
            // A file that fails to parse then throws (as under a debugger) instead of showing the
            // error box.
            Program.devMode = true;
        }

        public void Dispose()
        {
            DisposeView();
            Environment.ExitCode = 0;
            Program.devMode = false;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The View hooks ZHCOMMIF's static NOAHlink events in its constructor. EPI builds one View
        /// a process, the tests several: each one's handlers go with it, so that no later NOAHlink
        /// search reaches a disposed View.
        /// </summary>
        internal static void DisposeView()
        {
            if (Program.View == null)
            {
                return;
            }
            foreach (FieldInfo field in typeof(ZHCOMMIF).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
            {
                Delegate handlers = (Delegate)field.GetValue(null);
                foreach (Delegate handler in handlers.GetInvocationList().Where(h => h.Target == Program.View))
                {
                    handlers = Delegate.Remove(handlers, handler);
                }
                field.SetValue(null, handlers);
            }
            Program.View.Dispose();
            Program.View = null;
        }

        private static haProduct Trezio
        {
            get { return Products.PRIBELIO_ProductList.First(p => p != ZH.NoProduct && p.isSupported && p.bandToChannelMapping != null); }
        }

        private static string Values(int count, Func<int, object> value)
        {
            return string.Join(",", Enumerable.Range(0, count).Select(i => Convert.ToString(value(i), System.Globalization.CultureInfo.InvariantCulture)));
        }

        private static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        private static string PackedText(PRIBELIODoc doc)
        {
            doc.PackFile6();
            return string.Join("\n", doc.fileLines);
        }

        /// <summary>
        /// A visit with a fitted left aid (AFC, data log, settings) and a right ear with only an
        /// audiogram.
        /// </summary>
        private static PRIBELIODoc FilledDoc()
        {
            Program.ProductList = Products.PRIBELIO_ProductList;
            PRIBELIODoc doc = Program.Doc = new PRIBELIODoc();
            PRIBELIODoc.FileData f = doc.fileData;
            f.sCustomerID = "C-17"; f.sCustomerFirstName = "Ann"; f.sCustomerMiddleName = "B"; f.sCustomerLastName = "Lee";
            f.sCustomerBirthDate = "4/5/1950"; f.sCustomerGender = "FEMALE";
            f.sHCFirstName = "Bob"; f.sHCMiddleName = "C"; f.sHCLastName = "Ray"; f.sHCLicenseNumber = "HC9"; f.sAudiogramDate = "3/2/2026";

            PRIBELIODoc.MedRxData left = doc.medRx[0];
            for (int i = 1; i < 11; i++)
            {
                left.naAirConductionData_11s125[i] = 20 + 5 * i;
                left.saAirConductionDataType_11s125[i] = (i == 4) ? "M" : "U";
            }
            left.saAirConductionDataType_11s125[10] = "UN";
            left.nBoneCondData_11inc125[3] = 30; left.sBoneCondDataType_11inc125[3] = "MN";
            left.naUCL_ToneData_11inc125[2] = 95; left.saUCL_ToneDataType_11inc125[2] = "U";
            left.naMCL_ToneData_11inc125[2] = 70; left.saMCL_ToneDataType_11inc125[2] = "U";
            left.sDS_UnaidedLevel = "65"; left.sDS_UnaidedScorePercentCorrect = "92"; left.sSRT_Level = "35"; left.sBothDS_AidedLevel = "50";
            doc.medRx[1].naAirConductionData_11s125[5] = 45; doc.medRx[1].saAirConductionDataType_11s125[5] = "U";

            HearingAid ha = doc.hearingAid[0];
            ha.ChangeConfig(Trezio, 0, 1, true);
            ha.serialNumber = "SN0042";
            for (int i = 0; i < 16; i++)
            {
                ha.ptaAudiogram[i] = (i == 3) ? Int32.MinValue : 10 + 3 * i;
            }
            ha.afcCoefficients[1][5] = -123456789;
            ha.afcTrainingResults[2] = 0.125;
            doc.SetAFCDone(0);
            doc.m_trainingFigOfMerit[0] = 7.2;
            ha.dataLogUsage[3] = 812.5;
            ha.dataLogRuntime[16] = 3;
            ha.settings[52] = 1.5;
            return doc;
        }

        // PackFile6 writes the header the launcher reads, the test date where the View's preview
        // looks (line 22, field 5); ParseFile6 reads back every line, so a second pack is the same.
        [Fact]
        public void VisitFileFormat6ReadsBackEverythingItWrites()
        {
            PRIBELIODoc doc = FilledDoc();
            Assert.Contains(doc.hearingAid[0].fitData.Gain.Take(doc.hearingAid[0].fitData.numBands), g => g > 0);   // fitted from the audiogram
            string text = PackedText(doc);
            List<string> lines = new List<string>(doc.fileLines);
            Assert.Equal("LORMEVEX File Version:,6,EPI Version:," + typeof(PRIBELIODoc).Assembly.GetName().Version.ToString(3), lines[0]);
            Assert.Equal("3/2/2026", lines[22].Split(',')[5]);
            Assert.Equal("FEMALE", lines[1].Split(',')[10]);

            PRIBELIODoc read = Program.Doc = new PRIBELIODoc();
            read.fileLines.AddRange(lines);
            Assert.True(read.ParseFile6());
            Assert.Equal(text, PackedText(read));

            HearingAid ha = read.hearingAid[0];
            Assert.Same(Trezio, ha.Product);
            Assert.Equal(new object[] { 0, 1, "SN0042" }, new object[] { ha.link, ha.tip, ha.serialNumber });
            Assert.Equal(Int32.MinValue, ha.ptaAudiogram[3]);
            Assert.Equal(-123456789, ha.afcCoefficients[1][5]);
            Assert.True(read.bIsAFCDone(0));
            Assert.False(read.bIsAFCDone(1));
            Assert.Equal(812.5, ha.dataLogUsage[3]);
            Assert.Equal(doc.hearingAid[0].fitData.FW_ORT, ha.fitData.FW_ORT);
            Assert.Same(ZH.NoProduct, read.hearingAid[1].Product);
            Assert.Equal("MN", read.medRx[0].sBoneCondDataType_11inc125[3]);
            Assert.Equal(Int32.MinValue, read.medRx[0].naAirConductionData_11s125[0]);
            Assert.Equal("FEMALE", read.fileData.sCustomerGender);
            Assert.Equal(6, read.fileData.version);

            // A later firmware version of a product comes back as that version, not as the first of its name
            haProduct newest = Products.PRIBELIO_ProductList.Last(p => p.description == Trezio.description);
            Assert.NotSame(Trezio, newest);
            doc.hearingAid[0].ChangeConfig(newest, 0, 1, true);
            read = Program.Doc = new PRIBELIODoc();
            read.fileLines.AddRange(PackedText(doc).Split('\n'));
            Assert.True(read.ParseFile6());
            Assert.Same(newest, read.hearingAid[0].Product);
        }

        // Format 4 (no version line, Test Info on line 19) and format 5 (version line, speech
        // lines, Test Info on line 22, no gender) written by hand, loaded through the View.
        [Theory]
        [InlineData(4)]
        [InlineData(5)]
        public void OlderLabelledFormatsLoadThroughTheView(int version)
        {
            Assert.Equal(-1, Program.Start(new string[0]));
            string config = Trezio.description;
            string levels11 = ",,30,35,40,45,50,55,60,65,70,75";   // no 125 Hz value
            string types11 = ",,U,U,U,U,U,U,U,U,U,UN";
            string empty11 = new string(',', 11), emptyTypes11 = empty11;
            string bands = Values(5, i => 500 * (i + 1)) + "," + Values(4, i => 50) + "," + Values(4, i => 100) + "," + Values(4, i => 10 + i) + "," + Values(4, i => 1) + "," + Values(4, i => 1);
            string firmware = Values(234, i => 0);
            var lines = new List<string>();
            if (version == 5)
            {
                lines.Add("LORMEVEX File Version:,5,EPI Version:,4.1.0");
            }
            lines.Add("ZCRM2 Data:,C-9,Eve,M,Stone,1/1/1960,Al,B,Cole,L77" + (version == 5 ? ",MALE" : ""));   // format 5 carries no gender: ignored
            lines.Add("HA Config:,Left," + config + ",0,1,SN7");
            lines.Add("HA Config:,Right,NONE,-1,-1,VALTAREN");
            lines.Add("PTA Audiogram:,Left," + Values(16, i => 20 + i));
            lines.Add("PTA Audiogram:,Right" + new string(',', 16));
            lines.Add("MedRx AC:,Left" + levels11 + types11);
            lines.Add("MedRx AC:,Right" + empty11 + emptyTypes11);
            foreach (string label in new[] { "MedRx BC:", "MedRx UCL:", "MedRx MCL:" })
            {
                lines.Add(label + ",Left" + empty11 + emptyTypes11);
                lines.Add(label + ",Right" + empty11 + emptyTypes11);
            }
            if (version == 5)
            {
                lines.Add("MedRx Speech:,Left,60,88,25" + new string(',', 14));
                lines.Add("MedRx Speech:,Right" + new string(',', 17));
            }
            lines.Add("Fitting:,Left,4,1,80,80,False");
            lines.Add("Fitting:,Right,4,1,80,80,False");
            lines.Add("Fitting Bands:,Left," + bands);
            lines.Add("Fitting Bands:,Right," + bands);
            lines.Add("Fitting Firmware:,Left," + firmware);
            lines.Add("Fitting Firmware:,Right," + firmware);
            lines.Add("Test Info:,Al,B,Cole,L77,2/3/2021");
            Assert.StartsWith("Test Info:", lines[version == 5 ? 22 : 19]);
            string path = Path.Combine(dir, "v" + version + ".pribelio");
            File.WriteAllLines(path, lines);

            Program.View.LoadFile(path, false, false);

            PRIBELIODoc.FileData f = Program.Doc.fileData;
            Assert.Equal(version, f.version);
            Assert.Equal(new[] { "C-9", "Eve", "M", "Stone", "1/1/1960", "Al", "B", "Cole", "L77", "NONE", "2/3/2021" },
                new[] { f.sCustomerID, f.sCustomerFirstName, f.sCustomerMiddleName, f.sCustomerLastName, f.sCustomerBirthDate, f.sHCFirstName,
                    f.sHCMiddleName, f.sHCLastName, f.sHCLicenseNumber, f.sCustomerGender, f.sAudiogramDate });
            HearingAid ha = Program.Doc.hearingAid[0];
            Assert.Same(Trezio, ha.Product);
            Assert.Equal("SN7", ha.serialNumber);
            Assert.Equal(35, ha.ptaAudiogram[15]);
            Assert.Equal(75, Program.Doc.medRx[0].naAirConductionData_11s125[10]);
            Assert.Equal("UN", Program.Doc.medRx[0].saAirConductionDataType_11s125[10]);
            Assert.Equal(Int32.MinValue, Program.Doc.medRx[0].naAirConductionData_11s125[0]);
            Assert.Equal(new double[] { 10, 11, 12, 13 }, ha.fitData.Gain.Take(4));
            Assert.Equal(version == 5 ? "88" : "", Program.Doc.medRx[0].sDS_UnaidedScorePercentCorrect);
            Assert.Equal(Trezio.description, (string)Field<ComboBox>(Program.View, "LeftProduct").SelectedItem);
        }

        // Format 3: a "ZCRM Data:" line without middle names and side labels; each ear's MedRx
        // line ends with its test date (field 23) and the later date is the visit's. A side
        // without a fitting line is fitted from its audiogram.
        [Fact]
        public void Format3LoadsThroughTheView()
        {
            Assert.Equal(-1, Program.Start(new string[0]));
            string path = Path.Combine(dir, "v3.pribelio");
            File.WriteAllLines(path, new[]
            {
                "ZCRM Data:,C-3,Tom,Hill,2/2/1940,Sue,Park,HC3",
                "Left HA:," + Trezio.description + ",1,2,SN3",
                "Right HA:," + Trezio.description + ",0,1,SN4",
                "Left PTA:," + Values(16, i => 40),
                "Left MedRx:,,40,40,45,50,55,60,60,65,70,70,,U,U,U,U,U,U,U,U,U,U,5/6/2019",
                "Right MedRx:,,10,,,,,,,,,50,,U,,,,,,,,,U,7/8/2019",
                "Left Fitting:,2,500,1000,2000,50,52,90,92,15,16,2,2,1,1",
                "Left AFC:," + Values(192, i => i),
            });
            Assert.Equal(23, File.ReadAllLines(path)[4].Split(',').Length - 1);

            Program.View.LoadFile(path, false, false);

            PRIBELIODoc.FileData f = Program.Doc.fileData;
            Assert.Equal(new[] { "C-3", "Tom", "", "Hill", "Sue", "Park", "HC3", "7/8/2019" },
                new[] { f.sCustomerID, f.sCustomerFirstName, f.sCustomerMiddleName, f.sCustomerLastName, f.sHCFirstName, f.sHCLastName, f.sHCLicenseNumber, f.sAudiogramDate });
            HearingAid ha = Program.Doc.hearingAid[0];
            Assert.Equal(new object[] { 1, 2, "SN3" }, new object[] { ha.link, ha.tip, ha.serialNumber });
            Assert.Equal(70, Program.Doc.medRx[0].naAirConductionData_11s125[10]);
            Assert.Equal(10, Program.Doc.medRx[1].naAirConductionData_11s125[1]);
            Assert.Equal(new double[] { 15, 16 }, ha.fitData.Gain.Take(2));
            Assert.Equal(191, ha.afcCoefficients[2][63]);
            ValtarenFitting.FitData right = Program.Doc.hearingAid[1].fitData;
            Assert.Equal(Trezio.numChannelsForFitting, right.numBands);
            Assert.InRange(right.Gain[right.numBands - 1], 10.0, 80.0);   // for the 50 dB loss at 6 kHz
        }

        // Save, then open the saved file again: the same visit (View.SaveFile and View.LoadFile, as
        // Save and Open use them).
        [Fact]
        public void SavedVisitOpensAgain()
        {
            Assert.Equal(-1, Program.Start(new string[0]));
            Program.Doc = FilledDoc();
            string saved = PackedText(Program.Doc);
            string path = Path.Combine(dir, "Lee, Ann B - 260302.pribelio");
            Program.View.SaveFile(path);

            Program.Doc.LoadDefaults();
            Program.View.LoadFile(path, false, false);

            Assert.Equal(saved, PackedText(Program.Doc));
            Assert.Equal("Lee", Program.Doc.fileData.sCustomerLastName);
        }

        // The launcher's start: "<file> /v" (the path unquoted, so split at spaces). A file that is
        // missing or no data file gives 241 before any window; a good one loads with 242 (nothing
        // changed), and a change closes with 243 and the file written back for the upload. (Closing
        // with 242 asks for confirmation, a message box.)
        [Fact]
        public void ServerStartExitCodes()
        {
            string bad = Path.Combine(dir, "bad.pribelio");
            File.WriteAllText(bad, "Hello,World\n");
            string old = Path.Combine(dir, "old.pribelio");
            File.WriteAllText(old, "Customer-Valtaren Info:,1,2\n");
            Assert.Equal(ReturnCode.INVALID_PRIBELIO_DATA_FILE, Program.Start(new[] { bad, "/v" }));
            Assert.Equal(ReturnCode.INVALID_PRIBELIO_DATA_FILE, Program.Start(new[] { old, "/v" }));
            Assert.Equal(ReturnCode.INVALID_PRIBELIO_DATA_FILE, Program.Start(new[] { Path.Combine(dir, "none.pribelio"), "/v" }));
            Assert.Null(Program.View);

            PRIBELIODoc doc = FilledDoc();
            doc.fileData.sCustomerGender = "NONE";
            doc.hearingAid[0] = new HearingAid(ZH.NoProduct, 0);
            string file = Path.Combine(dir, "Lee, Ann - 260302.pribelio");
            File.WriteAllText(file, PackedText(doc));

            Assert.Equal(-1, Program.Start(file.Split(' ').Concat(new[] { "/v" }).ToArray()));
            Assert.False(Program.m_bStandAloneMode);
            Assert.Equal(file, Program.m_commandLineInputFile);
            Assert.Equal("Ann", Program.Doc.fileData.sCustomerFirstName);
            Assert.Equal(ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA, Program.m_exitValue);

            // Without Load: under Mono it warns of the missing WMI service in a modal box
            Program.View.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), Program.View, "PRIBELIOView_Load");
            Program.View.Show();
            ComboBox gender = Field<ComboBox>(Program.View, "Gender");
            gender.SelectedItem = "MALE";
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(gender, new object[] { EventArgs.Empty });
            Assert.Equal(ReturnCode.PRIBELIO_DATA_TO_SAVE, Program.m_exitValue);
            Program.View.Close();

            Assert.Equal(ReturnCode.PRIBELIO_DATA_TO_SAVE, Environment.ExitCode);
            Assert.Contains("ZCRM2 Data:,C-17,Ann,B,Lee,4/5/1950,Bob,C,Ray,HC9,MALE", File.ReadAllLines(file));
        }

        // No licence can be read here (the maker's keys are not in the code): EPI runs as TRIAL,
        // until today, with this machine's MAC as Machine ID; also with a licence file made with
        // another key for this machine.
        [Fact]
        public void LicenceIsTrialWithoutTheMakersKey()
        {
            License none = new License(dir);
            Assert.Equal(License.LicenseStatusCode.TRIAL, none.LicenseStatus);
            Assert.Equal(DateTime.Today, none.dateOfExpiry);
            Assert.Matches("^[0-9A-F]{2}(-[0-9A-F]{2}){5}$", none.macAddress);

            LicenseContract contract = new LicenseContract();
            contract.LicenseeName = "Clinic";
            contract.Secured.LicenseGrantDate = DateTime.Today;
            contract.Secured.LicenseEndDate = DateTime.Today.AddYears(1);
            contract.Secured.Licensee = new Licensee { Type = "FULL", ID = 1 };
            contract.Secured.Computers = new[] { new Computer(none.macAddress) };
            byte[] otherKey = new byte[32];
            new Random(7).NextBytes(otherKey);
            string xml = LicenseFactory.BuildLicenseXML(contract, otherKey).OuterXml;
            File.WriteAllText(Path.Combine(dir, "license.xml"), xml);
            File.WriteAllText(dir + @"\license.xml", xml);   // the name LorveNix looks for where '\' is no separator

            License foreign = new License(dir);
            Assert.Equal(License.LicenseStatusCode.TRIAL, foreign.LicenseStatus);
            Assert.Equal(DateTime.Today, foreign.dateOfExpiry);
        }
    }
}
