/*
 * Exercises PRIBELIONoah and EPI.exe against a Noah store kept as an XML file. The tests cover
 * parsing audiogram XML into per-ear data, spotting a launch by the host, writing and reading back
 * session actions, loading sessions, and registering through a child process. xUnit builds a new
 * instance for each test, so each test gets a fresh temp folder and store path. Most tests seed
 * the store the same way: RegisterToNoah4 writes it, the test adds patient, session and action
 * elements, saves it, and only then connects. Dispose resets the Program statics the tests change
 * and removes the folder and every path recorded in made.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;
using Himsa.Noah.Modules;
using PRIBELIO;
using Xunit;

namespace EPI.Tests
{
    /// <summary>
    /// NOAH_STORE and the Program statics are process-wide, so this collection does not run in
    /// parallel with other collections.
    /// </summary>
    [CollectionDefinition("NoahStore", DisableParallelization = true)]
    public class NoahStoreCollection { }

    // PRIBELIONoah against the Himsa.Noah.Modules stand-in, whose store file is set per test with
    // NOAH_STORE. These paths show no message box: the audiogram parser, the launch check, the
    // save to Noah and the session list, and registration through EPI.exe.
    [Collection("NoahStore")]
    public class NoahTests : IDisposable
    {
        /// <summary>
        /// The module id the tests connect with and expect registration to write. A store whose
        /// LaunchModule attribute equals it makes a new PRIBELIONoah report a launch from Noah.
        /// </summary>
        private const int FittingModuleID = 11403396;
        /// <summary>
        /// Field initializers run once per test instance. The "N" Guid format gives 32 hex digits
        /// with no dashes, so each instance gets its own folder.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "epinoah" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string store;

        public NoahTests()
        {
            // Nothing creates the file here. The launch test writes it itself, and the other tests
            // load it after RegisterToNoah4 has written it.
            store = Path.Combine(dir, "NoahStore.xml");
            // This must be set before NewNoah runs, because the launch test shows that what the
            // constructor produces depends on this file.
            Environment.SetEnvironmentVariable("NOAH_STORE", store);
        }

        public void Dispose()
        {
            // The variable is process-wide, so it is cleared for whatever runs next.
            Environment.SetEnvironmentVariable("NOAH_STORE", null);
            Program.View = null;
            Program.m_bConnectedToNoah = false;
            Program.m_bLaunchFromNoah = false;
            // The recursive delete also removes the store file and anything else the test left in
            // the folder.
            Directory.Delete(dir, true);
            // Folders sit at the front of made and are deleted recursively with their contents.
            // Recorded files that lay inside them are then gone and skipped by both checks. Files
            // in folders that already existed are deleted one by one.
            foreach (string path in made)
            {
                if (File.Exists(path))
                    File.Delete(path);
                else if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// Paths this test created outside dir. Folders go at the front and files are added at the
        /// end.
        /// </summary>
        private readonly System.Collections.Generic.List<string> made = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Records a folder only when this call created it. CreateDirectory also makes any missing
        /// parents, and those are not recorded, so they stay after Dispose.
        /// </summary>
        private void MakeFolderFor(string file)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(file));
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
                made.Insert(0, folder);
            }
        }

        // Left air: 250 unmasked, 1000 masked, 4000 no response, 1250 Hz (not an audiogram
        // frequency); an aided left measurement comes first and must be skipped. Right bone:
        // 2000 masked no response. Left UCL 500. Left unaided speech discrimination 65/92/25.
        internal static string Audiogram(string ns)
        {
            // Only the namespace varies, so the theory parses the same content under each
            // namespace.
            return "<HIMSAAudiometricStandard xmlns=\"" + ns + "\">" +
                "<ToneThresholdAudiogram><AudMeasurementConditions><StimulusSignalOutput>AirConductorLeft</StimulusSignalOutput>" +
                "<HearingInstrument_1_Condition>Aided</HearingInstrument_1_Condition></AudMeasurementConditions>" +
                "<TonePoints><StimulusFrequency>250</StimulusFrequency><StimulusLevel>5</StimulusLevel></TonePoints></ToneThresholdAudiogram>" +
                "<ToneThresholdAudiogram><AudMeasurementConditions><StimulusSignalOutput>AirConductorLeft</StimulusSignalOutput></AudMeasurementConditions>" +
                "<TonePoints><StimulusFrequency>250</StimulusFrequency><StimulusLevel>20</StimulusLevel></TonePoints>" +
                "<TonePoints><StimulusFrequency>1000</StimulusFrequency><StimulusLevel>44.6</StimulusLevel><MaskingLevel>60</MaskingLevel></TonePoints>" +
                "<TonePoints><StimulusFrequency>1250</StimulusFrequency><StimulusLevel>50</StimulusLevel></TonePoints>" +
                "<TonePoints><StimulusFrequency>4000</StimulusFrequency><StimulusLevel>90</StimulusLevel><TonePointStatus>NoResponse</TonePointStatus></TonePoints>" +
                "</ToneThresholdAudiogram>" +
                "<ToneThresholdAudiogram><AudMeasurementConditions><StimulusSignalOutput>BoneConductorRight</StimulusSignalOutput></AudMeasurementConditions>" +
                "<TonePoints><StimulusFrequency>2000</StimulusFrequency><StimulusLevel>70</StimulusLevel><MaskingLevel>80</MaskingLevel><TonePointStatus>NoResponse</TonePointStatus></TonePoints>" +
                "</ToneThresholdAudiogram>" +
                "<UncomfortableLevel><AudMeasurementConditions><StimulusSignalOutput>AirConductorLeft</StimulusSignalOutput></AudMeasurementConditions>" +
                "<TonePoints><StimulusFrequency>500</StimulusFrequency><StimulusLevel>100</StimulusLevel></TonePoints></UncomfortableLevel>" +
                "<SpeechDiscriminationAudiogram><AudMeasurementConditions><StimulusSignalOutput>AirConductorLeft</StimulusSignalOutput>" +
                "<HearingInstrument_1_Condition>UnAided</HearingInstrument_1_Condition></AudMeasurementConditions>" +
                "<SpeechDiscriminationPoints><StimulusLevel>65</StimulusLevel><ScorePercent>92</ScorePercent><NumberOfWords>25</NumberOfWords></SpeechDiscriminationPoints>" +
                "</SpeechDiscriminationAudiogram></HIMSAAudiometricStandard>";
        }

        private static PRIBELIONoah NewNoah()
        {
            // The nonPublic flag lets this reach a non-public parameterless constructor. Each call
            // runs that constructor again, and the launch test depends on that.
            return (PRIBELIONoah)Activator.CreateInstance(typeof(PRIBELIONoah), true);
        }

        private static T Field<T>(object o, string name)
        {
            // Finds only private or internal instance fields declared on the object's runtime
            // type, not private fields of its base classes. A wrong name makes GetField return
            // null, which throws here.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Runs once for each namespace below; both must give the same data.
        /// </summary>
        [Theory]
        [InlineData("http://www.himsa.com/Measurement/Audiogram")]
        [InlineData("http://www.himsa.com/Measurement/Audiogram/502")]
        public void AudiogramXml_FillsToneAndSpeechData(string ns)
        {
            PRIBELIONoah noah = NewNoah();
            noah.AudiogramHandleAll(Encoding.UTF8.GetBytes(Audiogram(ns)));
            // The asserts use index 0 as the left ear and index 1 as the right ear.
            PRIBELIODoc.MedRxData[] data = Field<PRIBELIODoc.MedRxData[]>(noah, "NoahAudData");
            PRIBELIODoc.MedRxData left = data[0], right = data[1];

            // The asserts place 250 Hz at index 1, 1000 Hz at index 4 and 4000 Hz at index 8. The
            // left 250 Hz value is 20, not 5, so the aided measurement was skipped. The level 44.6
            // comes back as 45.
            Assert.Equal(new[] { 20, 45, 90 }, new[] { left.naAirConductionData_11s125[1], left.naAirConductionData_11s125[4], left.naAirConductionData_11s125[8] });
            // Each type string follows from the point: 250 Hz has no masking (U), 1000 Hz has a
            // masking level (M), and 4000 Hz has no masking plus NoResponse (UN).
            Assert.Equal(new[] { "U", "M", "UN" }, new[] { left.saAirConductionDataType_11s125[1], left.saAirConductionDataType_11s125[4], left.saAirConductionDataType_11s125[8] });
            // Bone 2000 Hz lands at index 6 of the bone array. With masking and NoResponse its
            // type becomes "MN".
            Assert.Equal(70, right.nBoneCondData_11inc125[6]);
            Assert.Equal("MN", right.sBoneCondDataType_11inc125[6]);
            // The UCL at 500 Hz lands at index 2 and, having no masking, is typed "U".
            Assert.Equal(100, left.naUCL_ToneData_11inc125[2]);
            Assert.Equal("U", left.saUCL_ToneDataType_11inc125[2]);
            // Points outside the measured ones keep the defaults; the right ear has no air data.
            Assert.True(string.IsNullOrEmpty(left.saAirConductionDataType_11s125[5]));
            Assert.True(string.IsNullOrEmpty(right.saAirConductionDataType_11s125[1]));
            // Speech values stay as the strings in the XML: level, score percent, then number of
            // words.
            Assert.Equal(new[] { "65", "92", "25" }, new[] { left.sDS_UnaidedLevel, left.sDS_UnaidedScorePercentCorrect, left.sDS_UnaidedNumberOfTotalWords });
        }

        [Fact]
        public void LaunchByNoah_IsDetectedFromTheHost()
        {
            // The store holds only a root element whose LaunchModule attribute equals the fitting
            // module id.
            new XDocument(new XElement("NoahStore", new XAttribute("LaunchModule", FittingModuleID))).Save(store);
            PRIBELIONoah noah = NewNoah();
            Assert.True(Program.m_bLaunchFromNoah);
            Assert.Equal((int)NoahUpdateState.NewPatientSet, noah.newSessionData);

            // The flag is cleared by hand, so the false check below reflects only the second
            // construction. With no store file, newSessionData comes back as -1.
            File.Delete(store);
            Program.m_bLaunchFromNoah = false;
            Assert.Equal(-1, NewNoah().newSessionData);
            Assert.False(Program.m_bLaunchFromNoah);
        }

        // Saving writes left and right selection and fitting actions into today's session; the
        // session list then shows the audiogram and both fittings, and the newest selections'
        // serial numbers are read back (so an unchanged aid is not selected again).
        [Fact]
        public void SaveToNoah_WritesSelectionAndFitting_AndReadsThemBack()
        {
            PRIBELIONoah noah = NewNoah();
            // Registration writes the store file that the next line loads.
            Assert.True(noah.RegisterToNoah4(false));
            XDocument seeded = XDocument.Load(store);
            // The root's Patient attribute matches patient Id 1. Its only session is three days
            // old and holds one audiogram action: Code 1, Format 500, under another module id,
            // with the shared audiogram XML as public data.
            seeded.Root.Add(new XAttribute("Patient", 1), new XAttribute("User", "Anna Berg"),
                new XElement("Patient", new XAttribute("Id", 1), new XAttribute("FirstName", "Ann"), new XAttribute("LastName", "Doe"), new XAttribute("Gender", 2),
                    new XElement("Session", new XAttribute("Id", 1), new XAttribute("CreateDate", DateTime.Today.AddDays(-3)),
                        new XElement("Action", new XAttribute("Id", 1), new XAttribute("Code", 1), new XAttribute("Format", 500), new XAttribute("ModuleId", 11403265),
                            new XAttribute("Module", "Audiometer"), new XAttribute("CreateDate", DateTime.Today.AddDays(-3)),
                            new XElement("PublicData", XElement.Parse(Audiogram("http://www.himsa.com/Measurement/Audiogram")))))));
            seeded.Save(store);

            // The view's Noah members used here (NoahConnected, SaveFile) need no window.
            PRIBELIOView view = (PRIBELIOView)FormatterServices.GetUninitializedObject(typeof(PRIBELIOView));
            // GetUninitializedObject runs no constructor. SuppressFinalize keeps the GC from
            // finalizing an object whose fields were never set up.
            GC.SuppressFinalize(view);
            Program.View = view;
            Program.Doc = new PRIBELIODoc();
            // The read-back at the end must return these serial numbers.
            Program.Doc.hearingAid[0].serialNumber = "L123";
            Program.Doc.hearingAid[1].serialNumber = "R456";
            // The configured EPI folders (an installation path by default) must exist; what this test
            // makes there is removed again.
            MakeFolderFor(Constants.PRIBELIO_NOAH_DATA_FILE);
            MakeFolderFor(Path.Combine(Constants.PRIBELIO_DLL_FOLDER, "SelectionData.xml"));
            // The data file is recorded only if it is missing now, so a file that already existed
            // survives Dispose.
            if (!File.Exists(Constants.PRIBELIO_NOAH_DATA_FILE))
                made.Add(Path.GetFullPath(Constants.PRIBELIO_NOAH_DATA_FILE));
            // Connect comes after the store is seeded, so the connection sees the seeded patient.
            Assert.Equal(ConnectRes.Success, noah.moduleAPI.Connect(FittingModuleID, noah, false, true));
            Program.m_bConnectedToNoah = true;
            // The save is expected to change this starting value to NO_CHANGE_TO_PRIBELIO_DATA.
            Program.m_exitValue = ReturnCode.PRIBELIO_DATA_TO_SAVE;

            noah.AddActionToNoah();

            Assert.Equal(ReturnCode.NO_CHANGE_TO_PRIBELIO_DATA, Program.m_exitValue);
            // The seeded session is three days old, so today's session holds only the four actions
            // the save added.
            Session today = noah.moduleAPI.CurrentSession;
            Assert.Equal(new short[] { 129, 131, 130, 132 }, today.Actions.Select(a => a.DataType.Code).ToArray());
            Assert.All(today.Actions, a => Assert.Equal(FittingModuleID, a.ModuleId));
            // The action with code 131 carries, as private data, the bytes of the data file
            // exactly as they are on disk.
            byte[] saved = File.ReadAllBytes(Constants.PRIBELIO_NOAH_DATA_FILE);
            Assert.Equal(saved, today.Actions[1].GetPrivateData());
            // The action with code 130 carries public XML holding the right aid's serial number.
            Assert.Contains("<SerialNumber>R456</SerialNumber>", Encoding.UTF8.GetString(today.Actions[2].GetPublicData()));

            noah.IterateThroughPatientObjects();
            DataTable rows = Program.Doc.NoahSessionData;
            // Rows come newest first: today's two fittings, then the audiogram from three days
            // ago.
            Assert.Equal(new[] { "Right Fitting", "Left Fitting", "Audiogram" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["Description"]).ToArray());
            // The last selections' serial numbers come back in left, right order.
            Assert.Equal(new[] { "L123", "R456" }, Field<string[]>(noah, "selectedSerialNumbers"));
        }

        // A session's fitting stays when its audiogram is older; a later session whose fitting
        // holds no data (4 bytes) loads no fitting, not the data file that the earlier one left.
        [Fact]
        public void LoadSession_KeepsANewerFitting_AndLoadsNoEmptyOne()
        {
            Program.devMode = true;
            // Start returns -1 here, as it does when the UI tests build the view.
            Assert.Equal(-1, Program.Start(new string[0]));
            try
            {
                // Sets the left 250 Hz point (index 1) to 55, unmasked, so it can be told apart
                // from the audiogram's 20.
                Program.Doc.medRx[0].naAirConductionData_11s125[1] = 55;
                Program.Doc.medRx[0].saAirConductionDataType_11s125[1] = "U";
                Program.Doc.PackFile6();
                // PackFile6 fills fileLines, and the lines are joined with CRLF to form the
                // fitting's bytes.
                byte[] fitting = Encoding.UTF8.GetBytes(string.Join("\r\n", Program.Doc.fileLines));
                PRIBELIONoah noah = NewNoah();
                Assert.True(noah.RegisterToNoah4(false));
                // Builds an action whose Format is 500 for code 1 and 1 for any other code. Its
                // CreateDate is daysAgo days before today.
                Func<int, int, int, int, XElement, XElement> action = (id, module, code, daysAgo, data) => new XElement("Action", new XAttribute("Id", id),
                    new XAttribute("Code", code), new XAttribute("Format", code == 1 ? 500 : 1), new XAttribute("ModuleId", module),
                    new XAttribute("CreateDate", DateTime.Today.AddDays(-daysAgo)), data);
                XDocument seeded = XDocument.Load(store);
                // Session 1 (five days old) has the audiogram from five days ago and a fitting
                // from one day ago. Session 2 (today) has a fitting whose private data is four
                // zero bytes.
                seeded.Root.Add(new XAttribute("Patient", 1), new XElement("Patient", new XAttribute("Id", 1), new XAttribute("FirstName", "Ann"), new XAttribute("LastName", "Doe"),
                    new XElement("Session", new XAttribute("Id", 1), new XAttribute("CreateDate", DateTime.Today.AddDays(-5)),
                        action(1, 11403265, 1, 5, new XElement("PublicData", XElement.Parse(Audiogram("http://www.himsa.com/Measurement/Audiogram")))),
                        action(2, FittingModuleID, 131, 1, new XElement("PrivateData", Convert.ToBase64String(fitting)))),
                    new XElement("Session", new XAttribute("Id", 2), new XAttribute("CreateDate", DateTime.Today),
                        action(3, FittingModuleID, 131, 0, new XElement("PrivateData", Convert.ToBase64String(new byte[4]))))));
                seeded.Save(store);
                MakeFolderFor(Constants.PRIBELIO_NOAH_DATA_FILE);
                MakeFolderFor(Path.Combine(Constants.PRIBELIO_DLL_FOLDER, "ConvertedData.xml"));
                foreach (string file in new[] { Constants.PRIBELIO_NOAH_DATA_FILE, Path.Combine(Constants.PRIBELIO_DLL_FOLDER, "ConvertedData.xml") })
                    if (!File.Exists(file))
                        made.Add(Path.GetFullPath(file));
                Assert.Equal(ConnectRes.Success, noah.moduleAPI.Connect(FittingModuleID, noah, false, true));

                // A fresh document, so any value checked afterwards comes only from LoadSession.
                Program.Doc = new PRIBELIODoc();
                Assert.True(noah.LoadSession(1));
                Assert.Equal(55, Program.Doc.medRx[0].naAirConductionData_11s125[1]);   // the fitting's, not the audiogram's 20

                Program.Doc = new PRIBELIODoc();
                Assert.True(noah.LoadSession(2));
                // Int32.MinValue is what the fresh document held. Session 2 loaded nothing, even
                // though the data file still holds session 1's fitting.
                Assert.Equal(Int32.MinValue, Program.Doc.medRx[0].naAirConductionData_11s125[1]);
            }
            finally
            {
                // Runs in finally because Start has already built a view that must be disposed
                // even when an assert fails.
                Program.devMode = false;
                EPICoreTests.DisposeView();
            }
        }

        // EPI.exe dummy /r registers the module with Noah and dummy /un unregisters it.
        [Fact]
        public void RegisterAndUnregister_ThroughEpiExe()
        {
            // The test assembly may run from a shadow copy; EPI.exe and its stand-ins stay in the base folder.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(typeof(Program).Assembly.Location));
            // Runs EPI.exe with a dummy argument and the given option and returns its exit code.
            // Under Mono the exe is passed to the mono host instead of being started directly.
            Func<string, int> run = option =>
            {
                bool mono = Type.GetType("Mono.Runtime") != null;
                // UseShellExecute must be false for the EnvironmentVariables set on the next line
                // to apply.
                ProcessStartInfo start = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + "dummy " + option) { UseShellExecute = false };
                start.EnvironmentVariables["NOAH_STORE"] = store;
                using (Process p = Process.Start(start))
                {
                    // Fails the test if the child has not exited within 60 seconds.
                    Assert.True(p.WaitForExit(60000));
                    return p.ExitCode;
                }
            };

            Assert.Equal(0, run("/r"));
            XElement module = XDocument.Load(store).Root.Element("Module");
            Assert.Equal(FittingModuleID, (int)module.Attribute("Id"));
            // Registration writes a Module element with the fitting module id and ActionMake codes
            // in exactly this order.
            Assert.Equal(new[] { 131, 132, 129, 130, 256 }, module.Elements("ActionMake").Select(e => (int)e.Attribute("Code")).ToArray());

            Assert.Equal(0, run("/un"));
            Assert.Null(XDocument.Load(store).Root.Element("Module"));
            // A second unregister, with no Module element left, returns 1.
            Assert.Equal(1, run("/un"));
        }
    }
}
