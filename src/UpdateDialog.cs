/*
 * Builds an information dialog and, when a key file is present, shows its details. The constructor
 * fills the controls that InitializeComponent creates from assembly attributes, localized labels
 * and runtime facts. If a token record is loaded with its required keys, the constructor also
 * fills a license summary. The test button runs LoadKeyFile, which checks a chosen key file and
 * copies it into the data folder, then starts the application again. The four startup buttons all
 * go to ChooseLicenseFile, and translations are matched to controls through their Tag strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

internal sealed partial class UpdateDialog : Form, ILocalizable
{
    public UpdateDialog()
    {
        InitializeComponent();
        Text = string.Format(CultureInfo.CurrentCulture, Labels.About_Title, AssemblyTitle);
        // Doubling "&" makes the label show a literal ampersand instead of treating it as a
        // mnemonic marker.
        lbProduct.Text = AssemblyProduct.Replace("&", "&&");
        if (FileAttributeHelper.IsElevated) lbProduct.Text += @" (*)";
        lbCopyright.Text = string.Format(CultureInfo.CurrentCulture, Labels.About_Version, Bootstrapper.InformationalVersion);
        // IntPtr.Size is in bytes, so a size of 8 gives "64-bit" and 4 gives "32-bit".
        labelVersion.Text = "For .NET " + RuntimeInformation.FrameworkDescription + " (" + IntPtr.Size * 8 + "-bit)";
        webUrl.Text = AssemblyCopyright;
        lbComment.Text = AssemblyCompany;
        txDescription.Text = AssemblyDescription;
        labelResult.Text = Labels.About_LicenseHeader;
        labelDescription.Text = Labels.About_DescriptionHeader;
        // webUrl is AutoSize, so its Right edge depends on the text set above. The image has to be
        // placed after that text is assigned, 10 pixels past its end.
        pbLicenseFile.Left = webUrl.Right + 10;
        MainForm.ApplyMainStyle(this);
        pictureBox.Image = MainForm.Instance?.Icon?.ToBitmap();
        pbLicenseFile.Image = ImageResources.License;
        // Runs after the defaults are set, so translated texts replace them. Only controls whose
        // Tag has a translation change.
        if (Localizer.CustomTranslations != null) ApplyTranslations(Localizer.CustomTranslations);
        if (lbUrl.Text.Length >= 0)
        {
            lbUrl.Text = @"URL: " + UpdateManager.ProductSiteUrl;
            // "URL: " is five characters, so starting the link at 5 leaves only the address
            // clickable. LinkData holds the string that the LinkClicked handler opens.
            lbUrl.Links[0].Start = 5;
            lbUrl.Links[0].LinkData = UpdateManager.ProductSiteUrl;
        }
        cmLicensed.Visible = Localizer.IsEnglishLanguage();
        TokenRecord? tokenRecord = KeyFileLoader.LoadTokenRecord();
        // Without a record that has the required keys, the result label and box stay hidden and
        // the constructor ends here.
        if (tokenRecord?.HasRequiredKeys() != true) return;
        // The panel is emptied and both controls are added back and made visible, so only the
        // license block shows.
        panel.Controls.Clear();
        panel.Controls.Add(labelResult);
        labelResult.Visible = true;
        panel.Controls.Add(txResult);
        txResult.Visible = true;
        StringBuilder sb = new(64);
        sb.AppendLine(tokenRecord.GetKindText());
        if (tokenRecord.TryGetNonEmpty(@"ModificationTime", out string? value))
            sb.AppendLine(value);
        if (tokenRecord.TryGetNonEmpty(@"Computer", out value))
        {
            string st = value;
            // A failed parse leaves n at 0. So "1", "0" or non-numeric text all give the
            // single-computer line, while "3" gives the formatted line with 3.
            _ = int.TryParse(st, out int n);
            if (n <= 1)
                sb.AppendLine(Labels.About_Computer1);
            else
                sb.AppendFormatLine(Labels.About_Computer, st, null, null);
        }

        // A record that is not expired adds an expiry line only when it also has a SerialNumber;
        // otherwise it adds nothing here. An expired record adds the About_Current line instead.
        if (!tokenRecord.IsExpired())
        {
            if (tokenRecord.TryGetNonEmpty("SerialNumber", out value))
                sb.AppendFormatLine(Labels.About_NrLicense, tokenRecord.GetExpiry().ToString(CultureInfo.CurrentCulture), null, null);
        }
        else
        {
            sb.AppendLine(Labels.About_Current);
        }

        // The last line is appended without a line break, so the text box does not end with an
        // empty line.
        sb.AppendFormat(@"{0}: {1}", @"Mac", tokenRecord.GetIdText());
        txResult.Text = sb.ToString();
    }

    /// <summary>
    ///     Получить название этого продукта
    /// </summary>
    public static string? AssemblyTitle
    {
        get
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            if (attributes.Length > 0)
            {
                AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                if (StringUtil.IsNotEmpty(titleAttribute.Title)) return titleAttribute.Title;
            }

            // If the title attribute is missing or empty, the assembly file name without its
            // extension is used.
            return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
        }
    }

    /// <summary>
    ///     Получить версию этой сборки
    /// </summary>
    public static string AssemblyVersion => CoreExtensions.VersionToString(Assembly.GetExecutingAssembly().GetName().Version) ?? "";

    /// <summary>
    ///     Получить описание этого продукта
    /// </summary>
    public static string? AssemblyDescription
    {
        get
        {
            // A non-empty localized About_WebSite label takes priority over the assembly
            // description attribute.
            if (StringUtil.IsNotEmpty(Labels.About_WebSite)) return Labels.About_WebSite;
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            if (attributes.Length == 0) return string.Empty;
            return ((AssemblyDescriptionAttribute)attributes[0]).Description;
        }
    }

    /// <summary>
    ///     Получить название продукта
    /// </summary>
    public static string? AssemblyProduct
    {
        get
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (attributes.Length == 0) return string.Empty;
            return ((AssemblyProductAttribute)attributes[0]).Product;
        }
    }

    /// <summary>
    ///     Получить авторские права
    /// </summary>
    public static string? AssemblyCopyright
    {
        get
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (attributes.Length == 0) return string.Empty;
            return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
        }
    }

    /// <summary>
    ///     Получить наименование компании
    /// </summary>
    public static string? AssemblyCompany
    {
        get
        {
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            if (attributes.Length == 0) return string.Empty;
            return ((AssemblyCompanyAttribute)attributes[0]).Company;
        }
    }

    private void ChooseLicenseFile(object sender, EventArgs e)
    {
        // All four startup buttons share this handler and pass themselves as sender to
        // MainForm.StartInfo.
        MainForm.Instance?.StartInfo(sender, null);
    }

    private void LoadKeyFile(object sender, EventArgs e)
    {
        if (ofdLang.ShowDialog() != DialogResult.OK) return;
        try
        {
            FileInfo fileInfo = new(ofdLang.FileName);
            // Files over 1,000,000 bytes are rejected before any reading.
            if (fileInfo.Length > 1000000L)
            {
                MessageBox.Show(Labels.About_InvalidKeyFile);
                return;
            }

            byte[] data = File.ReadAllBytes(ofdLang.FileName);
            // The last 4 bytes must read as the integer 5. A file shorter than 4 bytes makes
            // BitConverter throw, and the outer catch handles it.
            if (BitConverter.ToInt32(data, data.Length - 4) != 5)
            {
                MessageBox.Show(Labels.About_InvalidKeyFile);
                return;
            }

            // The signature covers every byte except the last 8. For a 100-byte file, bytes 0–91
            // are hashed, bytes 92–95 must equal the signature, and 96–99 hold the trailing value.
            int signature = GetMD5Signature(data, 0, data.Length - 8);
            if (BitConverter.ToInt32(data, data.Length - 8) != signature)
            {
                ErrorLogger.LogWarning("Key file '" + ofdLang.FileName + "' is not valid");
                MessageBox.Show(Labels.About_InvalidKeyFile);
                return;
            }

            string keyFolder = NativePath.GetFullPath(AppMode.DataFolder);
            // If an existing .key file has the same length and identical bytes, the method returns
            // silently: no copy and no restart. A failure while comparing one file is logged and
            // the loop moves on to the next.
            foreach (string existing in DirectoryFiles.GetFilesMatching(keyFolder, "*.key"))
            {
                try
                {
                    FileInfo existingInfo = new(existing);
                    if (existingInfo.Length == data.Length)
                    {
                        byte[] existingData = File.ReadAllBytes(existing);
                        if (HashComparers.CompareBytes(data, existingData, data.Length) == 0) return;
                    }
                }
                catch (Exception compareException)
                {
                    ErrorLogger.LogError(compareException, "Failed to compare key files");
                }
            }

            try
            {
                // The copy keeps the chosen file's name, and WriteAllBytes overwrites a key of
                // that name already in the folder.
                string target = Path.Combine(keyFolder, Path.GetFileName(ofdLang.FileName));
                ErrorLogger.LogInfo("Copying key file to '" + target + "'");
                File.WriteAllBytes(target, data);
                ErrorLogger.LogInfo("Key file copied, restarting");
                // Application.Exit closes the forms and returns, so the next line still launches a
                // new instance of the executable.
                Application.Exit();
                Process.Start(Application.ExecutablePath);
            }
            catch (Exception copyException)
            {
                ErrorLogger.LogError(copyException, "Failed to copy key file: '" + copyException.Message + "'");
                MessageBox.Show(copyException.Message, Labels.About_ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        catch (Exception exception)
        {
            ErrorLogger.LogError(exception, "Failed to load key file");
            MessageBox.Show(exception.Message);
        }
    }

    public void ApplyTranslations(Dictionary<string, string> translations)
    {
        foreach (Control control in GetTranslatableControls())
        {
            // The control's Tag string is the translation key, for example "Close" for cmClose.
            OptionalText translation = Localizer.TranslateWith(translations, control.Tag as string, null, null);
            if (translation.IsPresent()) control.Text = OptionalText.GetText(translation);
        }
    }

    public void ExportControlTexts(TranslationContext context)
    {
        // Uses the same control list as ApplyTranslations, so exported keys and applied keys stay
        // in step.
        foreach (Control control in GetTranslatableControls()) context.AddText(control.Tag as string, control.Text);
    }

    /// <summary>
    ///     Возвращает элементы формы для перевода
    /// </summary>
    private IEnumerable<Control> GetTranslatableControls()
    {
        return new Control[] { this, cmClose, btTest };
    }

    internal static int GetMD5Signature(byte[] buff, int offset, int length)
    {
        byte[] array = MD5.Create().ComputeHash(buff, offset, length);
        byte last = array[15];
        // The 16-byte MD5 digest is folded into one int: bytes 0–3 form the base value,
        // little-endian. For digest bytes 0–3 of 01 00 00 00, int32 is 1.
        int int32 = (array[3] << 24) | (array[2] << 16) | (array[1] << 8) | array[0];
        ushort val0 = (ushort)((array[5] << 8) | array[4]);
        ushort val1 = (ushort)((array[7] << 8) | array[6]);
        byte val2 = array[10];
        // The base value is XORed with bytes 5,4 (upper half) joined to bytes 7,6 (lower half),
        // then with byte 10 in the top byte and byte 15 in the low byte. Bytes 8, 9 and 11–14 do
        // not affect the result.
        return int32 ^ ((val0 << 16) | val1) ^ ((val2 << 24) | last);
    }
}
