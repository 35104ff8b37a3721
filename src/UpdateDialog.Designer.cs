using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

partial class UpdateDialog
{
    // Form overrides dispose to clean up the component list.
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    ///     Required method for Designer support - do not modify
    ///     the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        tableLayoutPanel = new TableLayoutPanel();
        labelVersion = new Label();
        lbProduct = new Label();
        lbCopyright = new Label();
        lbComment = new Label();
        pictureBox = new PictureBox();
        panel = new Panel();
        labelResult = new Label();
        txResult = new TextBox();
        panelDescription = new Panel();
        labelDescription = new Label();
        txDescription = new TextBox();
        lbUrl = new LinkLabel();
        panelStartup = new Panel();
        cmLicense = new Button();
        cmAllProcesses = new Button();
        pbAllProcesses = new Button();
        cmLicensed = new Button();
        panelWeb = new Panel();
        pbLicenseFile = new PictureBox();
        webUrl = new Label();
        panel1 = new Panel();
        cmClose = new Button();
        btTest = new Button();
        ofdLang = new OpenFileDialog();
        tableLayoutPanel.SuspendLayout();
        ((ISupportInitialize)pictureBox).BeginInit();
        panel.SuspendLayout();
        panelDescription.SuspendLayout();
        panelStartup.SuspendLayout();
        panelWeb.SuspendLayout();
        ((ISupportInitialize)pbLicenseFile).BeginInit();
        panel1.SuspendLayout();
        SuspendLayout();
        // 
        // tableLayoutPanel
        // 
        tableLayoutPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        tableLayoutPanel.ColumnCount = 2;
        tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 9.11271f));
        tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 90.88729f));
        tableLayoutPanel.Controls.Add(labelVersion, 1, 2);
        tableLayoutPanel.Controls.Add(lbProduct, 1, 0);
        tableLayoutPanel.Controls.Add(lbCopyright, 1, 1);
        tableLayoutPanel.Controls.Add(lbComment, 1, 4);
        tableLayoutPanel.Controls.Add(pictureBox, 0, 0);
        tableLayoutPanel.Controls.Add(panel, 1, 6);
        tableLayoutPanel.Controls.Add(panelDescription, 1, 7);
        tableLayoutPanel.Controls.Add(lbUrl, 1, 5);
        tableLayoutPanel.Controls.Add(panelStartup, 1, 8);
        tableLayoutPanel.Controls.Add(panelWeb, 1, 3);
        tableLayoutPanel.Location = new Point(7, 5);
        tableLayoutPanel.Margin = new Padding(4);
        tableLayoutPanel.Name = "tableLayoutPanel";
        tableLayoutPanel.RowCount = 9;
        tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
        tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
        tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
        tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
        tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
        tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
        tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 84F));
        tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 89F));
        tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 86F));
        tableLayoutPanel.Size = new Size(585, 425);
        tableLayoutPanel.TabIndex = 0;
        // 
        // labelVersion
        // 
        labelVersion.Dock = DockStyle.Fill;
        labelVersion.Location = new Point(61, 60);
        labelVersion.Margin = new Padding(8, 0, 4, 0);
        labelVersion.MaximumSize = new Size(0, 21);
        labelVersion.Name = "labelVersion";
        labelVersion.Size = new Size(520, 21);
        labelVersion.TabIndex = 32;
        labelVersion.Text = "Версия: ";
        labelVersion.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // lbProduct
        // 
        lbProduct.Dock = DockStyle.Fill;
        lbProduct.Location = new Point(61, 0);
        lbProduct.Margin = new Padding(8, 0, 4, 0);
        lbProduct.MaximumSize = new Size(0, 21);
        lbProduct.Name = "lbProduct";
        lbProduct.Size = new Size(520, 21);
        lbProduct.TabIndex = 19;
        lbProduct.Text = "Product Name";
        lbProduct.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // lbCopyright
        // 
        lbCopyright.Dock = DockStyle.Fill;
        lbCopyright.Location = new Point(61, 30);
        lbCopyright.Margin = new Padding(8, 0, 4, 0);
        lbCopyright.MaximumSize = new Size(0, 21);
        lbCopyright.Name = "lbCopyright";
        lbCopyright.Size = new Size(520, 21);
        lbCopyright.TabIndex = 0;
        lbCopyright.Text = "(c) Sample Author";
        lbCopyright.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // lbComment
        // 
        lbComment.Dock = DockStyle.Fill;
        lbComment.Location = new Point(61, 122);
        lbComment.Margin = new Padding(8, 0, 4, 0);
        lbComment.MaximumSize = new Size(0, 21);
        lbComment.Name = "lbComment";
        lbComment.Padding = new Padding(0, 5, 0, 0);
        lbComment.Size = new Size(520, 21);
        lbComment.TabIndex = 22;
        lbComment.Text = "Comments";
        lbComment.TextAlign = ContentAlignment.MiddleLeft;
        // 
        // pictureBox
        // 
        pictureBox.Location = new Point(4, 4);
        pictureBox.Margin = new Padding(4);
        pictureBox.Name = "pictureBox";
        tableLayoutPanel.SetRowSpan(pictureBox, 3);
        pictureBox.Size = new Size(43, 39);
        pictureBox.TabIndex = 26;
        pictureBox.TabStop = false;
        // 
        // panel
        // 
        panel.AllowDrop = true;
        panel.Controls.Add(labelResult);
        panel.Controls.Add(txResult);
        panel.Dock = DockStyle.Fill;
        panel.Location = new Point(57, 186);
        panel.Margin = new Padding(4);
        panel.Name = "panel";
        panel.Size = new Size(524, 76);
        panel.TabIndex = 28;
        panel.DragOver += (_, e) =>
        {
            _ = e.Data;
        };
        // 
        // labelResult
        // 
        labelResult.AutoSize = true;
        labelResult.Font = new Font(@"Microsoft Sans Serif", 8.25F, FontStyle.Bold);
        labelResult.Location = new Point(-4, 0);
        labelResult.Margin = new Padding(4, 0, 4, 0);
        labelResult.Name = "labelResult";
        labelResult.Size = new Size(97, 17);
        labelResult.TabIndex = 33;
        labelResult.Tag = "0";
        labelResult.Text = "labelResult";
        labelResult.Visible = false;
        // 
        // txResult
        // 
        txResult.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        txResult.Location = new Point(4, 20);
        txResult.Margin = new Padding(8, 4, 4, 4);
        txResult.Multiline = true;
        txResult.Name = "txResult";
        txResult.ReadOnly = true;
        txResult.ScrollBars = ScrollBars.Both;
        txResult.Size = new Size(513, 56);
        txResult.TabIndex = 34;
        txResult.TabStop = false;
        txResult.Tag = "";
        txResult.Visible = false;
        // 
        // panelDescription
        // 
        panelDescription.Controls.Add(labelDescription);
        panelDescription.Controls.Add(txDescription);
        panelDescription.Dock = DockStyle.Fill;
        panelDescription.Location = new Point(57, 270);
        panelDescription.Margin = new Padding(4);
        panelDescription.Name = "panelDescription";
        panelDescription.Size = new Size(524, 81);
        panelDescription.TabIndex = 30;
        // 
        // labelDescription
        // 
        labelDescription.AutoSize = true;
        labelDescription.Location = new Point(0, 0);
        labelDescription.Margin = new Padding(4, 0, 4, 0);
        labelDescription.Name = "labelDescription";
        labelDescription.Size = new Size(75, 16);
        labelDescription.TabIndex = 24;
        labelDescription.Tag = "Description";
        labelDescription.Text = "Description";
        // 
        // txDescription
        // 
        txDescription.Location = new Point(0, 20);
        txDescription.Margin = new Padding(8, 4, 4, 4);
        txDescription.Multiline = true;
        txDescription.Name = "txDescription";
        txDescription.ReadOnly = true;
        txDescription.ScrollBars = ScrollBars.Both;
        txDescription.Size = new Size(520, 57);
        txDescription.TabIndex = 23;
        txDescription.TabStop = false;
        txDescription.Tag = "";
        txDescription.Text = "Description";
        // 
        // lbUrl
        // 
        lbUrl.Dock = DockStyle.Fill;
        lbUrl.Location = new Point(64, 152);
        lbUrl.Margin = new Padding(11, 0, 4, 0);
        lbUrl.Name = "lbUrl";
        lbUrl.Size = new Size(517, 30);
        lbUrl.TabIndex = 27;
        lbUrl.TabStop = true;
        lbUrl.Text = "URL:";
        lbUrl.LinkClicked += (_, e) =>
        {
            if (e.Link?.LinkData is string s)
                try
                {
                    FileOpener.OpenWithDesktop(s);
                }
                catch (Exception exception)
                {
                    ErrorLogger.LogError(exception, "Failed to open the link");
                }
        };
        // 
        // panelStartup
        // 
        panelStartup.Controls.Add(cmLicense);
        panelStartup.Controls.Add(cmAllProcesses);
        panelStartup.Controls.Add(pbAllProcesses);
        panelStartup.Controls.Add(cmLicensed);
        panelStartup.Location = new Point(57, 359);
        panelStartup.Margin = new Padding(4);
        panelStartup.Name = "panelStartup";
        panelStartup.Size = new Size(517, 69);
        panelStartup.TabIndex = 33;
        // 
        // cmLicense
        // 
        cmLicense.FlatAppearance.BorderSize = 0;
        cmLicense.FlatAppearance.MouseDownBackColor = SystemColors.Control;
        cmLicense.FlatAppearance.MouseOverBackColor = SystemColors.Control;
        cmLicense.FlatStyle = FlatStyle.Flat;
        cmLicense.Image = ImageResources.Key_grey_16;
        cmLicense.Location = new Point(160, 4);
        cmLicense.Margin = new Padding(4);
        cmLicense.Name = "cmLicense";
        cmLicense.Size = new Size(155, 55);
        cmLicense.TabIndex = 32;
        cmLicense.Tag = "1";
        cmLicense.UseVisualStyleBackColor = true;
        cmLicense.Click += ChooseLicenseFile;
        // 
        // cmAllProcesses
        // 
        cmAllProcesses.FlatAppearance.BorderSize = 0;
        cmAllProcesses.FlatAppearance.MouseDownBackColor = SystemColors.Control;
        cmAllProcesses.FlatAppearance.MouseOverBackColor = SystemColors.Control;
        cmAllProcesses.FlatStyle = FlatStyle.Flat;
        cmAllProcesses.Image = ImageResources.shield_16;
        cmAllProcesses.Location = new Point(0, 4);
        cmAllProcesses.Margin = new Padding(4);
        cmAllProcesses.Name = "cmAllProcesses";
        cmAllProcesses.Size = new Size(152, 55);
        cmAllProcesses.TabIndex = 29;
        cmAllProcesses.UseVisualStyleBackColor = true;
        cmAllProcesses.Click += ChooseLicenseFile;
        // 
        // pbAllProcesses
        // 
        pbAllProcesses.FlatAppearance.BorderSize = 0;
        pbAllProcesses.FlatAppearance.MouseDownBackColor = SystemColors.Control;
        pbAllProcesses.FlatAppearance.MouseOverBackColor = SystemColors.Control;
        pbAllProcesses.FlatStyle = FlatStyle.Flat;
        pbAllProcesses.Image = ImageResources.shield_bot;
        pbAllProcesses.Location = new Point(402, 4);
        pbAllProcesses.Margin = new Padding(4);
        pbAllProcesses.Name = "pbAllProcesses";
        pbAllProcesses.Size = new Size(71, 55);
        pbAllProcesses.TabIndex = 32;
        pbAllProcesses.Tag = "1";
        pbAllProcesses.UseVisualStyleBackColor = true;
        pbAllProcesses.Visible = false;
        pbAllProcesses.Click += ChooseLicenseFile;
        // 
        // cmLicensed
        // 
        cmLicensed.FlatAppearance.BorderSize = 0;
        cmLicensed.FlatAppearance.MouseDownBackColor = SystemColors.Control;
        cmLicensed.FlatAppearance.MouseOverBackColor = SystemColors.Control;
        cmLicensed.FlatStyle = FlatStyle.Flat;
        cmLicensed.Image = ImageResources.key_16;
        cmLicensed.Location = new Point(307, 4);
        cmLicensed.Margin = new Padding(4);
        cmLicensed.Name = "cmLicensed";
        cmLicensed.Size = new Size(71, 55);
        cmLicensed.TabIndex = 32;
        cmLicensed.Tag = "1";
        cmLicensed.UseVisualStyleBackColor = true;
        cmLicensed.Click += ChooseLicenseFile;
        // 
        // panelWeb
        // 
        panelWeb.Controls.Add(pbLicenseFile);
        panelWeb.Controls.Add(webUrl);
        panelWeb.Dock = DockStyle.Fill;
        panelWeb.Location = new Point(57, 94);
        panelWeb.Margin = new Padding(4);
        panelWeb.Name = "panelWeb";
        panelWeb.Size = new Size(524, 24);
        panelWeb.TabIndex = 35;
        // 
        // pbLicenseFile
        // 
        pbLicenseFile.Location = new Point(437, 0);
        pbLicenseFile.Margin = new Padding(4, 6, 4, 4);
        pbLicenseFile.Name = "pbLicenseFile";
        pbLicenseFile.Padding = new Padding(0, 4, 0, 0);
        pbLicenseFile.Size = new Size(65, 50);
        pbLicenseFile.TabIndex = 34;
        pbLicenseFile.TabStop = false;
        // 
        // webUrl
        // 
        webUrl.AutoSize = true;
        webUrl.Location = new Point(4, 0);
        webUrl.Margin = new Padding(8, 0, 4, 0);
        webUrl.MaximumSize = new Size(0, 21);
        webUrl.Name = "webUrl";
        webUrl.Padding = new Padding(0, 5, 0, 0);
        webUrl.Size = new Size(64, 21);
        webUrl.TabIndex = 21;
        webUrl.Text = "label11";
        webUrl.TextAlign = ContentAlignment.BottomLeft;
        // 
        // panel1
        // 
        panel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        panel1.Controls.Add(btTest);
        panel1.Controls.Add(cmClose);
        panel1.Location = new Point(63, 437);
        panel1.Margin = new Padding(4);
        panel1.Name = "panel1";
        panel1.Size = new Size(525, 32);
        panel1.TabIndex = 31;
        // 
        // btTest
        // 
        btTest.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btTest.AutoSize = true;
        btTest.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        btTest.Location = new Point(4, 2);
        btTest.Margin = new Padding(4);
        btTest.Name = "btTest";
        btTest.Size = new Size(146, 26);
        btTest.TabIndex = 24;
        btTest.Tag = "3";
        btTest.Text = "test";
        btTest.Click += LoadKeyFile;
        // 
        // cmClose
        // 
        cmClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        cmClose.DialogResult = DialogResult.Cancel;
        cmClose.Location = new Point(411, 0);
        cmClose.Margin = new Padding(4);
        cmClose.Name = "cmClose";
        cmClose.Size = new Size(111, 28);
        cmClose.TabIndex = 24;
        cmClose.Tag = "Close";
        cmClose.Text = "Close";
        // 
        // ofdLang
        // 
        ofdLang.DefaultExt = "key";
        ofdLang.Filter = "Key files (*.key)|*.key|All files (*.*)|*.*";
        // 
        // AboutBox
        // 
        AutoScaleDimensions = new SizeF(8F, 16F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(596, 479);
        Controls.Add(tableLayoutPanel);
        Controls.Add(panel1);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Margin = new Padding(4);
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "AboutBox";
        Padding = new Padding(12, 11, 12, 11);
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "AboutBox";
        tableLayoutPanel.ResumeLayout(false);
        ((ISupportInitialize)pictureBox).EndInit();
        panel.ResumeLayout(false);
        panel.PerformLayout();
        panelDescription.ResumeLayout(false);
        panelDescription.PerformLayout();
        panelStartup.ResumeLayout(false);
        panelWeb.ResumeLayout(false);
        panelWeb.PerformLayout();
        ((ISupportInitialize)pbLicenseFile).EndInit();
        panel1.ResumeLayout(false);
        panel1.PerformLayout();
        ResumeLayout(false);
    }

    private Button pbAllProcesses;

    private Panel panel;

    private Label labelResult;

    private Panel panelDescription;

    private Label labelDescription;

    private TextBox txDescription;

    private Panel panelStartup;

    private Button cmLicense;

    private Button cmLicensed;

    private Button cmAllProcesses;

    private Button btTest;

    private Panel panelWeb;

    private PictureBox pbLicenseFile;

    private Panel panel1;

    private PictureBox pictureBox;

    private TextBox txResult;

    private IContainer components;

    private LinkLabel lbUrl;

    private Label lbProduct;

    private Label labelVersion;

    private Label lbCopyright;

    private Label lbComment;

    private Label webUrl;

    private TableLayoutPanel tableLayoutPanel;

    private Button cmClose;

    private OpenFileDialog ofdLang;

    #endregion
}
