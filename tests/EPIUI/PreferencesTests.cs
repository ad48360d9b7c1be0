using System;
using System.IO;
using PRIBELIO;
using Xunit;

namespace EPI.Tests
{
    public class PreferencesTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "epiui-prefs-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        [Fact]
        public void SavedPreferencesAreReadBackAtTheNextStart()
        {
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
            Assert.True(next.FitRange);
            Assert.Equal(MarkerShape.Triangle, next.SelectedMarkerShape);
            Assert.Equal(MarkerSize.MediumLarge, next.SelectedMarkerSize);
            Assert.Equal(MarkerGradientSet.SameAsCurve, next.SelectedMarkerColors);
            Assert.Equal(37.5, next.FittingSliderPercentPosition);
        }

        [Fact]
        public void UnreadableLinesKeepTheirDefaults()
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "EPI_Prefs.txt");
            File.WriteAllLines(path, new[] { "Gain=yes", "SelectedMarkerSize=42", "Nonsense=1", "no separator", "AfcWarning=True", "FittingSliderPercentPosition=abc" });
            Preferences preferences = new Preferences();
            preferences.LoadFromFile(path);
            Assert.False(preferences.Gain);
            Assert.Equal(MarkerSize.Medium, preferences.SelectedMarkerSize);
            Assert.True(preferences.AfcWarning);
            Assert.Equal(50.0, preferences.FittingSliderPercentPosition);
        }

        [Fact]
        public void DraggingTheFittingSplitterSavesItsPosition()
        {
            string path = Path.Combine(folder, "EPI_Prefs.txt");
            Preferences preferences = new Preferences();
            preferences.LoadFromFile(path);
            using (DrawablePage_SplitContainer container = new DrawablePage_SplitContainer())
            {
                // As the view wires it: the programmatic first move is not saved.
                container.EditPreferences += new EditPreferencesEventHandler(preferences.EditPreferences);
                container.Width = 406;
                container.ExpandSplitterPercentPosition = preferences.FittingSliderPercentPosition;
                container.MoveSplitter(container.ExpandSplitterPercentPosition);
                Assert.Equal(200, container.SplitterDistance);
                Assert.False(File.Exists(path));
                container.PreferencesSliderPositionSave = true;

                container.SplitterDistance = 100;           // what a drag does
                Assert.Equal(25.0, preferences.FittingSliderPercentPosition);
                Preferences saved = new Preferences();
                saved.LoadFromFile(path);
                Assert.Equal(25.0, saved.FittingSliderPercentPosition);

                // Expanding a page and restoring it returns to the dragged position.
                container.MoveSplitter(this, new SideEventArgs(0));
                Assert.Equal(400, container.SplitterDistance);
                container.MoveSplitter(this, new SideEventArgs(0));
                Assert.Equal(100, container.SplitterDistance);
                Assert.Equal(25.0, preferences.FittingSliderPercentPosition);
            }
        }
    }
}
