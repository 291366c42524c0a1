/*
 * Shows one feed entry as an editable grid of field names and values. When OK is pressed, it
 * rebuilds that same entry object from the grid, so the caller sees the changes without copying.
 * Cancel leaves the entry untouched.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RssReader30
{
    public class EntryForm : Form
    {
        RssFeedData Data;
        DataGridView Grid = new DataGridView();

        public EntryForm(RssFeedData Data)
        {
            this.Data = Data;
            Text = "Entry";
            Width = 500;
            Height = 350;

            // The grid is added before the button panel, and Windows Forms docks later-added
            // controls first, so the buttons take the bottom and the grid fills the rest.
            Grid.Dock = DockStyle.Fill;
            Grid.Columns.Add("Field", "Field");
            Grid.Columns.Add("Value", "Value");
            Grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            foreach (KeyValuePair<string, string> pair in Data)
                Grid.Rows.Add(pair.Key, pair.Value);
            Controls.Add(Grid);

            FlowLayoutPanel Buttons = new FlowLayoutPanel();
            Buttons.Dock = DockStyle.Bottom;
            Buttons.FlowDirection = FlowDirection.RightToLeft;
            Buttons.Height = 35;
            Button Cancel = new Button();
            Cancel.Text = "Cancel";
            Cancel.DialogResult = DialogResult.Cancel;
            Button Ok = new Button();
            Ok.Text = "OK";
            Ok.DialogResult = DialogResult.OK;
            Ok.Click += new EventHandler(OkClick);
            Buttons.Controls.Add(Cancel);
            Buttons.Controls.Add(Ok);
            Controls.Add(Buttons);
            this.AcceptButton = Ok;
            this.CancelButton = Cancel;
        }

        void OkClick(object sender, EventArgs e)
        {
            // Commits a cell still being edited so its text is read below; clearing first means
            // deleted rows drop out of the entry.
            Grid.EndEdit();
            Data.Clear();
            foreach (DataGridViewRow Row in Grid.Rows)
            {
                // The empty new-row cell converts to an empty string and is skipped; names are
                // lowercased, and a later duplicate name overwrites an earlier one.
                string Name = Convert.ToString(Row.Cells[0].Value);
                if (Name != "")
                    Data[Name.ToLower()] = Convert.ToString(Row.Cells[1].Value);
            }
        }
    }
}
