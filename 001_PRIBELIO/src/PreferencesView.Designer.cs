namespace PRIBELIO
{
  partial class PreferencesView
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreferencesView));
      this.fitRangeCheckBox = new System.Windows.Forms.CheckBox();
      this.audiogramCheckBox = new System.Windows.Forms.CheckBox();
      this.useBCforRxCheckBox = new System.Windows.Forms.CheckBox();
      this.afcWarningCheckBox = new System.Windows.Forms.CheckBox();
      this.legendCheckBox = new System.Windows.Forms.CheckBox();
      this.gainCheckBox = new System.Windows.Forms.CheckBox();
      this.valuesCheckBox = new System.Windows.Forms.CheckBox();
      this.automaticSendFitCheckBox = new System.Windows.Forms.CheckBox();
      this.defaultICLThresholdCheckBox = new System.Windows.Forms.CheckBox();
      this.showCRCheckBox = new System.Windows.Forms.CheckBox();
      this.adjustKneepointsCheckBox = new System.Windows.Forms.CheckBox();
      this.saveButton = new System.Windows.Forms.Button();
      this.cancelButton = new System.Windows.Forms.Button();
      this.fittingGroupBox = new System.Windows.Forms.GroupBox();
      this.fittingTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
      this.selectionMarkerPanel = new System.Windows.Forms.Panel();
      this.selectedColorsComboBox = new System.Windows.Forms.ComboBox();
      this.unselectedDisplayCheckBox = new System.Windows.Forms.CheckBox();
      this.selectedSizeComboBox = new System.Windows.Forms.ComboBox();
      this.selectedShapeComboBox = new System.Windows.Forms.ComboBox();
      this.selectedMarkerLabel = new System.Windows.Forms.Label();
      this.showERDescriptionLabel = new System.Windows.Forms.Label();
      this.showERCheckBox = new System.Windows.Forms.CheckBox();
      this.showCRDescriptionLabel = new System.Windows.Forms.Label();
      this.adjustKneepointsDescriptionLabel = new System.Windows.Forms.Label();
      this.automaticSendFitLabel = new System.Windows.Forms.Label();
      this.afcWarningDescriptionLabel = new System.Windows.Forms.Label();
      this.legendDescriptionLabel = new System.Windows.Forms.Label();
      this.gainDescriptionLabel = new System.Windows.Forms.Label();
      this.valuesDescriptionLabel = new System.Windows.Forms.Label();
      this.audiogramDescriptionLabel = new System.Windows.Forms.Label();
      this.fitRangeDescriptionLabel = new System.Windows.Forms.Label();
      this.defaultICLThreshholdDescriptionLabel = new System.Windows.Forms.Label();
      this.useBCForRxDescriptionLabel = new System.Windows.Forms.Label();
      this.fittingSelectionLabel = new System.Windows.Forms.Label();
      this.otherGroupBox = new System.Windows.Forms.GroupBox();
      this.otherTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
      this.noahlinkScanOnStartCheckBox = new System.Windows.Forms.CheckBox();
      this.noahlinkScanOnStartDescriptionLabel = new System.Windows.Forms.Label();
      this.fittingGroupBox.SuspendLayout();
      this.fittingTableLayoutPanel.SuspendLayout();
      this.selectionMarkerPanel.SuspendLayout();
      this.otherGroupBox.SuspendLayout();
      this.otherTableLayoutPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // fitRangeCheckBox
      // 
      this.fitRangeCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.fitRangeCheckBox.AutoSize = true;
      this.fitRangeCheckBox.Location = new System.Drawing.Point(4, 4);
      this.fitRangeCheckBox.Name = "fitRangeCheckBox";
      this.fitRangeCheckBox.Size = new System.Drawing.Size(72, 18);
      this.fitRangeCheckBox.TabIndex = 0;
      this.fitRangeCheckBox.Text = "Fit Range";
      this.fitRangeCheckBox.UseVisualStyleBackColor = true;
      // 
      // audiogramCheckBox
      // 
      this.audiogramCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.audiogramCheckBox.AutoSize = true;
      this.audiogramCheckBox.Location = new System.Drawing.Point(4, 29);
      this.audiogramCheckBox.Name = "audiogramCheckBox";
      this.audiogramCheckBox.Size = new System.Drawing.Size(76, 18);
      this.audiogramCheckBox.TabIndex = 1;
      this.audiogramCheckBox.Text = "Audiogram";
      this.audiogramCheckBox.UseVisualStyleBackColor = true;
      // 
      // useBCforRxCheckBox
      // 
      this.useBCforRxCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.useBCforRxCheckBox.AutoSize = true;
      this.useBCforRxCheckBox.Location = new System.Drawing.Point(4, 154);
      this.useBCforRxCheckBox.Name = "useBCforRxCheckBox";
      this.useBCforRxCheckBox.Size = new System.Drawing.Size(93, 24);
      this.useBCforRxCheckBox.TabIndex = 6;
      this.useBCforRxCheckBox.Text = "Use BC for Rx";
      this.useBCforRxCheckBox.UseVisualStyleBackColor = true;
      // 
      // afcWarningCheckBox
      // 
      this.afcWarningCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.afcWarningCheckBox.AutoSize = true;
      this.afcWarningCheckBox.Location = new System.Drawing.Point(4, 129);
      this.afcWarningCheckBox.Name = "afcWarningCheckBox";
      this.afcWarningCheckBox.Size = new System.Drawing.Size(89, 18);
      this.afcWarningCheckBox.TabIndex = 5;
      this.afcWarningCheckBox.Text = "AFC Warning";
      this.afcWarningCheckBox.UseVisualStyleBackColor = true;
      // 
      // legendCheckBox
      // 
      this.legendCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.legendCheckBox.AutoSize = true;
      this.legendCheckBox.Location = new System.Drawing.Point(4, 104);
      this.legendCheckBox.Name = "legendCheckBox";
      this.legendCheckBox.Size = new System.Drawing.Size(62, 18);
      this.legendCheckBox.TabIndex = 4;
      this.legendCheckBox.Text = "Legend";
      this.legendCheckBox.UseVisualStyleBackColor = true;
      // 
      // gainCheckBox
      // 
      this.gainCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.gainCheckBox.AutoSize = true;
      this.gainCheckBox.Location = new System.Drawing.Point(4, 79);
      this.gainCheckBox.Name = "gainCheckBox";
      this.gainCheckBox.Size = new System.Drawing.Size(48, 18);
      this.gainCheckBox.TabIndex = 3;
      this.gainCheckBox.Text = "Gain";
      this.gainCheckBox.UseVisualStyleBackColor = true;
      // 
      // valuesCheckBox
      // 
      this.valuesCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.valuesCheckBox.AutoSize = true;
      this.valuesCheckBox.Location = new System.Drawing.Point(4, 54);
      this.valuesCheckBox.Name = "valuesCheckBox";
      this.valuesCheckBox.Size = new System.Drawing.Size(58, 18);
      this.valuesCheckBox.TabIndex = 2;
      this.valuesCheckBox.Text = "Values";
      this.valuesCheckBox.UseVisualStyleBackColor = true;
      // 
      // automaticSendFitCheckBox
      // 
      this.automaticSendFitCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.automaticSendFitCheckBox.AutoSize = true;
      this.automaticSendFitCheckBox.Location = new System.Drawing.Point(4, 185);
      this.automaticSendFitCheckBox.Name = "automaticSendFitCheckBox";
      this.automaticSendFitCheckBox.Size = new System.Drawing.Size(115, 18);
      this.automaticSendFitCheckBox.TabIndex = 7;
      this.automaticSendFitCheckBox.Text = "Automatic Send Fit";
      this.automaticSendFitCheckBox.UseVisualStyleBackColor = true;
      // 
      // defaultICLThresholdCheckBox
      // 
      this.defaultICLThresholdCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.defaultICLThresholdCheckBox.AutoSize = true;
      this.defaultICLThresholdCheckBox.Location = new System.Drawing.Point(4, 210);
      this.defaultICLThresholdCheckBox.Name = "defaultICLThresholdCheckBox";
      this.defaultICLThresholdCheckBox.Size = new System.Drawing.Size(129, 24);
      this.defaultICLThresholdCheckBox.TabIndex = 8;
      this.defaultICLThresholdCheckBox.Text = "Default ICL Threshold";
      this.defaultICLThresholdCheckBox.UseVisualStyleBackColor = true;
      // 
      // showCRCheckBox
      // 
      this.showCRCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.showCRCheckBox.AutoSize = true;
      this.showCRCheckBox.Location = new System.Drawing.Point(4, 266);
      this.showCRCheckBox.Name = "showCRCheckBox";
      this.showCRCheckBox.Size = new System.Drawing.Size(71, 18);
      this.showCRCheckBox.TabIndex = 10;
      this.showCRCheckBox.Text = "Show CR";
      this.showCRCheckBox.UseVisualStyleBackColor = true;
      // 
      // adjustKneepointsCheckBox
      // 
      this.adjustKneepointsCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.adjustKneepointsCheckBox.AutoSize = true;
      this.adjustKneepointsCheckBox.Location = new System.Drawing.Point(4, 241);
      this.adjustKneepointsCheckBox.Name = "adjustKneepointsCheckBox";
      this.adjustKneepointsCheckBox.Size = new System.Drawing.Size(111, 18);
      this.adjustKneepointsCheckBox.TabIndex = 9;
      this.adjustKneepointsCheckBox.Text = "Adjust Kneepoints";
      this.adjustKneepointsCheckBox.UseVisualStyleBackColor = true;
      // 
      // saveButton
      // 
      this.saveButton.Image = ((System.Drawing.Image)(resources.GetObject("saveButton.Image")));
      this.saveButton.Location = new System.Drawing.Point(484, 490);
      this.saveButton.Name = "saveButton";
      this.saveButton.Size = new System.Drawing.Size(100, 34);
      this.saveButton.TabIndex = 13;
      this.saveButton.Text = "  Save";
      this.saveButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.saveButton.UseVisualStyleBackColor = true;
      this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
      // 
      // cancelButton
      // 
      this.cancelButton.Image = ((System.Drawing.Image)(resources.GetObject("cancelButton.Image")));
      this.cancelButton.Location = new System.Drawing.Point(590, 490);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new System.Drawing.Size(100, 34);
      this.cancelButton.TabIndex = 14;
      this.cancelButton.Text = "  Cancel";
      this.cancelButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
      this.cancelButton.UseVisualStyleBackColor = true;
      this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
      // 
      // fittingGroupBox
      // 
      this.fittingGroupBox.Controls.Add(this.fittingTableLayoutPanel);
      this.fittingGroupBox.Location = new System.Drawing.Point(12, 12);
      this.fittingGroupBox.Name = "fittingGroupBox";
      this.fittingGroupBox.Size = new System.Drawing.Size(688, 406);
      this.fittingGroupBox.TabIndex = 0;
      this.fittingGroupBox.TabStop = false;
      this.fittingGroupBox.Text = "Fitting";
      // 
      // fittingTableLayoutPanel
      // 
      this.fittingTableLayoutPanel.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
      this.fittingTableLayoutPanel.ColumnCount = 2;
      this.fittingTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 21.42857F));
      this.fittingTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 78.57143F));
      this.fittingTableLayoutPanel.Controls.Add(this.selectionMarkerPanel, 1, 12);
      this.fittingTableLayoutPanel.Controls.Add(this.showERDescriptionLabel, 1, 11);
      this.fittingTableLayoutPanel.Controls.Add(this.showERCheckBox, 0, 11);
      this.fittingTableLayoutPanel.Controls.Add(this.showCRDescriptionLabel, 1, 10);
      this.fittingTableLayoutPanel.Controls.Add(this.adjustKneepointsDescriptionLabel, 1, 9);
      this.fittingTableLayoutPanel.Controls.Add(this.automaticSendFitLabel, 1, 7);
      this.fittingTableLayoutPanel.Controls.Add(this.afcWarningDescriptionLabel, 1, 5);
      this.fittingTableLayoutPanel.Controls.Add(this.legendDescriptionLabel, 1, 4);
      this.fittingTableLayoutPanel.Controls.Add(this.gainDescriptionLabel, 1, 3);
      this.fittingTableLayoutPanel.Controls.Add(this.valuesDescriptionLabel, 1, 2);
      this.fittingTableLayoutPanel.Controls.Add(this.audiogramDescriptionLabel, 1, 1);
      this.fittingTableLayoutPanel.Controls.Add(this.gainCheckBox, 0, 3);
      this.fittingTableLayoutPanel.Controls.Add(this.legendCheckBox, 0, 4);
      this.fittingTableLayoutPanel.Controls.Add(this.fitRangeCheckBox, 0, 0);
      this.fittingTableLayoutPanel.Controls.Add(this.useBCforRxCheckBox, 0, 6);
      this.fittingTableLayoutPanel.Controls.Add(this.adjustKneepointsCheckBox, 0, 9);
      this.fittingTableLayoutPanel.Controls.Add(this.audiogramCheckBox, 0, 1);
      this.fittingTableLayoutPanel.Controls.Add(this.defaultICLThresholdCheckBox, 0, 8);
      this.fittingTableLayoutPanel.Controls.Add(this.automaticSendFitCheckBox, 0, 7);
      this.fittingTableLayoutPanel.Controls.Add(this.valuesCheckBox, 0, 2);
      this.fittingTableLayoutPanel.Controls.Add(this.showCRCheckBox, 0, 10);
      this.fittingTableLayoutPanel.Controls.Add(this.afcWarningCheckBox, 0, 5);
      this.fittingTableLayoutPanel.Controls.Add(this.fitRangeDescriptionLabel, 1, 0);
      this.fittingTableLayoutPanel.Controls.Add(this.defaultICLThreshholdDescriptionLabel, 1, 8);
      this.fittingTableLayoutPanel.Controls.Add(this.useBCForRxDescriptionLabel, 1, 6);
      this.fittingTableLayoutPanel.Controls.Add(this.fittingSelectionLabel, 0, 12);
      this.fittingTableLayoutPanel.Location = new System.Drawing.Point(19, 19);
      this.fittingTableLayoutPanel.Name = "fittingTableLayoutPanel";
      this.fittingTableLayoutPanel.RowCount = 13;
      this.fittingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
      this.fittingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
      this.fittingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
      this.fittingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
      this.fittingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
      this.fittingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
      this.fittingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
      this.fittingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
      this.fittingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
      this.fittingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
      this.fittingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
      this.fittingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
      this.fittingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 52F));
      this.fittingTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.fittingTableLayoutPanel.Size = new System.Drawing.Size(659, 373);
      this.fittingTableLayoutPanel.TabIndex = 14;
      // 
      // selectionMarkerPanel
      // 
      this.selectionMarkerPanel.Controls.Add(this.selectedColorsComboBox);
      this.selectionMarkerPanel.Controls.Add(this.unselectedDisplayCheckBox);
      this.selectionMarkerPanel.Controls.Add(this.selectedSizeComboBox);
      this.selectionMarkerPanel.Controls.Add(this.selectedShapeComboBox);
      this.selectionMarkerPanel.Controls.Add(this.selectedMarkerLabel);
      this.selectionMarkerPanel.Location = new System.Drawing.Point(145, 316);
      this.selectionMarkerPanel.Name = "selectionMarkerPanel";
      this.selectionMarkerPanel.Size = new System.Drawing.Size(510, 51);
      this.selectionMarkerPanel.TabIndex = 17;
      // 
      // selectedColorsComboBox
      // 
      this.selectedColorsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.selectedColorsComboBox.Location = new System.Drawing.Point(284, 4);
      this.selectedColorsComboBox.Name = "selectedColorsComboBox";
      this.selectedColorsComboBox.Size = new System.Drawing.Size(116, 21);
      this.selectedColorsComboBox.TabIndex = 14;
      // 
      // unselectedDisplayCheckBox
      // 
      this.unselectedDisplayCheckBox.AutoSize = true;
      this.unselectedDisplayCheckBox.Location = new System.Drawing.Point(6, 29);
      this.unselectedDisplayCheckBox.Name = "unselectedDisplayCheckBox";
      this.unselectedDisplayCheckBox.Size = new System.Drawing.Size(158, 17);
      this.unselectedDisplayCheckBox.TabIndex = 15;
      this.unselectedDisplayCheckBox.Text = "Display Unselected Markers";
      this.unselectedDisplayCheckBox.UseVisualStyleBackColor = true;
      // 
      // selectedSizeComboBox
      // 
      this.selectedSizeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.selectedSizeComboBox.Location = new System.Drawing.Point(180, 4);
      this.selectedSizeComboBox.Name = "selectedSizeComboBox";
      this.selectedSizeComboBox.Size = new System.Drawing.Size(102, 21);
      this.selectedSizeComboBox.TabIndex = 13;
      // 
      // selectedShapeComboBox
      // 
      this.selectedShapeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.selectedShapeComboBox.Location = new System.Drawing.Point(97, 4);
      this.selectedShapeComboBox.Name = "selectedShapeComboBox";
      this.selectedShapeComboBox.Size = new System.Drawing.Size(81, 21);
      this.selectedShapeComboBox.TabIndex = 12;
      // 
      // selectedMarkerLabel
      // 
      this.selectedMarkerLabel.AutoSize = true;
      this.selectedMarkerLabel.Location = new System.Drawing.Point(3, 7);
      this.selectedMarkerLabel.Name = "selectedMarkerLabel";
      this.selectedMarkerLabel.Size = new System.Drawing.Size(88, 13);
      this.selectedMarkerLabel.TabIndex = 15;
      this.selectedMarkerLabel.Text = "Selected Marker:";
      // 
      // showERDescriptionLabel
      // 
      this.showERDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.showERDescriptionLabel.AutoSize = true;
      this.showERDescriptionLabel.Location = new System.Drawing.Point(145, 288);
      this.showERDescriptionLabel.Name = "showERDescriptionLabel";
      this.showERDescriptionLabel.Size = new System.Drawing.Size(126, 24);
      this.showERDescriptionLabel.TabIndex = 27;
      this.showERDescriptionLabel.Text = "Display Expansion Ratios";
      this.showERDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // showERCheckBox
      // 
      this.showERCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.showERCheckBox.AutoSize = true;
      this.showERCheckBox.Location = new System.Drawing.Point(4, 291);
      this.showERCheckBox.Name = "showERCheckBox";
      this.showERCheckBox.Size = new System.Drawing.Size(71, 18);
      this.showERCheckBox.TabIndex = 11;
      this.showERCheckBox.Text = "Show ER";
      this.showERCheckBox.UseVisualStyleBackColor = true;
      // 
      // showCRDescriptionLabel
      // 
      this.showCRDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.showCRDescriptionLabel.AutoSize = true;
      this.showCRDescriptionLabel.Location = new System.Drawing.Point(145, 263);
      this.showCRDescriptionLabel.Name = "showCRDescriptionLabel";
      this.showCRDescriptionLabel.Size = new System.Drawing.Size(137, 24);
      this.showCRDescriptionLabel.TabIndex = 21;
      this.showCRDescriptionLabel.Text = "Display Compression Ratios";
      this.showCRDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // adjustKneepointsDescriptionLabel
      // 
      this.adjustKneepointsDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.adjustKneepointsDescriptionLabel.AutoSize = true;
      this.adjustKneepointsDescriptionLabel.Location = new System.Drawing.Point(145, 238);
      this.adjustKneepointsDescriptionLabel.Name = "adjustKneepointsDescriptionLabel";
      this.adjustKneepointsDescriptionLabel.Size = new System.Drawing.Size(221, 24);
      this.adjustKneepointsDescriptionLabel.TabIndex = 20;
      this.adjustKneepointsDescriptionLabel.Text = "Allow Compression Kneepoints to be adjusted";
      this.adjustKneepointsDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // automaticSendFitLabel
      // 
      this.automaticSendFitLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.automaticSendFitLabel.AutoSize = true;
      this.automaticSendFitLabel.Location = new System.Drawing.Point(145, 182);
      this.automaticSendFitLabel.Name = "automaticSendFitLabel";
      this.automaticSendFitLabel.Size = new System.Drawing.Size(313, 24);
      this.automaticSendFitLabel.TabIndex = 18;
      this.automaticSendFitLabel.Text = "Send fit to the hearing aids automatically when a change is made";
      this.automaticSendFitLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // afcWarningDescriptionLabel
      // 
      this.afcWarningDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.afcWarningDescriptionLabel.AutoSize = true;
      this.afcWarningDescriptionLabel.Location = new System.Drawing.Point(145, 126);
      this.afcWarningDescriptionLabel.Name = "afcWarningDescriptionLabel";
      this.afcWarningDescriptionLabel.Size = new System.Drawing.Size(346, 24);
      this.afcWarningDescriptionLabel.TabIndex = 16;
      this.afcWarningDescriptionLabel.Text = "Suppress Automatic Feedback Cancellation warning at the start of fitting";
      this.afcWarningDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // legendDescriptionLabel
      // 
      this.legendDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.legendDescriptionLabel.AutoSize = true;
      this.legendDescriptionLabel.Location = new System.Drawing.Point(145, 101);
      this.legendDescriptionLabel.Name = "legendDescriptionLabel";
      this.legendDescriptionLabel.Size = new System.Drawing.Size(76, 24);
      this.legendDescriptionLabel.TabIndex = 15;
      this.legendDescriptionLabel.Text = "Display legend";
      this.legendDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // gainDescriptionLabel
      // 
      this.gainDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.gainDescriptionLabel.AutoSize = true;
      this.gainDescriptionLabel.Location = new System.Drawing.Point(145, 76);
      this.gainDescriptionLabel.Name = "gainDescriptionLabel";
      this.gainDescriptionLabel.Size = new System.Drawing.Size(99, 24);
      this.gainDescriptionLabel.TabIndex = 14;
      this.gainDescriptionLabel.Text = "Display gain curves";
      this.gainDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // valuesDescriptionLabel
      // 
      this.valuesDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.valuesDescriptionLabel.AutoSize = true;
      this.valuesDescriptionLabel.Location = new System.Drawing.Point(145, 51);
      this.valuesDescriptionLabel.Name = "valuesDescriptionLabel";
      this.valuesDescriptionLabel.Size = new System.Drawing.Size(162, 24);
      this.valuesDescriptionLabel.TabIndex = 13;
      this.valuesDescriptionLabel.Text = "Display values on various curves";
      this.valuesDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // audiogramDescriptionLabel
      // 
      this.audiogramDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.audiogramDescriptionLabel.AutoSize = true;
      this.audiogramDescriptionLabel.Location = new System.Drawing.Point(145, 26);
      this.audiogramDescriptionLabel.Name = "audiogramDescriptionLabel";
      this.audiogramDescriptionLabel.Size = new System.Drawing.Size(155, 24);
      this.audiogramDescriptionLabel.TabIndex = 12;
      this.audiogramDescriptionLabel.Text = "Show the Audiogram in dB SPL";
      this.audiogramDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // fitRangeDescriptionLabel
      // 
      this.fitRangeDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.fitRangeDescriptionLabel.AutoSize = true;
      this.fitRangeDescriptionLabel.Location = new System.Drawing.Point(145, 1);
      this.fitRangeDescriptionLabel.Name = "fitRangeDescriptionLabel";
      this.fitRangeDescriptionLabel.Size = new System.Drawing.Size(211, 24);
      this.fitRangeDescriptionLabel.TabIndex = 11;
      this.fitRangeDescriptionLabel.Text = "Show the Fit Range for the chosen product";
      this.fitRangeDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // defaultICLThreshholdDescriptionLabel
      // 
      this.defaultICLThreshholdDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.defaultICLThreshholdDescriptionLabel.AutoSize = true;
      this.defaultICLThreshholdDescriptionLabel.Location = new System.Drawing.Point(145, 207);
      this.defaultICLThreshholdDescriptionLabel.Name = "defaultICLThreshholdDescriptionLabel";
      this.defaultICLThreshholdDescriptionLabel.Size = new System.Drawing.Size(494, 30);
      this.defaultICLThreshholdDescriptionLabel.TabIndex = 19;
      this.defaultICLThreshholdDescriptionLabel.Text = "Set the Input Compression LimitingThreshold automatically. If set manually, a threshold set too high may result in distortion, and a setting too low may cause unnecessary attenuation.";
      this.defaultICLThreshholdDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // useBCForRxDescriptionLabel
      // 
      this.useBCForRxDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.useBCForRxDescriptionLabel.AutoSize = true;
      this.useBCForRxDescriptionLabel.Location = new System.Drawing.Point(145, 151);
      this.useBCForRxDescriptionLabel.Name = "useBCForRxDescriptionLabel";
      this.useBCForRxDescriptionLabel.Size = new System.Drawing.Size(465, 30);
      this.useBCForRxDescriptionLabel.TabIndex = 17;
      this.useBCForRxDescriptionLabel.Text = "Use bone conduction data in the calculation of the prescription fit. If this is not selected, cases of significant conduction loss will result in insufficient gain.";
      this.useBCForRxDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // fittingSelectionLabel
      // 
      this.fittingSelectionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.fittingSelectionLabel.AutoSize = true;
      this.fittingSelectionLabel.Location = new System.Drawing.Point(4, 313);
      this.fittingSelectionLabel.Name = "fittingSelectionLabel";
      this.fittingSelectionLabel.Size = new System.Drawing.Size(108, 59);
      this.fittingSelectionLabel.TabIndex = 28;
      this.fittingSelectionLabel.Text = "Fitting Selection Style";
      this.fittingSelectionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      // 
      // otherGroupBox
      // 
      this.otherGroupBox.Controls.Add(this.otherTableLayoutPanel);
      this.otherGroupBox.Location = new System.Drawing.Point(13, 424);
      this.otherGroupBox.Name = "otherGroupBox";
      this.otherGroupBox.Size = new System.Drawing.Size(687, 60);
      this.otherGroupBox.TabIndex = 1;
      this.otherGroupBox.TabStop = false;
      this.otherGroupBox.Text = "Other";
      // 
      // otherTableLayoutPanel
      // 
      this.otherTableLayoutPanel.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
      this.otherTableLayoutPanel.ColumnCount = 2;
      this.otherTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 21.5478F));
      this.otherTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 78.4522F));
      this.otherTableLayoutPanel.Controls.Add(this.noahlinkScanOnStartCheckBox, 0, 0);
      this.otherTableLayoutPanel.Controls.Add(this.noahlinkScanOnStartDescriptionLabel, 1, 0);
      this.otherTableLayoutPanel.Location = new System.Drawing.Point(18, 13);
      this.otherTableLayoutPanel.Name = "otherTableLayoutPanel";
      this.otherTableLayoutPanel.RowCount = 1;
      this.otherTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
      this.otherTableLayoutPanel.Size = new System.Drawing.Size(658, 28);
      this.otherTableLayoutPanel.TabIndex = 0;
      // 
      // noahlinkScanOnStartCheckBox
      // 
      this.noahlinkScanOnStartCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.noahlinkScanOnStartCheckBox.AutoSize = true;
      this.noahlinkScanOnStartCheckBox.Location = new System.Drawing.Point(4, 4);
      this.noahlinkScanOnStartCheckBox.Name = "noahlinkScanOnStartCheckBox";
      this.noahlinkScanOnStartCheckBox.Size = new System.Drawing.Size(108, 20);
      this.noahlinkScanOnStartCheckBox.TabIndex = 16;
      this.noahlinkScanOnStartCheckBox.Text = "NL Scan on Start";
      this.noahlinkScanOnStartCheckBox.UseVisualStyleBackColor = true;
      // 
      // noahlinkScanOnStartDescriptionLabel
      // 
      this.noahlinkScanOnStartDescriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
      this.noahlinkScanOnStartDescriptionLabel.AutoSize = true;
      this.noahlinkScanOnStartDescriptionLabel.Location = new System.Drawing.Point(146, 1);
      this.noahlinkScanOnStartDescriptionLabel.Name = "noahlinkScanOnStartDescriptionLabel";
      this.noahlinkScanOnStartDescriptionLabel.Size = new System.Drawing.Size(249, 26);
      this.noahlinkScanOnStartDescriptionLabel.TabIndex = 26;
      this.noahlinkScanOnStartDescriptionLabel.Text = "Automatically scan for a Noahlink device on startup";
      this.noahlinkScanOnStartDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // PreferencesView
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(707, 536);
      this.Controls.Add(this.otherGroupBox);
      this.Controls.Add(this.fittingGroupBox);
      this.Controls.Add(this.cancelButton);
      this.Controls.Add(this.saveButton);
      this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "PreferencesView";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Preferences";
      this.fittingGroupBox.ResumeLayout(false);
      this.fittingTableLayoutPanel.ResumeLayout(false);
      this.fittingTableLayoutPanel.PerformLayout();
      this.selectionMarkerPanel.ResumeLayout(false);
      this.selectionMarkerPanel.PerformLayout();
      this.otherGroupBox.ResumeLayout(false);
      this.otherTableLayoutPanel.ResumeLayout(false);
      this.otherTableLayoutPanel.PerformLayout();
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.CheckBox fitRangeCheckBox;
    private System.Windows.Forms.CheckBox audiogramCheckBox;
    private System.Windows.Forms.CheckBox useBCforRxCheckBox;
    private System.Windows.Forms.CheckBox afcWarningCheckBox;
    private System.Windows.Forms.CheckBox legendCheckBox;
    private System.Windows.Forms.CheckBox gainCheckBox;
    private System.Windows.Forms.CheckBox valuesCheckBox;
    private System.Windows.Forms.CheckBox automaticSendFitCheckBox;
    private System.Windows.Forms.CheckBox defaultICLThresholdCheckBox;
    private System.Windows.Forms.CheckBox showCRCheckBox;
    private System.Windows.Forms.CheckBox adjustKneepointsCheckBox;
    private System.Windows.Forms.Button saveButton;
    private System.Windows.Forms.Button cancelButton;
    private System.Windows.Forms.GroupBox fittingGroupBox;
    private System.Windows.Forms.TableLayoutPanel fittingTableLayoutPanel;
    private System.Windows.Forms.Label showCRDescriptionLabel;
    private System.Windows.Forms.Label adjustKneepointsDescriptionLabel;
    private System.Windows.Forms.Label defaultICLThreshholdDescriptionLabel;
    private System.Windows.Forms.Label automaticSendFitLabel;
    private System.Windows.Forms.Label useBCForRxDescriptionLabel;
    private System.Windows.Forms.Label afcWarningDescriptionLabel;
    private System.Windows.Forms.Label legendDescriptionLabel;
    private System.Windows.Forms.Label gainDescriptionLabel;
    private System.Windows.Forms.Label valuesDescriptionLabel;
    private System.Windows.Forms.Label audiogramDescriptionLabel;
    private System.Windows.Forms.Label fitRangeDescriptionLabel;
    private System.Windows.Forms.GroupBox otherGroupBox;
    private System.Windows.Forms.Label showERDescriptionLabel;
    private System.Windows.Forms.CheckBox showERCheckBox;
    private System.Windows.Forms.TableLayoutPanel otherTableLayoutPanel;
    private System.Windows.Forms.CheckBox noahlinkScanOnStartCheckBox;
    private System.Windows.Forms.Label noahlinkScanOnStartDescriptionLabel;
    private System.Windows.Forms.Label fittingSelectionLabel;
    private System.Windows.Forms.ComboBox selectedShapeComboBox;
    private System.Windows.Forms.Label selectedMarkerLabel;
    private System.Windows.Forms.Panel selectionMarkerPanel;
    private System.Windows.Forms.ComboBox selectedSizeComboBox;
    private System.Windows.Forms.CheckBox unselectedDisplayCheckBox;
    private System.Windows.Forms.ComboBox selectedColorsComboBox;
  }
}
