/*
 * Reads records of "key: value" lines from a file or a web address into a list of sorted key maps,
 * and writes them back to a file. Open and OpenUrl clear the list and pass the whole text to Load,
 * which splits it into records at blank lines. Save writes each record back in the same layout and
 * adds a guid made from each title. FeedFile and IsUrl are set by the open calls and by New, and
 * they decide whether Save writes and where.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace RssReader30
{
    /// <summary>
    /// One record, with lower-cased keys kept in sorted order, so Save writes its fields in key
    /// order.
    /// </summary>
    public class RssFeedData : SortedList<string, string>
    {
        public RssFeedData() : base()
        {
        }
    }

    public class RssFeed
    {
        /// <summary>
        /// Records in the order they appear in the loaded text.
        /// </summary>
        LinkedList<RssFeedData> Feeds = new LinkedList<RssFeedData>();
        string FeedFile = "";
        bool IsUrl = false;

        public RssFeed(string FeedFile)
        {
            Open(FeedFile);
        }

        public RssFeed()
        {
        }

        public bool New()
        {
            Feeds.Clear();
            FeedFile = "";
            IsUrl = false;
            return (true);
        }

        /// <summary>
        /// Example: "title: A\n link\n\nurl: B\n" gives two records, {title: "A\r\nlink"} and {url:
        /// "B"}. Lines that are not shaped "letters: text" and do not follow a key line are
        /// skipped, and empty text still yields one empty record.
        /// </summary>
        bool Load(string Content)
        {
            Regex KeyLineRegex      = new Regex(@"^([a-zA-Z]+): ([^\n\r]*)(?:\n|\r\n|)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline);
            // \G ties each match to the end of the previous line, so only an unbroken run of lines
            // led by a space or tab joins the value.
            Regex ContinuationRegex = new Regex(@"\G^[ \t]([^\n\r]*)(?:\n|\r\n|)",       RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline);
            string name  = "";
            string value = "";
            RssFeedData Feed = new RssFeedData();
            Match LineMatch = KeyLineRegex.Match(Content);
            
            while (LineMatch.Success)
            {
                name  = LineMatch.Groups[1].Value;
                value = LineMatch.Groups[2].Value;
                for (Match NextLineMatch = ContinuationRegex.Match(Content, LineMatch.Index + LineMatch.Length); NextLineMatch.Success; NextLineMatch = NextLineMatch.NextMatch())
                    value += "\r\n" + NextLineMatch.Groups[1];
                try
                {
                    // A repeated key makes Add throw, and the exception is dropped here, so the
                    // first value for a key wins.
                    Feed.Add(name.ToLower(), value);
                } catch
                {
                }
                
                LineMatch = LineMatch.NextMatch();
                // A blank line just before the next key line closes the current record.
                if (LineMatch.Success)
                if (Content.Substring(LineMatch.Index - 2, 2) == "\n\n" ||
                    Content.Substring(LineMatch.Index - 4, 4) == "\r\n\r\n")
                {
                    Feeds.AddLast(Feed);
                    Feed = new RssFeedData();
                }
            }
            // The last record is added even when it is empty.
            Feeds.AddLast(Feed);
            return (true);
        }

        public bool Open(string FeedFile)
        {
            // The path is kept even if reading fails, so a later Save() still writes to it.
            this.FeedFile = FeedFile;
            IsUrl = false;
            Feeds.Clear();
            try
            {
                System.IO.TextReader Reader = new System.IO.StreamReader(FeedFile);
                string Content = Reader.ReadToEnd();
                Reader.Close();
                return (Load(Content));
            } catch (System.IO.IOException)
            {
                // Only IO errors give false; other exceptions from the reader reach the caller.
                return (false);
            }
        }

        public bool OpenUrl(string Url)
        {
            // Marks the data as loaded from the web, which makes Save refuse until Open or New is
            // called. FeedFile is left as it was.
            IsUrl = true;
            Feeds.Clear();
            try
            {
                HttpWebRequest Request = (HttpWebRequest)HttpWebRequest.Create(Url);
                try
                {
                    HttpWebResponse Response = (HttpWebResponse)Request.GetResponse();
                    System.IO.TextReader Reader = new System.IO.StreamReader(Response.GetResponseStream());
                    string Content = Reader.ReadToEnd();
                    Reader.Close();
                    return (Load(Content));
                } catch { }
            } catch { }
            // Any failure in the request or the read ends here, leaving the list empty.
            return (false);
        }

        public bool Save()
        {
            return(Save(FeedFile));
        }

        public bool Save(string FeedFile)
        {
            if (FeedFile == "" || IsUrl) return false;
            System.IO.TextWriter Writer = new System.IO.StreamWriter(FeedFile);
            MD5 md5 = new MD5CryptoServiceProvider();
            foreach (RssFeedData Feed in Feeds)
            {
                // A stored guid is left out where the title gives a fresh one, so a reload keeps the fresh one.
                foreach (KeyValuePair<string, string> pair in Feed)
                    if (pair.Value.Length > 0 && (pair.Key != "guid" || !Feed.ContainsKey("title") || Feed["title"].Length == 0))
                {
                    // Line breaks inside a value get a leading space, so Load reads them back as
                    // continuation lines.
                    Writer.WriteLine(pair.Key + ": " + pair.Value.Replace("\r\n", "\r\n "));
                    if (pair.Key == "title")
                    {
                        // The guid is the MD5 of the title's UTF-16 bytes, two hex digits a byte.
                        byte[] Hash = md5.ComputeHash(System.Text.Encoding.Unicode.GetBytes(pair.Value));
                        Writer.Write("guid: ");
                        foreach (byte HashByte in Hash)
                            Writer.Write(HashByte.ToString("x2"));
                        Writer.WriteLine();
                    }
                }
                Writer.WriteLine("generator: RSS 3.0 Reader by Gallanex Fenleto");
                // Load uses this blank line to split records.
                Writer.WriteLine();
            }
            Writer.Close();
            return (true);
        }

        public LinkedList<RssFeedData> GetFeeds()
        {
            // This is the live list, not a copy, so changes made by the caller show up in later
            // saves.
            return (Feeds);
        }
    }
}
