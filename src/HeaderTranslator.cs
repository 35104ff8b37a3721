using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

/// <summary>Form that displays information about current processing.</summary>
internal sealed partial class HeaderTranslator : Form, ILocalizable {
	/// <summary>Final message of most current iteration thru process.</summary>
	/// <remarks>This is used to see if status window is up to date (if possible).</remarks>
	LogEntry2 currentIterationLast;

	/// <summary>List of checkboxes indexed by corresponding display value.</summary>
	readonly Dictionary<ProcessStep, CheckBox> levelCheckbox;

	#region Constructor

	public HeaderTranslator() {
		InitializeComponent();
		if(Localizer.CustomTranslations != null) {
			ApplyTranslations(Localizer.CustomTranslations);
		}

		//create form-specific dictionary
		levelCheckbox = new Dictionary<ProcessStep, CheckBox> {
			[ProcessStep.error] = cbError,
			[ProcessStep.failed] = cbError,
			[ProcessStep.warn] = cbWarn,
			[ProcessStep.notice] = cbWarn,
			[ProcessStep.info] = cbInfo,
			[ProcessStep.wait] = cbWait,
			[ProcessStep.debug] = cbDebug,
			[ProcessStep.trace] = cbTrace,
			[ProcessStep.canceled] = cbCanceled,
			[ProcessStep.excluded] = cbExcluded,
			[ProcessStep.ephemeral] = cbEphemeral,
			[ProcessStep.fatal_error] = cbFatal,
		};

		MainForm.ApplyMainStyle(this);
	}

	#endregion


	#region Properties

	/// <summary>Collection used to hold log messages for current iteration.</summary>
	LogBuffer CurrentIteration { get; set; } = new LogBuffer();

	/// <summary>Provides a dictionary of checkboxes indexed by their display level.</summary>
	Dictionary<ProcessStep, CheckBox> LevelCheckbox => levelCheckbox;

	IEnumerable<Control> ControlsToLocalize =>
		new Control[] { this, cbError, cbWarn, cbInfo, cbWait, cbDebug, cbTrace, cbCanceled, cbExcluded, cbEphemeral, cbFatal, btnSaveAs, grbDisplayLevels };

	#endregion


	#region public methods

	public void ApplyTranslations(Dictionary<string, string> newData) {
		foreach(var control in ControlsToLocalize) {
			// The Tag is the translation key. An empty result keeps the designer caption.
			var translation = Localizer.TranslateWith(newData, control.Tag as string, null, null);
			if(translation.IsPresent()) {
				control.Text = OptionalText.GetValue(translation);
			}
		}
	}

	public void ExportControlTexts(TranslationContext context) {
		foreach(var control in ControlsToLocalize) {
			// Writes the current captions, which include any translations already applied.
			context.AddText(control.Tag as string, control.Text);
		}
	}

	/// <summary>Reset form and show it.</summary>
	public void ShowLog(LogBuffer iteration) {
		CurrentIteration = iteration;
		EnableCheckBoxesWithAppropriateLevels();
		// Filled before Show so the window first appears with current text.
		PostMessages();

		Show();
		tmrUpdate.Enabled = true;
	}

	#endregion


	#region helper functions for displaying log messages

	/// <summary>Enables and/or disables check boxes.</summary>
	void EnableCheckBoxesWithAppropriateLevels() {
		flpStatus.Controls.OfType<CheckBox>().ForEach(c => c.Enabled = false);

		// Only levels that occur in this iteration get an enabled box. Levels with no mapped
		// checkbox yield null and are dropped.
		CurrentIteration.EventMessages().Select(m => m.DisplayLevel).Distinct().Select(GetCheckBoxAssociatedWithLevel).OfTypeSafe<CheckBox>().ForEach(c => c.Enabled = true);
	}

	/// <summary>Get check box associated with display level.</summary>
	CheckBox GetCheckBoxAssociatedWithLevel(ProcessStep level) =>
		LevelCheckbox.GetValueOrNull(level);

	/// <summary>Place messages at the appropriate place in the status window.</summary>
	void PostMessages() {
		//remember where we placed cursor and how long text was
		int caretPosition = txtStatus.SelectionStart;
		int prevLength = txtStatus.Text.Length;

		txtStatus.Clear();
		try {
			//examine all events in current iteration
			var current = CurrentIteration;

			//put message on status bar
			if(current.Count > 0) {
				StringBuilder sb = new(4096);      //make it bigger than default right away
				foreach(var message in current.EventMessages()) {
					//only display if level is checked
					var cb = GetCheckBoxAssociatedWithLevel(message.DisplayLevel);
					// Messages whose level has no checkbox are never shown, whatever is checked.
					if(cb is not null && cb.Checked) {
						sb.Append(message.EventTime.ToLongTimeString());
						sb.Append(" => ");
						sb.AppendLine(message.ToString());
					}
				}
				// With an empty iteration the box stays cleared.
				txtStatus.Text = sb.ToString();
			}

			//restore cursor - if was placed at end of previous text, place at the end of this text (if it's larger)
			if(caretPosition > 0) {
				// A caret at the old end keeps following the end. A caret past the new, shorter
				// text is clamped to its end. A caret at 0 stays at the top.
				if(caretPosition == prevLength || caretPosition >= txtStatus.Text.Length) {
					txtStatus.SelectionStart = txtStatus.Text.Length;
				} else {
					txtStatus.SelectionStart = caretPosition;
				}
				txtStatus.ScrollToCaret();
			}

			//cancel selection of text
			txtStatus.SelectionLength = 1;
			txtStatus.SelectionLength = 0;

			// Stores the last entry of the whole iteration, including hidden levels, so the timer
			// check does not depend on which boxes are checked.
			currentIterationLast = current.EventMessages().LastOrDefault();
		} catch(Exception ex) {
			ErrorLogger.Error(ex, "Unable to display text events");
		}
	}
	#endregion


	#region Event Handlers

	/// <summary>Select or invert all of the check boxes</summary>
	void SelectAndInvert_Click(object sender, EventArgs e) {
		//get which menu was selected
		bool selectAll = sender == selectAllMenuItem;

		//select/deselect all boxes
		flpStatus.Controls.OfType<CheckBox>().
			Where(c => c.Enabled).
			ForEach(box => box.Checked = selectAll || !box.Checked);
	}

	/// <summary>
	/// Every toggle rebuilds all of the text, so Select All rebuilds once for each box it changes.
	/// </summary>
	void CheckBox_CheckedChanged(object sender, EventArgs e) => PostMessages();

	void FrmStatus_FormClosing(object sender, FormClosingEventArgs e) {
		//don't allow closing the form via the X, x-out just hides form
		if(e.CloseReason == CloseReason.UserClosing) {
			// Only the user's close is cancelled; other close reasons still close the form. The
			// timer stops in both cases.
			e.Cancel = true;
		}

		//do default stuff
		Visible = false;
		tmrUpdate.Enabled = false;
	}

	void FrmStatus_Shown(object sender, EventArgs e) {

	}

	void BtnSaveAs_Click(object sender, EventArgs e) {
		// The time is written without '/' and ':', which a file name cannot hold.
		svfdMain.FileName = string.Format(CultureInfo.CurrentCulture, "DuplSearchNet_{0:yyyy-MM-dd_HH-mm-ss}", DateTime.Now);

		if(svfdMain.ShowDialog() == DialogResult.OK) {
			try {
				File.WriteAllText(svfdMain.FileName, txtStatus.Text, System.Text.Encoding.UTF8);
			} catch(Exception ex) {
				_ = MessageBox.Show(ex.Message);
			}
		}
	}

	/// <summary>Poll for any new messages.</summary>
	void TmrUpdate_Tick(object sender, EventArgs e) {
		//don't bother if already shown all of these messages
		if(!ReferenceEquals(CurrentIteration.EventMessages().LastOrDefault(), currentIterationLast)) {
			PostMessages();
		}
	}

	#endregion
}
