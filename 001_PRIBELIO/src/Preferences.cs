using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace PRIBELIO
{
    internal enum MarkerShape { None, Circle, Triangle }

    internal enum MarkerGradientSet { Sunshine, Grayshine, SameAsCurve }

    /// <summary>
    /// The declaration order is the order of the size list in the preferences dialog.
    /// </summary>
    internal enum MarkerSize { Smallest, Smaller, Small, MediumSmall, Medium, MediumLarge, Large, Larger, Largest }

    /// <summary>
    /// User preferences, kept in a text file of "Name=Value" lines, one per property. A missing
    /// file, unknown names and unreadable values leave the defaults in place.
    /// </summary>
    internal class Preferences
    {
        private string fileName;

        internal bool FitRange { get; set; } = true;
        internal bool Audiogram { get; set; } = true;
        internal bool Values { get; set; } = false;
        internal bool Gain { get; set; } = false;
        internal bool Legend { get; set; } = true;
        /// <summary>
        /// True suppresses the AFC warning at the start of a fitting.
        /// </summary>
        internal bool AfcWarning { get; set; } = false;
        internal bool UseBCforRx { get; set; } = false;
        internal bool AutomaticSendFit { get; set; } = false;
        internal bool DefaultICLThreshold { get; set; } = true;
        internal bool AdjustKneepoints { get; set; } = false;
        internal bool ShowCompressionRatio { get; set; } = false;
        internal bool ShowExpansionRatio { get; set; } = false;
        internal MarkerGradientSet SelectedMarkerColors { get; set; } = MarkerGradientSet.Sunshine;
        internal MarkerShape SelectedMarkerShape { get; set; } = MarkerShape.Circle;
        internal MarkerSize SelectedMarkerSize { get; set; } = MarkerSize.Medium;
        internal bool DisplayUnselectedMarker { get; set; } = true;
        internal bool NLScanOnStart { get; set; } = false;
        /// <summary>
        /// Left fitting page width in percent of the fitting tab.
        /// </summary>
        internal double FittingSliderPercentPosition { get; set; } = 50.0;

        /// <summary>
        /// The View's preferences, read at paint or event time; the defaults before the View is
        /// built.
        /// </summary>
        internal static Preferences Current
        {
            get { return Program.View != null ? Program.View.UserPreferences : new Preferences(); }
        }

        private static PropertyInfo[] Stored
        {
            get { return typeof(Preferences).GetProperties(BindingFlags.Instance | BindingFlags.NonPublic); }
        }

        /// <summary>
        /// Remembers the path for SaveToFile, then reads what the file holds.
        /// </summary>
        internal void LoadFromFile(string path)
        {
            fileName = path;
            if (!File.Exists(path))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                int split = line.IndexOf('=');
                PropertyInfo property = split > 0 ? typeof(Preferences).GetProperty(line.Substring(0, split).Trim(), BindingFlags.Instance | BindingFlags.NonPublic) : null;
                if (property == null)
                {
                    continue;
                }
                string text = line.Substring(split + 1).Trim();
                try
                {
                    object value;
                    if (property.PropertyType.IsEnum)
                    {
                        value = Enum.Parse(property.PropertyType, text);
                        if (!Enum.IsDefined(property.PropertyType, value)) continue;
                    }
                    else
                    {
                        value = Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture);
                    }
                    property.SetValue(this, value, null);
                }
                catch (FormatException) { }
                catch (ArgumentException) { }
                catch (OverflowException) { }
            }
        }

        /// <summary>
        /// Writes every preference to the file given to LoadFromFile.
        /// </summary>
        internal void SaveToFile()
        {
            if (fileName == null)
            {
                return;
            }
            string folder = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            using (StreamWriter writer = new StreamWriter(fileName, false))
            {
                foreach (PropertyInfo property in Stored)
                {
                    writer.WriteLine(property.Name + "=" + Convert.ToString(property.GetValue(this, null), CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Keeps the fitting splitter position the user dragged to, for the next start.
        /// </summary>
        internal void EditPreferences(object sender, EditPreferencesEventArgs e)
        {
            FittingSliderPercentPosition = e.FittingSliderPercentPosition;
            SaveToFile();
        }
    }
}
