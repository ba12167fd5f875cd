namespace TelsaNex.WinForms
{
  internal partial class MsStyleImportForm
  {
    private System.ComponentModel.IContainer components = null;

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      this.lblChooseColorScheme = new System.Windows.Forms.Label();
      this.btnCancel = new System.Windows.Forms.Button();
      this.btnOK = new System.Windows.Forms.Button();
      this.chkMSSTYLES = new System.Windows.Forms.RadioButton();
      this.chkZip = new System.Windows.Forms.RadioButton();
      this.grpFileType = new System.Windows.Forms.GroupBox();
      this.lblSelectStyle = new System.Windows.Forms.Label();
      this.btnImportZipStyle = new System.Windows.Forms.Button();
      this.lstZipStyles = new System.Windows.Forms.ListBox();
      this.btnOpenZip = new System.Windows.Forms.Button();
      this.btnImportMSSTYLE = new System.Windows.Forms.Button();
      this.cboColorScheme = new System.Windows.Forms.ComboBox();
      this.label3 = new System.Windows.Forms.Label();
      this.chkImportAllColorSchemes = new System.Windows.Forms.CheckBox();
      this.imageBoxThumbNail = new ImageBox();
      this.grpFileType.SuspendLayout();
      this.SuspendLayout();
      // 
      // lblChooseColorScheme
      // 
      this.lblChooseColorScheme.AutoEllipsis = true;
      this.lblChooseColorScheme.AutoSize = true;
      this.lblChooseColorScheme.Enabled = false;
      this.lblChooseColorScheme.Location = new System.Drawing.Point(195, 20);
      this.lblChooseColorScheme.Name = "lblChooseColorScheme";
      this.lblChooseColorScheme.Size = new System.Drawing.Size(115, 13);
      this.lblChooseColorScheme.TabIndex = 9;
      this.lblChooseColorScheme.Text = "Select a color scheme:";
      // 
      // btnCancel
      // 
      this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(515, 409);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(86, 26);
      this.btnCancel.TabIndex = 7;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      // 
      // btnOK
      // 
      this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnOK.Location = new System.Drawing.Point(423, 409);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(86, 26);
      this.btnOK.TabIndex = 6;
      this.btnOK.Text = "OK";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // chkMSSTYLES
      // 
      this.chkMSSTYLES.AutoSize = true;
      this.chkMSSTYLES.Checked = true;
      this.chkMSSTYLES.Location = new System.Drawing.Point(11, 29);
      this.chkMSSTYLES.Name = "chkMSSTYLES";
      this.chkMSSTYLES.Size = new System.Drawing.Size(84, 17);
      this.chkMSSTYLES.TabIndex = 12;
      this.chkMSSTYLES.TabStop = true;
      this.chkMSSTYLES.Text = "Msstyles file:";
      this.chkMSSTYLES.UseVisualStyleBackColor = true;
      // 
      // chkZip
      // 
      this.chkZip.AutoSize = true;
      this.chkZip.Enabled = false;
      this.chkZip.Location = new System.Drawing.Point(11, 117);
      this.chkZip.Name = "chkZip";
      this.chkZip.Size = new System.Drawing.Size(81, 17);
      this.chkZip.TabIndex = 13;
      this.chkZip.Text = "Zip archive:";
      this.chkZip.UseVisualStyleBackColor = true;
      // 
      // grpFileType
      // 
      this.grpFileType.Controls.Add(this.lblSelectStyle);
      this.grpFileType.Controls.Add(this.btnImportZipStyle);
      this.grpFileType.Controls.Add(this.lstZipStyles);
      this.grpFileType.Controls.Add(this.btnOpenZip);
      this.grpFileType.Controls.Add(this.chkZip);
      this.grpFileType.Controls.Add(this.chkMSSTYLES);
      this.grpFileType.Controls.Add(this.btnImportMSSTYLE);
      this.grpFileType.Location = new System.Drawing.Point(12, 16);
      this.grpFileType.Name = "grpFileType";
      this.grpFileType.Size = new System.Drawing.Size(174, 359);
      this.grpFileType.TabIndex = 14;
      this.grpFileType.TabStop = false;
      this.grpFileType.Text = "Style source";
      // 
      // lblSelectStyle
      // 
      this.lblSelectStyle.AutoSize = true;
      this.lblSelectStyle.Enabled = false;
      this.lblSelectStyle.Location = new System.Drawing.Point(26, 180);
      this.lblSelectStyle.Name = "lblSelectStyle";
      this.lblSelectStyle.Size = new System.Drawing.Size(73, 13);
      this.lblSelectStyle.TabIndex = 20;
      this.lblSelectStyle.Text = "Select a style:";
      // 
      // btnImportZipStyle
      // 
      this.btnImportZipStyle.Enabled = false;
      this.btnImportZipStyle.Location = new System.Drawing.Point(29, 287);
      this.btnImportZipStyle.Name = "btnImportZipStyle";
      this.btnImportZipStyle.Size = new System.Drawing.Size(86, 26);
      this.btnImportZipStyle.TabIndex = 19;
      this.btnImportZipStyle.Text = "Import...";
      this.btnImportZipStyle.UseVisualStyleBackColor = true;
      // 
      // lstZipStyles
      // 
      this.lstZipStyles.Enabled = false;
      this.lstZipStyles.FormattingEnabled = true;
      this.lstZipStyles.Items.AddRange(new object[] {
            "(none)"});
      this.lstZipStyles.Location = new System.Drawing.Point(29, 196);
      this.lstZipStyles.Name = "lstZipStyles";
      this.lstZipStyles.Size = new System.Drawing.Size(125, 82);
      this.lstZipStyles.TabIndex = 18;
      // 
      // btnOpenZip
      // 
      this.btnOpenZip.Enabled = false;
      this.btnOpenZip.Location = new System.Drawing.Point(29, 141);
      this.btnOpenZip.Name = "btnOpenZip";
      this.btnOpenZip.Size = new System.Drawing.Size(86, 26);
      this.btnOpenZip.TabIndex = 15;
      this.btnOpenZip.Text = "Open Zip...";
      this.btnOpenZip.UseVisualStyleBackColor = true;
      // 
      // btnImportMSSTYLE
      // 
      this.btnImportMSSTYLE.Location = new System.Drawing.Point(29, 53);
      this.btnImportMSSTYLE.Name = "btnImportMSSTYLE";
      this.btnImportMSSTYLE.Size = new System.Drawing.Size(86, 26);
      this.btnImportMSSTYLE.TabIndex = 14;
      this.btnImportMSSTYLE.Text = "Browse...";
      this.btnImportMSSTYLE.UseVisualStyleBackColor = true;
      this.btnImportMSSTYLE.Click += new System.EventHandler(this.btnImportMSSTYLE_Click);
      // 
      // cboColorScheme
      // 
      this.cboColorScheme.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cboColorScheme.Enabled = false;
      this.cboColorScheme.FormattingEnabled = true;
      this.cboColorScheme.Location = new System.Drawing.Point(369, 16);
      this.cboColorScheme.Name = "cboColorScheme";
      this.cboColorScheme.Size = new System.Drawing.Size(232, 21);
      this.cboColorScheme.Sorted = true;
      this.cboColorScheme.TabIndex = 19;
      this.cboColorScheme.SelectedIndexChanged += new System.EventHandler(this.cboColorScheme_SelectedIndexChanged);
      // 
      // label3
      // 
      this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.label3.Location = new System.Drawing.Point(16, 392);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(585, 2);
      this.label3.TabIndex = 112;
      // 
      // chkImportAllColorSchemes
      // 
      this.chkImportAllColorSchemes.AutoSize = true;
      this.chkImportAllColorSchemes.Checked = true;
      this.chkImportAllColorSchemes.CheckState = System.Windows.Forms.CheckState.Checked;
      this.chkImportAllColorSchemes.Enabled = false;
      this.chkImportAllColorSchemes.Location = new System.Drawing.Point(21, 415);
      this.chkImportAllColorSchemes.Name = "chkImportAllColorSchemes";
      this.chkImportAllColorSchemes.Size = new System.Drawing.Size(139, 17);
      this.chkImportAllColorSchemes.TabIndex = 113;
      this.chkImportAllColorSchemes.Text = "Import all color schemes";
      this.chkImportAllColorSchemes.UseVisualStyleBackColor = true;
      // 
      // imageBoxThumbNail
      // 
      this.imageBoxThumbNail.BackColor = System.Drawing.Color.White;
      this.imageBoxThumbNail.BorderColor = System.Drawing.SystemColors.ControlDark;
      this.imageBoxThumbNail.BorderWidth = 1;
      this.imageBoxThumbNail.CaptionHeight = 0;
      this.imageBoxThumbNail.DoubleBuffered = true;
      this.imageBoxThumbNail.HideSelection = true;
      this.imageBoxThumbNail.ImagePadding = 8;
      this.imageBoxThumbNail.ImageQuality = ImageBoxRenderQuality.HighQuality;
      this.imageBoxThumbNail.Location = new System.Drawing.Point(194, 49);
      this.imageBoxThumbNail.Name = "imageBoxThumbNail";
      this.imageBoxThumbNail.Selectable = false;
      this.imageBoxThumbNail.SelectedColor = System.Drawing.SystemColors.Highlight;
      this.imageBoxThumbNail.ShowCaption = false;
      this.imageBoxThumbNail.Size = new System.Drawing.Size(407, 326);
      this.imageBoxThumbNail.TabIndex = 20;
      // 
      // MsStyleImportForm
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(611, 447);
      this.Controls.Add(this.chkImportAllColorSchemes);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.imageBoxThumbNail);
      this.Controls.Add(this.cboColorScheme);
      this.Controls.Add(this.grpFileType);
      this.Controls.Add(this.lblChooseColorScheme);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Name = "MsStyleImportForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Import Microsoft Visual Style";
      this.grpFileType.ResumeLayout(false);
      this.grpFileType.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Label lblChooseColorScheme;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Button btnOK;
    private System.Windows.Forms.RadioButton chkMSSTYLES;
    private System.Windows.Forms.RadioButton chkZip;
    private System.Windows.Forms.GroupBox grpFileType;
    private System.Windows.Forms.Button btnImportMSSTYLE;
    private System.Windows.Forms.Button btnOpenZip;
    private System.Windows.Forms.ListBox lstZipStyles;
    private System.Windows.Forms.Label lblSelectStyle;
    private System.Windows.Forms.Button btnImportZipStyle;
    private System.Windows.Forms.ComboBox cboColorScheme;
    private ImageBox imageBoxThumbNail;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.CheckBox chkImportAllColorSchemes;
  }
}
