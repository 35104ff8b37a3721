partial class HeaderTranslator {
	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.IContainer components = null;

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
	protected override void Dispose(bool disposing) {
		if(disposing && (this.components != null)) {
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	#region Windows Form Designer generated code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent() {
		this.components = new System.ComponentModel.Container();
		this.txtStatus = new System.Windows.Forms.TextBox();
		this.flpStatus = new System.Windows.Forms.FlowLayoutPanel();
		this.cmsLevels = new System.Windows.Forms.ContextMenuStrip(this.components);
		this.selectAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.invertSelectionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
		this.cbError = new System.Windows.Forms.CheckBox();
		this.cbWarn = new System.Windows.Forms.CheckBox();
		this.cbInfo = new System.Windows.Forms.CheckBox();
		this.cbWait = new System.Windows.Forms.CheckBox();
		this.cbTrace = new System.Windows.Forms.CheckBox();
		this.cbDebug = new System.Windows.Forms.CheckBox();
		this.cbCanceled = new System.Windows.Forms.CheckBox();
		this.cbExcluded = new System.Windows.Forms.CheckBox();
		this.grbDisplayLevels = new System.Windows.Forms.GroupBox();
		this.btnSaveAs = new System.Windows.Forms.Button();
		this.svfdMain = new System.Windows.Forms.SaveFileDialog();
		this.tmrUpdate = new System.Windows.Forms.Timer(this.components);
		this.cbEphemeral = new System.Windows.Forms.CheckBox();
		this.cbFatal = new System.Windows.Forms.CheckBox();
		this.flpStatus.SuspendLayout();
		this.cmsLevels.SuspendLayout();
		this.grbDisplayLevels.SuspendLayout();
		this.SuspendLayout();
		// 
		// txtStatus
		// 
		this.txtStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
		this.txtStatus.BackColor = System.Drawing.SystemColors.Window;
		this.txtStatus.Location = new System.Drawing.Point(15, 83);
		this.txtStatus.Multiline = true;
		this.txtStatus.Name = "rtbStatus";
		this.txtStatus.ReadOnly = true;
		this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Both;
		this.txtStatus.Size = new System.Drawing.Size(819, 192);
		this.txtStatus.TabIndex = 0;
		// 
		// flpStatus
		// 
		this.flpStatus.ContextMenuStrip = this.cmsLevels;
		this.flpStatus.Controls.Add(this.cbError);
		this.flpStatus.Controls.Add(this.cbWarn);
		this.flpStatus.Controls.Add(this.cbInfo);
		this.flpStatus.Controls.Add(this.cbWait);
		this.flpStatus.Controls.Add(this.cbTrace);
		this.flpStatus.Controls.Add(this.cbDebug);
		this.flpStatus.Controls.Add(this.cbCanceled);
		this.flpStatus.Controls.Add(this.cbExcluded);
		this.flpStatus.Controls.Add(this.cbEphemeral);
		this.flpStatus.Controls.Add(this.cbFatal);
		this.flpStatus.Dock = System.Windows.Forms.DockStyle.Fill;
		this.flpStatus.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
		this.flpStatus.Location = new System.Drawing.Point(3, 16);
		this.flpStatus.Name = "flpStatus";
		this.flpStatus.Size = new System.Drawing.Size(816, 50);
		this.flpStatus.TabIndex = 1;
		// 
		// cmsLevels
		// 
		this.cmsLevels.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectAllMenuItem,
            this.invertSelectionMenuItem});
		this.cmsLevels.Name = "cmsTestBrush";
		this.cmsLevels.Size = new System.Drawing.Size(138, 48);
		// 
		// selectAllMenuItem
		// 
		this.selectAllMenuItem.Name = "selectAllMenuItem";
		this.selectAllMenuItem.Size = new System.Drawing.Size(137, 22);
		this.selectAllMenuItem.Tag = "selectAllMenuItem";
		this.selectAllMenuItem.Text = "Select All";
		this.selectAllMenuItem.Click += new System.EventHandler(this.SelectAndInvert_Click);
		// 
		// invertSelectionMenuItem
		// 
		this.invertSelectionMenuItem.Name = "invertSelectionMenuItem";
		this.invertSelectionMenuItem.Size = new System.Drawing.Size(137, 22);
		this.invertSelectionMenuItem.Tag = "invertSelectionMenuItem";
		this.invertSelectionMenuItem.Text = "Invert Selection";
		this.invertSelectionMenuItem.Click += new System.EventHandler(this.SelectAndInvert_Click);
		// 
		// cbError
		// 
		this.cbError.AutoSize = true;
		this.cbError.Checked = true;
		this.cbError.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cbError.ContextMenuStrip = this.cmsLevels;
		this.cbError.Location = new System.Drawing.Point(3, 3);
		this.cbError.Name = "cbError";
		this.cbError.Size = new System.Drawing.Size(57, 17);
		this.cbError.TabIndex = 0;
		this.cbError.Tag = "Error";
		this.cbError.Text = "Error";
		this.cbError.UseVisualStyleBackColor = true;
		this.cbError.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
		// 
		// cbWarn
		// 
		this.cbWarn.AutoSize = true;
		this.cbWarn.Checked = true;
		this.cbWarn.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cbWarn.ContextMenuStrip = this.cmsLevels;
		this.cbWarn.Location = new System.Drawing.Point(3, 26);
		this.cbWarn.Name = "cbWarn";
		this.cbWarn.Size = new System.Drawing.Size(133, 17);
		this.cbWarn.TabIndex = 1;
		this.cbWarn.Tag = "cbWarn";
		this.cbWarn.Text = "Warn";
		this.cbWarn.UseVisualStyleBackColor = true;
		this.cbWarn.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
		// 
		// cbInfo
		// 
		this.cbInfo.AutoSize = true;
		this.cbInfo.Checked = true;
		this.cbInfo.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cbInfo.ContextMenuStrip = this.cmsLevels;
		this.cbInfo.Location = new System.Drawing.Point(142, 3);
		this.cbInfo.Name = "cbInfo";
		this.cbInfo.Size = new System.Drawing.Size(169, 17);
		this.cbInfo.TabIndex = 2;
		this.cbInfo.Tag = "cbInfo";
		this.cbInfo.Text = "Info";
		this.cbInfo.UseVisualStyleBackColor = true;
		this.cbInfo.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
		// 
		// cbWait
		// 
		this.cbWait.AutoSize = true;
		this.cbWait.Checked = true;
		this.cbWait.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cbWait.ContextMenuStrip = this.cmsLevels;
		this.cbWait.Location = new System.Drawing.Point(142, 26);
		this.cbWait.Name = "cbWait";
		this.cbWait.Size = new System.Drawing.Size(115, 17);
		this.cbWait.TabIndex = 3;
		this.cbWait.Tag = "cbWait";
		this.cbWait.Text = "Wait";
		this.cbWait.UseVisualStyleBackColor = true;
		this.cbWait.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
		// 
		// cbTrace
		// 
		this.cbTrace.AutoSize = true;
		this.cbTrace.Checked = true;
		this.cbTrace.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cbTrace.ContextMenuStrip = this.cmsLevels;
		this.cbTrace.Location = new System.Drawing.Point(317, 3);
		this.cbTrace.Name = "cbTrace";
		this.cbTrace.Size = new System.Drawing.Size(53, 17);
		this.cbTrace.TabIndex = 4;
		this.cbTrace.Tag = "Trace";
		this.cbTrace.Text = "Trace";
		this.cbTrace.UseVisualStyleBackColor = true;
		this.cbTrace.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
		// 
		// cbDebug
		// 
		this.cbDebug.AutoSize = true;
		this.cbDebug.Checked = true;
		this.cbDebug.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cbDebug.ContextMenuStrip = this.cmsLevels;
		this.cbDebug.Location = new System.Drawing.Point(317, 26);
		this.cbDebug.Name = "cbDebug";
		this.cbDebug.Size = new System.Drawing.Size(66, 17);
		this.cbDebug.TabIndex = 5;
		this.cbDebug.Tag = "Debug";
		this.cbDebug.Text = "Debug";
		this.cbDebug.UseVisualStyleBackColor = true;
		this.cbDebug.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
		// 
		// cbCanceled
		// 
		this.cbCanceled.AutoSize = true;
		this.cbCanceled.Checked = true;
		this.cbCanceled.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cbCanceled.Location = new System.Drawing.Point(389, 3);
		this.cbCanceled.Name = "cbCanceled";
		this.cbCanceled.Size = new System.Drawing.Size(72, 17);
		this.cbCanceled.TabIndex = 5;
		this.cbCanceled.Tag = "Canceled";
		this.cbCanceled.Text = "Canceled";
		this.cbCanceled.UseVisualStyleBackColor = true;
		this.cbCanceled.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
		// 
		// cbExcluded
		// 
		this.cbExcluded.AutoSize = true;
		this.cbExcluded.Checked = true;
		this.cbExcluded.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cbExcluded.Location = new System.Drawing.Point(389, 26);
		this.cbExcluded.Name = "cbExcluded";
		this.cbExcluded.Size = new System.Drawing.Size(65, 17);
		this.cbExcluded.TabIndex = 5;
		this.cbExcluded.Tag = "Excluded";
		this.cbExcluded.Text = "Excluded";
		this.cbExcluded.UseVisualStyleBackColor = true;
		this.cbExcluded.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
		// 
		// grbDisplayLevels
		// 
		this.grbDisplayLevels.Controls.Add(this.flpStatus);
		this.grbDisplayLevels.Location = new System.Drawing.Point(12, 8);
		this.grbDisplayLevels.Name = "grbDisplayLevels";
		this.grbDisplayLevels.Size = new System.Drawing.Size(822, 69);
		this.grbDisplayLevels.TabIndex = 2;
		this.grbDisplayLevels.TabStop = false;
		this.grbDisplayLevels.Tag = "grbDisplayLevels";
		this.grbDisplayLevels.Text = "Levels to display";
		// 
		// btnSaveAs
		// 
		this.btnSaveAs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
		this.btnSaveAs.Location = new System.Drawing.Point(695, 283);
		this.btnSaveAs.Name = "btnSaveAs";
		this.btnSaveAs.Size = new System.Drawing.Size(139, 23);
		this.btnSaveAs.TabIndex = 3;
		this.btnSaveAs.Tag = "btnSaveAs";
		this.btnSaveAs.Text = "Save to file...";
		this.btnSaveAs.UseVisualStyleBackColor = true;
		this.btnSaveAs.Click += new System.EventHandler(this.BtnSaveAs_Click);
		// 
		// svfdMain
		// 
		this.svfdMain.DefaultExt = "txt";
		this.svfdMain.Tag = "svfdMain";
		this.svfdMain.Title = "Save log messages as";
		// 
		// tmrUpdate
		// 
		this.tmrUpdate.Interval = 1000;
		this.tmrUpdate.Tick += new System.EventHandler(this.TmrUpdate_Tick);
		// 
		// cbEphemeral
		// 
		this.cbEphemeral.AutoSize = true;
		this.cbEphemeral.Checked = true;
		this.cbEphemeral.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cbEphemeral.Location = new System.Drawing.Point(467, 3);
		this.cbEphemeral.Name = "cbephemeral";
		this.cbEphemeral.Size = new System.Drawing.Size(188, 17);
		this.cbEphemeral.TabIndex = 2;
		this.cbEphemeral.Tag = "cbephemeral";
		this.cbEphemeral.Text = "Ephemeral";
		this.cbEphemeral.UseVisualStyleBackColor = true;
		this.cbEphemeral.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
		// 
		// cbFatal
		// 
		this.cbFatal.AutoSize = true;
		this.cbFatal.Checked = true;
		this.cbFatal.CheckState = System.Windows.Forms.CheckState.Checked;
		this.cbFatal.Location = new System.Drawing.Point(467, 26);
		this.cbFatal.Name = "cbFatal";
		this.cbFatal.Size = new System.Drawing.Size(188, 17);
		this.cbFatal.TabIndex = 2;
		this.cbFatal.Tag = "cbFatal";
		this.cbFatal.Text = "Fatal Error";
		this.cbFatal.UseVisualStyleBackColor = true;
		this.cbFatal.CheckedChanged += new System.EventHandler(this.CheckBox_CheckedChanged);
		// 
		// HeaderTranslator
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(843, 318);
		this.Controls.Add(this.btnSaveAs);
		this.Controls.Add(this.txtStatus);
		this.Controls.Add(this.grbDisplayLevels);
		this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
		this.Name = "frmStatus";
		this.Tag = "frmStatus";
		this.Text = "Processing Status - DuplicateSearcherNet";
		this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmStatus_FormClosing);
		this.Shown += new System.EventHandler(this.FrmStatus_Shown);
		this.flpStatus.ResumeLayout(false);
		this.flpStatus.PerformLayout();
		this.cmsLevels.ResumeLayout(false);
		this.grbDisplayLevels.ResumeLayout(false);
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	#endregion

	private System.Windows.Forms.TextBox txtStatus;
	private System.Windows.Forms.FlowLayoutPanel flpStatus;
	private System.Windows.Forms.CheckBox cbError;
	private System.Windows.Forms.CheckBox cbWarn;
	private System.Windows.Forms.CheckBox cbInfo;
	private System.Windows.Forms.CheckBox cbWait;
	private System.Windows.Forms.CheckBox cbTrace;
	private System.Windows.Forms.CheckBox cbDebug;
	private System.Windows.Forms.GroupBox grbDisplayLevels;
	private System.Windows.Forms.Button btnSaveAs;
	private System.Windows.Forms.SaveFileDialog svfdMain;
	private System.Windows.Forms.Timer tmrUpdate;
	private System.Windows.Forms.CheckBox cbFatal;
	private System.Windows.Forms.CheckBox cbEphemeral;
	private System.Windows.Forms.CheckBox cbExcluded;
	private System.Windows.Forms.CheckBox cbCanceled;
	private System.Windows.Forms.ContextMenuStrip cmsLevels;
	private System.Windows.Forms.ToolStripMenuItem selectAllMenuItem;
	private System.Windows.Forms.ToolStripMenuItem invertSelectionMenuItem;
}
