using System;
using System.Globalization;
using System.Xml;

namespace PRIBELIO
{
    public partial class PRIBELIONoah
    {
        /// <summary>
        /// The eleven audiogram frequencies behind the "_11s125"/"_11inc125" arrays, from 125 Hz.
        /// </summary>
        private static readonly int[] AudiogramFrequencies = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

        /// <summary>
        /// Tone audiogram parser beside parseXmlNodeListSpeechData: takes the first measurement in
        /// theNodes whose StimulusSignalOutput holds outputName (an InsertPhone output counts as
        /// AirConductor) and that is not aided, and fills levels and types at the index of each
        /// TonePoints' StimulusFrequency; other frequencies are skipped, unmeasured ones keep their
        /// defaults. The type code is "U" (unmasked) or "M" (masked: a MaskingLevel,
        /// MaskingFrequency or AdditionalMaskingPoint element), with "N" added when the
        /// TonePointStatus says NoResponse; these are the codes DrawSymbol draws. Example: TonePoints
        /// with StimulusFrequency 1000, StimulusLevel 40 and TonePointStatus NoResponse give
        /// levels[4] = 40 and types[4] = "UN".
        /// </summary>
        private void parseXmlNodeList(XmlNodeList theNodes, string outputName, int[] levels, string[] types)
        {
            string insertPhone = outputName.Replace("AirConductor", "InsertPhone");
            foreach (XmlNode measurement in theNodes)
            {
                XmlNode conditions = ChildByName(measurement, "AudMeasurementConditions");
                if (conditions == null)
                    continue;
                XmlNode output = ChildByName(conditions, "StimulusSignalOutput");
                string sig = output != null ? output.InnerText : "";
                XmlNode aided = ChildByName(conditions, "HearingInstrument_1_Condition");
                if (!(sig.Contains(outputName) || sig.Contains(insertPhone)) || (aided != null && aided.InnerText == "Aided"))
                    continue;

                foreach (XmlNode point in measurement.ChildNodes)
                {
                    if (point.LocalName != "TonePoints")
                        continue;
                    XmlNode freq = ChildByName(point, "StimulusFrequency");
                    XmlNode level = ChildByName(point, "StimulusLevel");
                    if (freq == null || level == null)
                        continue;
                    int index = Array.IndexOf(AudiogramFrequencies, (int)Math.Round(Convert.ToDouble(freq.InnerText, CultureInfo.InvariantCulture)));
                    if (index < 0 || index >= levels.Length || index >= types.Length)
                        continue;
                    XmlNode status = ChildByName(point, "TonePointStatus");
                    bool masked = ChildByName(point, "MaskingLevel") != null || ChildByName(point, "MaskingFrequency") != null || ChildByName(point, "AdditionalMaskingPoint") != null;
                    bool noResponse = status != null && status.InnerText.IndexOf("NoResponse", StringComparison.OrdinalIgnoreCase) >= 0;

                    levels[index] = (int)Math.Round(Convert.ToDouble(level.InnerText, CultureInfo.InvariantCulture));
                    types[index] = (masked ? "M" : "U") + (noResponse ? "N" : "");
                }
                // Only the first matching measurement is used, as for the speech data.
                return;
            }
        }

        /// <summary>
        /// The first child element with this local name, whatever its namespace prefix.
        /// </summary>
        private static XmlNode ChildByName(XmlNode parent, string localName)
        {
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.LocalName == localName)
                    return child;
            }
            return null;
        }
    }
}
