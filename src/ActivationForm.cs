/*
 * Lets the user paste license text and installs it. Each edit scans the text for base64 blocks and
 * enables OK only for a decoded block of at least 200 bytes whose last Int32 is 5 and whose
 * previous Int32 equals the checksum of all earlier bytes. OK writes that block to the data folder
 * under a new "$"-prefixed GUID name, unless an identical file exists, then restarts the
 * application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;

internal sealed class ActivationForm : Form, ILocalizable
{
	/// <summary>
	/// Set only when a block passes the check, and reset to null on every text change.
	/// </summary>
	private byte[] licenseData;

	private IContainer components;

	private TextBox inputBox;

	private Button okButton;

	public ActivationForm()
	{
		InitializeComponent();
		MainForm.ApplyMainStyle(this);
		if (Localizer.CustomTranslations != null)
		{
			ApplyTranslations(Localizer.CustomTranslations);
		}
	}

	/// <summary>
	/// Hashes the range with MD5, wraps the 16-byte digest as a Guid and reduces it to that Guid's
	/// int hash code.
	/// </summary>
	private static int ComputeChecksum(byte[] data, int offset, int count)
	{
		return new Guid(MD5.Create().ComputeHash(data, offset, count)).GetHashCode();
	}

	public void ApplyTranslations(Dictionary<string, string> translations)
	{
		foreach (Control c in GetLocalizableControls())
		{
			OptionalText i = Localizer.TranslateWith(translations, c.Tag as string, null, null);
			if (OptionalTextExtensions.IsPresent(i))
			{
				c.Text = OptionalText.GetValue(i);
			}
		}
	}

	public void ExportControlTexts(TranslationContext context)
	{
		foreach (Control c in GetLocalizableControls())
		{
			context.AddText(c.Tag as string, c.Text);
		}
	}

	private IEnumerable<Control> GetLocalizableControls()
	{
		// The input box has no Tag, so only the form title and the OK button are translated.
		return new Control[2] { this, okButton };
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		inputBox = new TextBox();
		okButton = new Button();
		SuspendLayout();
		inputBox.Location = new System.Drawing.Point(1, 1);
		inputBox.Multiline = true;
		inputBox.Name = "";
		inputBox.Size = new System.Drawing.Size(282, 151);
		inputBox.TabIndex = 0;
		inputBox.TextChanged += delegate
		{
			licenseData = null;
			okButton.Enabled = false;
			try
			{
				string text = inputBox.Text;
				if (text.Length < 300)
				{
					return;
				}
				foreach (Match item in Regex.Matches(text, StringTable.Get(1908)))
				{
					byte[] array = Convert.FromBase64String(item.Groups[StringTable.Get(1909)].Value);
					if (array.Length >= 200)
					{
						if (BitConverter.ToInt32(array, array.Length - 4) != 5)
						{
							break;
						}
						int num = ComputeChecksum(array, 0, array.Length - 8);
						int num2 = BitConverter.ToInt32(array, array.Length - 8);
						okButton.Enabled = num2 == num;
						if (okButton.Enabled)
						{
							licenseData = array;
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLogger.Log(ex, StringTable.Get(1910));
			}
		};
		okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		okButton.DialogResult = DialogResult.OK;
		okButton.Enabled = false;
		okButton.Location = new System.Drawing.Point(208, 158);
		okButton.Name = "";
		okButton.Size = new System.Drawing.Size(75, 23);
		okButton.TabIndex = 1;
		okButton.Tag = StringTable.Get(929);
		okButton.Text = StringTable.Get(929);
		okButton.UseVisualStyleBackColor = true;
		okButton.Click += delegate
		{
			if (licenseData == null)
			{
				return;
			}
			foreach (string item in DirectoryFiles.GetFilesMatching(NativePath.Resolve(AppMode.DataFolder), StringTable.Get(1866)))
			{
				try
				{
					FileInfo fileInfo = new FileInfo(item);
					if (fileInfo.Length != licenseData.Length)
					{
						continue;
					}
					byte[] buffer = File.ReadAllBytes(item);
					if (HashComparers.CompareBytes(licenseData, buffer, licenseData.Length) == 0)
					{
						return;
					}
				}
				catch (Exception ex)
				{
					ErrorLogger.Log(ex, StringTable.Get(1911));
				}
			}
			try
			{
				string path = "$" + Guid.NewGuid().ToString() + StringTable.Get(1912);
				File.WriteAllBytes(Path.Combine(NativePath.Resolve(AppMode.DataFolder), path), licenseData);
				Application.Exit();
				Process.Start(Application.ExecutablePath);
			}
			catch (Exception ex2)
			{
				MessageBox.Show(ex2.Message, Labels.Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		};
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new System.Drawing.Size(284, 186);
		base.Controls.Add(okButton);
		base.Controls.Add(inputBox);
		base.FormBorderStyle = FormBorderStyle.FixedSingle;
		base.Name = StringTable.Get(1913);
		base.StartPosition = FormStartPosition.CenterParent;
		base.Tag = StringTable.Get(1914);
		Text = StringTable.Get(1915);
		ResumeLayout(false);
		PerformLayout();
	}
}
