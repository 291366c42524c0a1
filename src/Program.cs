/*
 * Runs the main window on a feed opened from the first command-line argument, or on an empty feed.
 */
using System;
using System.Windows.Forms;

namespace RssReader30
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm(args.Length > 0 ? new RssFeed(args[0]) : new RssFeed()));
        }
    }
}
