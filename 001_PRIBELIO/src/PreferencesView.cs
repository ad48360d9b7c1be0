/*
 * Shows one Preferences object as a form of check boxes and three marker drop-down lists, and
 * writes the edited values back when saved. The settings constructor fills the colour, shape and
 * size lists from their enums, then LoadPreferences copies each setting into its control through
 * the properties below. Each bool property reads its check box and, on set, updates both the box
 * and the held Preferences object; the three marker properties touch only their drop-down. Save
 * copies every control value into the held object, calls SaveToFile and closes; Cancel only
 * closes.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace PRIBELIO
{
  internal partial class PreferencesView : Form
  {
    /// <summary>
    /// Held by reference, so saved values land in the caller's own Preferences object; only
    /// LoadPreferences assigns it, and every bool setter writes through it.
    /// </summary>
    private Preferences CurrentSettings;

    /// <summary>
    /// Leaves CurrentSettings unset and the marker lists unbound, so LoadPreferences has to run
    /// before any setter or Save is used.
    /// </summary>
    public PreferencesView()
    {
      InitializeComponent();
      Icon = Program.AppIcon;
    }

    internal PreferencesView(Preferences settings)
    {
      InitializeComponent();

      Icon = Program.AppIcon;

      // Key is the text shown and Value the enum member, matching the DisplayMember and
      // ValueMember set below; Dictionary.Add throws on a repeated key, so a custom label must not
      // equal another member's name.
      var colorValues = new Dictionary<string, MarkerGradientSet>();

      foreach (MarkerGradientSet gradient in System.Enum.GetValues(typeof(MarkerGradientSet)))
      {
        if (gradient == MarkerGradientSet.SameAsCurve)
        {
          colorValues.Add("Same As Curve", gradient);
        }
        else
        {
          colorValues.Add(gradient.ToString(), gradient);
        }
      }

      // A BindingSource over a dictionary lists KeyValuePair items, which is the type the marker
      // property getters cast SelectedItem to.
      selectedColorsComboBox.DataSource = new BindingSource(colorValues, null);
      selectedColorsComboBox.DisplayMember = "Key";
      selectedColorsComboBox.ValueMember = "Value";

      var shapeValues = new Dictionary<string, MarkerShape>();

      foreach (MarkerShape shape in System.Enum.GetValues(typeof(MarkerShape)))
      {
        shapeValues.Add(shape.ToString(), shape);
      }

      selectedShapeComboBox.DataSource = new BindingSource(shapeValues, null);
      selectedShapeComboBox.DisplayMember = "Key";
      selectedShapeComboBox.ValueMember = "Value";


      var sizeValues = new Dictionary<string, MarkerSize>();

      foreach (MarkerSize size in System.Enum.GetValues(typeof(MarkerSize)))
      {
        // Gives the two compound sizes hyphenated labels, e.g. MediumSmall is shown as
        // "Medium-Small"; every other size uses its enum name.
        if (size == MarkerSize.MediumSmall)
        {
          sizeValues.Add("Medium-Small", size);
        }
        else if (size == MarkerSize.MediumLarge)
        {
          sizeValues.Add("Medium-Large", size);
        }
        else
        {
          sizeValues.Add(size.ToString(), size);
        }
      }

      selectedSizeComboBox.DataSource = new BindingSource(sizeValues, null);
      selectedSizeComboBox.DisplayMember = "Key";
      selectedSizeComboBox.ValueMember = "Value";

      // Runs after all three lists are bound, so the marker setters can find their values through
      // SelectedValue.
      LoadPreferences(settings);
    }

    internal void LoadPreferences(Preferences settings)
    {
      // Assigned before anything else because each bool setter below writes through
      // CurrentSettings.
      CurrentSettings = settings;

      FitRange = settings.FitRange;
      Audiogram = settings.Audiogram;
      Values = settings.Values;
      Gain = settings.Gain;
      Legend = settings.Legend;
      // These three only select the matching list entry; they reach CurrentSettings just when Save
      // is clicked.
      MarkerColors = settings.SelectedMarkerColors;
      MarkerShape = settings.SelectedMarkerShape;
      MarkerSize = settings.SelectedMarkerSize;
      DisplayUnselectedMarkers = settings.DisplayUnselectedMarker;
      AfcWarning = settings.AfcWarning;
      UseBCforRx = settings.UseBCforRx;
      AutomaticSendFit = settings.AutomaticSendFit;
      DefaultICLThreshold = settings.DefaultICLThreshold;
      AdjustKneepoints = settings.AdjustKneepoints;
      ShowCR = settings.ShowCompressionRatio;
      ShowER = settings.ShowExpansionRatio;
      NLScanOnStart = settings.NLScanOnStart;
    }

    internal bool AdjustKneepoints
    {
      get { return adjustKneepointsCheckBox.Checked; }
      // Writing here changes the Preferences object at once, so a later Cancel does not undo it;
      // only the user's clicks on the box wait for Save.
      set
      {
        adjustKneepointsCheckBox.Checked = value;
        CurrentSettings.AdjustKneepoints = value;
      }
    }

    internal bool AfcWarning
    {
      get { return afcWarningCheckBox.Checked; }
      set
      {
        afcWarningCheckBox.Checked = value;
        CurrentSettings.AfcWarning = value;
      }
    }

    internal bool Audiogram
    {
      get { return audiogramCheckBox.Checked; }
      set
      {
        audiogramCheckBox.Checked = value;
        CurrentSettings.Audiogram = value;
      }
    }

    internal bool AutomaticSendFit
    {
      get { return automaticSendFitCheckBox.Checked; }
      set
      {
        automaticSendFitCheckBox.Checked = value;
        CurrentSettings.AutomaticSendFit = value;
      }
    }

    internal bool DefaultICLThreshold
    {
      get { return defaultICLThresholdCheckBox.Checked; }
      set
      {
        defaultICLThresholdCheckBox.Checked = value;
        CurrentSettings.DefaultICLThreshold = value;
      }
    }

    internal bool DisplayUnselectedMarkers
    {
      get { return unselectedDisplayCheckBox.Checked; }
      set
      {
        unselectedDisplayCheckBox.Checked = value;
        CurrentSettings.DisplayUnselectedMarker = value;
      }
    }

    internal bool FitRange
    {
      get { return fitRangeCheckBox.Checked; }
      set
      {
        fitRangeCheckBox.Checked = value;
        CurrentSettings.FitRange = value;
      }
    }

    internal bool Gain
    {
      get { return gainCheckBox.Checked; }
      set
      {
        gainCheckBox.Checked = value;
        CurrentSettings.Gain = value;
      }
    }

    internal bool Legend
    {
      get { return legendCheckBox.Checked; }
      set
      {
        legendCheckBox.Checked = value;
        CurrentSettings.Legend = value;
      }
    }

    internal MarkerGradientSet MarkerColors
    {
      // Takes the enum from the selected KeyValuePair itself rather than from SelectedValue.
      get { return ((KeyValuePair<string, MarkerGradientSet>)selectedColorsComboBox.SelectedItem).Value; }
      set
      {
        // SelectedValue is matched against the Value part of each pair in the bound list.
        selectedColorsComboBox.SelectedValue = value;
      }
    }

    internal MarkerShape MarkerShape
    {
      get { return ((KeyValuePair<string, MarkerShape>)selectedShapeComboBox.SelectedItem).Value; }
      set
      {
        selectedShapeComboBox.SelectedValue = value;
      }
    }

    internal MarkerSize MarkerSize
    {
      get { return ((KeyValuePair<string, MarkerSize>)selectedSizeComboBox.SelectedItem).Value; }
      set
      {
        selectedSizeComboBox.SelectedValue = value;
      }
    }

    internal bool ShowCR
    {
      get { return showCRCheckBox.Checked; }
      set
      {
        showCRCheckBox.Checked = value;
        CurrentSettings.ShowCompressionRatio = value;
      }
    }

    internal bool ShowER
    {
      get { return showERCheckBox.Checked; }
      set
      {
        showERCheckBox.Checked = value;
        CurrentSettings.ShowExpansionRatio = value;
      }
    }

    internal bool UseBCforRx
    {
      get { return useBCforRxCheckBox.Checked; }
      set
      {
        useBCforRxCheckBox.Checked = value;
        CurrentSettings.UseBCforRx = value;
      }
    }

    internal bool Values
    {
      get { return valuesCheckBox.Checked; }
      set
      {
        valuesCheckBox.Checked = value;
        CurrentSettings.Values = value;
      }
    }
    internal bool NLScanOnStart
    {
      get { return noahlinkScanOnStartCheckBox.Checked; }
      set
      {
        noahlinkScanOnStartCheckBox.Checked = value;
        CurrentSettings.NLScanOnStart = value;
      }
    }

    private void saveButton_Click(object sender, System.EventArgs e)
    {
      // Reads from the controls, since the user's edits change only the check boxes and lists, not
      // CurrentSettings.
      CurrentSettings.FitRange = FitRange;
      CurrentSettings.Audiogram = Audiogram;
      CurrentSettings.Values = Values;
      CurrentSettings.Gain = Gain;
      CurrentSettings.Legend = Legend;
      CurrentSettings.SelectedMarkerColors = MarkerColors;
      CurrentSettings.SelectedMarkerShape = MarkerShape;
      CurrentSettings.SelectedMarkerSize = MarkerSize;
      CurrentSettings.DisplayUnselectedMarker = DisplayUnselectedMarkers;
      CurrentSettings.AfcWarning = AfcWarning;
      CurrentSettings.UseBCforRx = UseBCforRx;
      CurrentSettings.AutomaticSendFit = AutomaticSendFit;
      CurrentSettings.DefaultICLThreshold = DefaultICLThreshold;
      CurrentSettings.AdjustKneepoints = AdjustKneepoints;
      CurrentSettings.ShowCompressionRatio = ShowCR;
      CurrentSettings.ShowExpansionRatio = ShowER;
      CurrentSettings.NLScanOnStart = NLScanOnStart;

      // Called only after every field has been copied, so the saved data holds the whole form.
      CurrentSettings.SaveToFile();

      Close();
    }

    private void cancelButton_Click(object sender, System.EventArgs e)
    {
      // Leaves CurrentSettings as it was, apart from values already written through the bool
      // setters.
      Close();
    }
  }
}
