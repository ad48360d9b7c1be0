/*
 * Tests the EPI view's user preferences: two fitting options that change what the document
 * prescribes, saving and reloading the preferences file, skipping lines that can't be read, and
 * the fitting splitter saving a dragged position. The fitting tests start the program, give the
 * left side a conductive loss, recalculate after changing an option, and read the same FitData
 * object again. Each test instance gets its own temporary folder. Dispose disposes the view, puts
 * back the document captured at construction and deletes the folder. The tests share static
 * Program state, so they belong to one xUnit collection.
 */
using System;
using System.IO;
using System.Linq;
using PRIBELIO;
using WeldeTec;
using Xunit;

namespace EPI.Tests
{
    // The fitting options are read from the View's preferences, so those tests build the View as
    // EPI.exe builds it (Program.Start).
    [Collection("EPIProgram")]
    public class PreferencesTests : IDisposable
    {
        /// <summary>
        /// The GUID makes the folder unique to each test instance, so the tests never share a
        /// preferences file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "epiui-prefs-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before any test starts the program, so that Dispose can restore it after
        /// Program.Start has replaced it.
        /// </summary>
        private readonly PRIBELIODoc doc = Program.Doc;

        public void Dispose()
        {
            EPICoreTests.DisposeView();
            Program.Doc = doc;
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        /// <summary>
        /// EPI started, its preferences with both fitting options off, and a left aid fitted to
        /// air conduction thresholds of 60 dB HL with bone conduction at 20 dB HL.
        /// </summary>
        private static Preferences StartWithConductiveLoss()
        {
            // The test needs Program.Start with no arguments to return -1; the view and document
            // used below exist only after this call.
            Assert.Equal(-1, Program.Start(new string[0]));
            Preferences preferences = Program.View.UserPreferences;
            preferences.UseBCforRx = false;
            preferences.DefaultICLThreshold = false;
            PRIBELIODoc.MedRxData left = Program.Doc.medRx[0];
            // The loop sets indices 1 to 10 and leaves index 0 as it was. The resulting air-bone
            // gap is 60 - 20 = 40 dB at each of those frequencies.
            for (int i = 1; i < 11; i++)
            {
                left.naAirConductionData_11s125[i] = 60;
                left.saAirConductionDataType_11s125[i] = "U";
                left.nBoneCondData_11inc125[i] = 20;
                left.sBoneCondDataType_11inc125[i] = "U";
            }
            // Fits the first aid with the first product that is not NoProduct, is supported and
            // has a band-to-channel mapping. First throws if no product matches.
            Program.Doc.hearingAid[0].ChangeConfig(Products.PRIBELIO_ProductList.First(p => p != ZH.NoProduct && p.isSupported && p.bandToChannelMapping != null), 0, 1, true);
            return preferences;
        }

        [Fact]
        public void UseBCforRxAddsAQuarterOfTheAirBoneGapToThePrescribedGain()
        {
            Preferences preferences = StartWithConductiveLoss();
            ValtarenFitting.FitData fit = Program.Doc.hearingAid[0].fitData;
            // The gain at index 4 with bone conduction ignored is the baseline for the comparison
            // below.
            double airOnly = fit.Gain[4];
            preferences.UseBCforRx = true;
            Program.Doc.CalculateFittingData(0, true);     // as an accepted audiogram re-prescribes
            // Trace: the gap is 60 - 20 = 40 dB, and a quarter of that is 10, so the recalculated
            // gain must equal the air-only gain plus 10 to six decimal places.
            Assert.Equal(airOnly + 10, fit.Gain[4], 6);
        }

        [Fact]
        public void WithoutDefaultICLThresholdTheFittingKeepsItsThreshold()
        {
            Preferences preferences = StartWithConductiveLoss();
            ValtarenFitting.FitData fit = Program.Doc.hearingAid[0].fitData;
            fit.adjustedICLThreshold = 64;                  // as read from the aid
            Program.Doc.CalculateFittingData(0, true);
            Assert.True(fit.useAdjustedICLThreshold);       // the aid is sent the kept threshold
            Assert.Equal(64, fit.adjustedICLThreshold);
            // This shows that the kept 64 is not just the value the prescription would give.
            Assert.NotEqual(64, fit.ICLThreshold);

            // With the option on, recalculation drops the kept value and copies the prescribed
            // threshold into adjustedICLThreshold.
            preferences.DefaultICLThreshold = true;
            Program.Doc.CalculateFittingData(0, true);
            Assert.False(fit.useAdjustedICLThreshold);
            Assert.Equal(fit.ICLThreshold, fit.adjustedICLThreshold);
        }

        [Fact]
        public void SavedPreferencesAreReadBackAtTheNextStart()
        {
            // The folder does not exist yet, so loading starts from defaults and saving must
            // create it.
            string path = Path.Combine(folder, "EPI_Prefs.txt");
            Preferences first = new Preferences();
            first.LoadFromFile(path);                       // missing file: defaults, and the path is kept
            Assert.False(File.Exists(path));
            first.Values = true;
            first.Legend = false;
            first.SelectedMarkerShape = MarkerShape.Triangle;
            first.SelectedMarkerSize = MarkerSize.MediumLarge;
            first.SelectedMarkerColors = MarkerGradientSet.SameAsCurve;
            first.FittingSliderPercentPosition = 37.5;
            first.SaveToFile();                             // the folder is created

            Preferences next = new Preferences();
            next.LoadFromFile(path);
            Assert.True(next.Values);
            Assert.False(next.Legend);
            // FitRange is never set on the first instance, so the true read back here is its
            // default value surviving the save and load.
            Assert.True(next.FitRange);
            Assert.Equal(MarkerShape.Triangle, next.SelectedMarkerShape);
            Assert.Equal(MarkerSize.MediumLarge, next.SelectedMarkerSize);
            Assert.Equal(MarkerGradientSet.SameAsCurve, next.SelectedMarkerColors);
            // The exact comparison means 37.5 must come back with no rounding.
            Assert.Equal(37.5, next.FittingSliderPercentPosition);
        }

        [Fact]
        public void UnreadableLinesKeepTheirDefaults()
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "EPI_Prefs.txt");
            // Each line tests one case: a value that is not a bool, an enum number that should be
            // refused, an unknown key, a line with no separator, a valid line, and a number that
            // can't be parsed.
            File.WriteAllLines(path, new[] { "Gain=yes", "SelectedMarkerSize=42", "Nonsense=1", "no separator", "AfcWarning=True", "FittingSliderPercentPosition=abc" });
            Preferences preferences = new Preferences();
            preferences.LoadFromFile(path);
            Assert.False(preferences.Gain);
            Assert.Equal(MarkerSize.Medium, preferences.SelectedMarkerSize);
            // AfcWarning comes after bad lines and is still read, so a bad line only keeps its own
            // default and does not stop the load.
            Assert.True(preferences.AfcWarning);
            // 50.0 is the default that the bad value leaves in place. It is also the starting
            // position in the splitter test.
            Assert.Equal(50.0, preferences.FittingSliderPercentPosition);
        }

        [Fact]
        public void DraggingTheFittingSplitterSavesItsPosition()
        {
            string path = Path.Combine(folder, "EPI_Prefs.txt");
            Preferences preferences = new Preferences();
            // The file does not exist, so nothing is read here. Only the path is kept for later
            // saves.
            preferences.LoadFromFile(path);
            using (DrawablePage_SplitContainer container = new DrawablePage_SplitContainer())
            {
                // As the view wires it: the programmatic first move is not saved.
                container.EditPreferences += new EditPreferencesEventHandler(preferences.EditPreferences);
                // The asserted distances imply a usable width of 400: 50% gives 200, and 100 gives
                // 25%.
                container.Width = 406;
                container.ExpandSplitterPercentPosition = preferences.FittingSliderPercentPosition;
                container.MoveSplitter(container.ExpandSplitterPercentPosition);
                Assert.Equal(200, container.SplitterDistance);
                // PreferencesSliderPositionSave is still off here, so this move writes no file.
                Assert.False(File.Exists(path));
                // From this point on, moves are saved through the EditPreferences handler wired
                // above.
                container.PreferencesSliderPositionSave = true;

                container.SplitterDistance = 100;           // what a drag does
                Assert.Equal(25.0, preferences.FittingSliderPercentPosition);
                // A fresh instance loads the file, which shows that the drag wrote 25.0 to disk
                // and not only to memory.
                Preferences saved = new Preferences();
                saved.LoadFromFile(path);
                Assert.Equal(25.0, saved.FittingSliderPercentPosition);

                // Expanding a page and restoring it returns to the dragged position.
                container.MoveSplitter(this, new SideEventArgs(0));
                // The first SideEventArgs(0) moves the splitter to the full usable width of 400.
                Assert.Equal(400, container.SplitterDistance);
                container.MoveSplitter(this, new SideEventArgs(0));
                // The second call restores the dragged 100, and the saved preference stays at
                // 25.0, so expanding and restoring do not overwrite it.
                Assert.Equal(100, container.SplitterDistance);
                Assert.Equal(25.0, preferences.FittingSliderPercentPosition);
            }
        }
    }
}
