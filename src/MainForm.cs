/*
 * Main window that lists the entries of one RssFeed on the left, shows the fields of the selected
 * entry on the right, and drives the feed from a toolbar. Each command acts on the feed, or on the
 * live list from GetFeeds, and then calls ShowFeeds, which rebuilds the list box from that list so
 * the display does not hold a stale copy. Entries are edited in place through EntryForm, which
 * writes straight into the RssFeedData object it is given.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace RssReader30
{
    public class MainForm : Form
    {
        RssFeed Feed;
        ListBox FeedList = new ListBox();
        TextBox FieldBox = new TextBox();
        /// <summary>
        /// Shared by both save commands, since Save reports failure only as false.
        /// </summary>
        const string NotSaved = "The feed was not saved: it has no file yet, or it came from the web.";

        public MainForm(RssFeed Feed)
        {
            this.Feed = Feed;
            Text = Application.ProductName;
            Width = 800;
            Height = 450;

            FieldBox.Dock = DockStyle.Fill;
            FieldBox.Multiline = true;
            FieldBox.ReadOnly = true;
            FieldBox.ScrollBars = ScrollBars.Vertical;
            // Added first among the docked controls: later-added controls dock first, so the
            // toolbar takes the top, the list takes the left, and this box fills what is left.
            Controls.Add(FieldBox);

            FeedList.Dock = DockStyle.Left;
            FeedList.Width = 250;
            FeedList.FormattingEnabled = true;
            // Format supplies each item's display text, because the items are RssFeedData objects
            // rather than strings.
            FeedList.Format += new ListControlConvertEventHandler(FeedListFormat);
            FeedList.SelectedIndexChanged += new EventHandler(FeedListSelectedIndexChanged);
            Controls.Add(FeedList);

            ToolStrip Tools = new ToolStrip();
            Tools.Items.Add("New", Properties.Resources.document_new, new EventHandler(NewClick));
            Tools.Items.Add("Open", Properties.Resources.folder_out, new EventHandler(OpenClick));
            Tools.Items.Add("Open URL", Properties.Resources.folder_network, new EventHandler(OpenUrlClick));
            Tools.Items.Add("Save", Properties.Resources.disk_blue, new EventHandler(SaveClick));
            Tools.Items.Add("Save As", Properties.Resources.save_as, new EventHandler(SaveAsClick));
            Tools.Items.Add("Add", Properties.Resources.add2, new EventHandler(AddClick));
            Tools.Items.Add("Edit", Properties.Resources.edit, new EventHandler(EditClick));
            Tools.Items.Add("Delete", Properties.Resources.delete2, new EventHandler(DeleteClick));
            Tools.Items.Add("About", Properties.Resources.about, new EventHandler(AboutClick));
            Tools.Items.Add("Exit", Properties.Resources.stop, new EventHandler(ExitClick));
            Controls.Add(Tools);

            ShowFeeds(null);
        }

        void ShowFeeds(RssFeedData Selected)
        {
            FeedList.Items.Clear();
            foreach (RssFeedData Data in Feed.GetFeeds())
                FeedList.Items.Add(Data);
            FeedList.SelectedItem = Selected;
            // Called directly because clearing the list and selecting null can leave the index at
            // -1 without raising SelectedIndexChanged, which would keep the old fields on screen.
            FeedListSelectedIndexChanged(FeedList, EventArgs.Empty);
        }

        void FeedListFormat(object sender, ListControlConvertEventArgs e)
        {
            RssFeedData Data = (RssFeedData)e.ListItem;
            // Entries without a title field still get visible text.
            e.Value = Data.ContainsKey("title") ? Data["title"] : "(no title)";
        }

        void FeedListSelectedIndexChanged(object sender, EventArgs e)
        {
            // Builds one "key: value" line per field in the entry's enumeration order; with no
            // selection the box is emptied.
            string Fields = "";
            if (FeedList.SelectedItem != null)
                foreach (KeyValuePair<string, string> pair in (RssFeedData)FeedList.SelectedItem)
                    Fields += pair.Key + ": " + pair.Value + "\r\n";
            FieldBox.Text = Fields;
        }

        void NewClick(object sender, EventArgs e)
        {
            Feed.New();
            ShowFeeds(null);
        }

        void OpenClick(object sender, EventArgs e)
        {
            OpenFileDialog Dialog = new OpenFileDialog();
            if (Dialog.ShowDialog(this) != DialogResult.OK) return;
            if (!Feed.Open(Dialog.FileName))
                MessageBox.Show(this, "The feed could not be opened.", Text);
            // The list is refreshed even when the open failed.
            ShowFeeds(null);
        }

        void OpenUrlClick(object sender, EventArgs e)
        {
            string Url = Interaction.InputBox("Web address of the feed:", Text, "", -1, -1);
            // InputBox gives an empty string both on Cancel and on a blank entry, so both end
            // here.
            if (Url == "") return;
            if (!Feed.OpenUrl(Url))
                MessageBox.Show(this, "The feed could not be opened from " + Url + ".", Text);
            ShowFeeds(null);
        }

        void SaveClick(object sender, EventArgs e)
        {
            if (!Feed.Save())
                MessageBox.Show(this, NotSaved, Text);
        }

        void SaveAsClick(object sender, EventArgs e)
        {
            SaveFileDialog Dialog = new SaveFileDialog();
            if (Dialog.ShowDialog(this) != DialogResult.OK) return;
            if (!Feed.Save(Dialog.FileName))
                MessageBox.Show(this, NotSaved, Text);
        }

        void AddClick(object sender, EventArgs e)
        {
            RssFeedData Data = new RssFeedData();
            // The new entry joins the feed only when the dialog ends with OK, and the refresh then
            // selects it.
            if (new EntryForm(Data).ShowDialog(this) != DialogResult.OK) return;
            Feed.GetFeeds().AddLast(Data);
            ShowFeeds(Data);
        }

        void EditClick(object sender, EventArgs e)
        {
            RssFeedData Data = (RssFeedData)FeedList.SelectedItem;
            if (Data == null) return;
            // The result is ignored because Cancel leaves Data untouched and OK has already
            // written into it; re-adding the items also picks up a changed title.
            new EntryForm(Data).ShowDialog(this);
            ShowFeeds(Data);
        }

        void DeleteClick(object sender, EventArgs e)
        {
            if (FeedList.SelectedItem == null) return;
            // Removes the selected object from the live list, so the next Save no longer writes
            // it.
            Feed.GetFeeds().Remove((RssFeedData)FeedList.SelectedItem);
            ShowFeeds(null);
        }

        void AboutClick(object sender, EventArgs e)
        {
            MessageBox.Show(this, Application.ProductName + " " + Application.ProductVersion, "About");
        }

        void ExitClick(object sender, EventArgs e)
        {
            Close();
        }
    }
}
