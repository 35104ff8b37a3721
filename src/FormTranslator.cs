/*
 * Lets the key bindings be reassigned. A list shows each binding's description and keys, and a
 * text box below captures a new key combination for the selected row. The keys are collected in an
 * array that OnLoad fills in the same order as the list rows and Bindings, and they are written
 * back into the KeyBinding objects only when OK is clicked. The button texts come from the string
 * table, and each button's Tag keeps the untranslated text, which ApplyTranslations looks up and
 * ExportControlTexts writes out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Window that edits the keyboard shortcuts.
/// </summary>
internal sealed class FormTranslator : Form, ILocalizable
{
    private readonly ListView bindingList;
    private readonly TextBox keyBox;
    private readonly Button okButton;
    private readonly Button cancelButton;
    /// <summary>
    /// Starts empty so OnOkClick writes nothing back if the window closes before OnLoad has sized
    /// the array to Bindings.Count.
    /// </summary>
    private Keys[] editedKeys = Array.Empty<Keys>();

    public FormTranslator(List<KeyBinding> bindings)
    {
        Bindings = bindings;

        bindingList = new ListView();
        bindingList.Dock = DockStyle.Fill;
        bindingList.View = View.Details;
        bindingList.FullRowSelect = true;
        bindingList.MultiSelect = false;
        bindingList.HideSelection = false;
        bindingList.HeaderStyle = ColumnHeaderStyle.None;
        // Column 0 shows the description, and column 1 shows the shortcut text that
        // OnKeyBoxKeyDown rewrites through SubItems[1].
        bindingList.Columns.Add(string.Empty, 280);
        bindingList.Columns.Add(string.Empty, 150);
        bindingList.SelectedIndexChanged += OnSelectedBindingChanged;

        keyBox = new TextBox();
        keyBox.Location = new Point(8, 10);
        keyBox.Width = 200;
        // With its own editing shortcuts off and every KeyPress marked handled, the box never
        // takes typed text; its Text is set only from KeyText.
        keyBox.ShortcutsEnabled = false;
        keyBox.KeyDown += OnKeyBoxKeyDown;
        keyBox.KeyPress += (sender, e) => e.Handled = true;

        okButton = new Button();
        okButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        okButton.DialogResult = DialogResult.OK;
        okButton.Location = new Point(286, 8);
        okButton.Size = new Size(88, 27);
        // Tag keeps the untranslated text as the lookup key for ApplyTranslations and
        // ExportControlTexts, while Text may later be replaced by a translation.
        okButton.Tag = StringTable.Get(4);
        okButton.Text = StringTable.Get(4);
        // Only OK copies the edits back; its DialogResult then closes the window.
        okButton.Click += OnOkClick;

        cancelButton = new Button();
        cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(380, 8);
        cancelButton.Size = new Size(88, 27);
        cancelButton.Tag = StringTable.Get(6);
        cancelButton.Text = StringTable.Get(6);

        // Sized before the anchored buttons go in, so they keep their place at the right edge.
        var bottomPanel = new Panel();
        bottomPanel.Size = new Size(476, 44);
        bottomPanel.Dock = DockStyle.Bottom;
        bottomPanel.Controls.Add(keyBox);
        bottomPanel.Controls.Add(okButton);
        bottomPanel.Controls.Add(cancelButton);

        // The list is added first so the bottom panel is docked before it, and the list fills only
        // the space above the panel.
        Controls.Add(bindingList);
        Controls.Add(bottomPanel);
        AcceptButton = okButton;
        CancelButton = cancelButton;
        ClientSize = new Size(476, 420);
        FormBorderStyle = FormBorderStyle.SizableToolWindow;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = StringTable.Get(490);
        if (Localizer.CustomTranslations != null)
            ApplyTranslations(Localizer.CustomTranslations);
        MainForm.ApplyMainStyle(this);
    }

    /// <summary>
    /// Gets the shortcuts as edited in the window.
    /// </summary>
    public List<KeyBinding> Bindings { get; }

    protected override void OnLoad(EventArgs e)
    {
        // The keys are edited on a copy, so a cancelled window leaves the bindings as they were.
        editedKeys = new Keys[Bindings.Count];
        bindingList.BeginUpdate();
        for (int i = 0; i < Bindings.Count; i++)
        {
            KeyBinding binding = Bindings[i];
            editedKeys[i] = binding.Shortcut;
            // The ampersand marks a mnemonic in menu captions, so it is stripped for display; a
            // binding without a description shows its Id instead.
            var item = new ListViewItem(StringUtil.HasText(binding.Description) ? binding.Description.Replace("&", string.Empty) : binding.Id);
            item.SubItems.Add(KeyText(binding.Shortcut));
            bindingList.Items.Add(item);
        }
        bindingList.EndUpdate();
        if (bindingList.Items.Count > 0)
            bindingList.Items[0].Selected = true;
        // Called directly because an empty list raises no selection change, and the key box must
        // still be disabled in that case.
        OnSelectedBindingChanged(bindingList, EventArgs.Empty);
        base.OnLoad(e);
    }

    private static string KeyText(Keys keys)
    {
        // Keys.None shows as an empty cell rather than the converter's text for it.
        return keys == Keys.None ? string.Empty : new KeyBinding(string.Empty, keys, string.Empty).ShortcutText;
    }

    private void OnSelectedBindingChanged(object sender, EventArgs e)
    {
        keyBox.Enabled = bindingList.SelectedIndices.Count > 0;
        // MultiSelect is off, so index 0 is the only selected row.
        keyBox.Text = keyBox.Enabled ? KeyText(editedKeys[bindingList.SelectedIndices[0]]) : string.Empty;
    }

    /// <summary>
    /// The pressed keys become the selected binding's shortcut; Backspace alone removes it.
    /// </summary>
    private void OnKeyBoxKeyDown(object sender, KeyEventArgs e)
    {
        // SuppressKeyPress also keeps the character from reaching the box.
        e.Handled = e.SuppressKeyPress = true;
        // A modifier pressed alone is ignored so the capture waits for the whole combination;
        // KeyData then carries the modifiers, for example Control | Shift | S for Ctrl+Shift+S.
        if (bindingList.SelectedIndices.Count == 0 || e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.Menu)
            return;

        // Only Backspace without modifiers clears the shortcut, while Ctrl+Backspace is kept as a
        // combination; a plain letter such as A fails the check below and leaves the old shortcut
        // in place.
        Keys keys = e.KeyData == Keys.Back ? Keys.None : e.KeyData;
        // A menu item refuses other keys as its shortcut.
        if (keys != Keys.None && !ToolStripManager.IsValidShortcut(keys))
            return;

        int index = bindingList.SelectedIndices[0];
        editedKeys[index] = keys;
        bindingList.Items[index].SubItems[1].Text = KeyText(keys);
        keyBox.Text = KeyText(keys);
    }

    private void OnOkClick(object sender, EventArgs e)
    {
        // Index i of editedKeys matches Bindings[i] because OnLoad filled both in the same order.
        for (int i = 0; i < editedKeys.Length; i++)
            Bindings[i].Shortcut = editedKeys[i];
    }

    #region ILocalizable Implementation

    public void ApplyTranslations(Dictionary<string, string> newData)
    {
        foreach (var control in new Control[] { okButton, cancelButton })
        {
            // The Tag set in the constructor is the key; when no translation is present, the
            // current text stays.
            var translation = Localizer.TranslateWith(newData, control.Tag as string, null, null);
            if (translation.IsPresent())
                control.Text = OptionalText.GetValue(translation);
        }

        // The title is the caption of the menu item that opens the window (Tag 489).
        var title = Localizer.TranslateWith(newData, StringTable.Get(489), null, null);
        if (title.IsPresent())
            Text = OptionalText.GetValue(title).Replace("&", string.Empty);
    }

    public void ExportControlTexts(TranslationContext context)
    {
        // Each button writes its key with its current text, which may already be translated.
        foreach (var control in new Control[] { okButton, cancelButton })
            context.AddText(control.Tag as string, control.Text);
    }

    #endregion
}
