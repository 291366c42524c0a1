/*
 * xUnit tests for RssFeed that write feed text to temporary files, or serve it from a local
 * HttpListener, and check what Open, OpenUrl, Save, New and GetFeeds do with it. The expected
 * strings pin down the text format: "key: value" lines, continuation lines indented by whitespace,
 * and a blank line between entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace RssReader30
{
    public class RssFeedTests
    {
        const string Generator = "generator: RSS 3.0 Reader by Gallanex Fenleto";

        /// <summary>
        /// Each call makes a fresh temporary file, so tests never share one.
        /// </summary>
        static string WriteFile(string Content)
        {
            string FeedFile = Path.GetTempFileName();
            File.WriteAllText(FeedFile, Content);
            return (FeedFile);
        }

        static string FreeUrl()
        {
            // Port 0 lets the system choose a free port; the probe is stopped at once and only the
            // number is kept for the URL.
            TcpListener Probe = new TcpListener(IPAddress.Loopback, 0);
            Probe.Start();
            int Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
            Probe.Stop();
            return ("http://127.0.0.1:" + Port + "/");
        }

        // Open a file

        [Theory]
        [InlineData("\n")]
        [InlineData("\r\n")]
        public void OpenSplitsEntriesOnABlankLine(string NewLine)
        {
            RssFeed Feed = new RssFeed();
            // "Title" is lowercased, and " b" and "\tc" continue description, joined with CRLF
            // after losing their leading whitespace. The second title in the same entry does not
            // replace "One", and the blank line starts entry two. Both line endings must give the
            // same result.
            Assert.True(Feed.Open(WriteFile("Title: One\ndescription: a\n b\n\tc\ntitle: Again\n\ntitle: Two\n".Replace("\n", NewLine))));
            List<RssFeedData> Entries = new List<RssFeedData>(Feed.GetFeeds());
            Assert.Equal(2, Entries.Count);
            Assert.Equal("One", Entries[0]["title"]);
            Assert.Equal("a\r\nb\r\nc", Entries[0]["description"]);
            Assert.Equal("Two", Entries[1]["title"]);
        }

        [Fact]
        public void OpenKeepsACaretInAValue()
        {
            // A caret inside a value stays plain text, and the continuation line is still joined
            // to it.
            RssFeed Feed = new RssFeed(WriteFile("title: 2^10 bytes\n and more\n"));
            Assert.Equal("2^10 bytes\r\nand more", Feed.GetFeeds().First.Value["title"]);
        }

        [Fact]
        public void OpenOfAMissingFileFails()
        {
            Assert.False(new RssFeed().Open(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
            // Covers a missing directory as well as a missing file.
            Assert.False(new RssFeed().Open(Path.Combine(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), "feed.txt")));
        }

        // Save and Save(path)

        [Fact]
        public void SaveWritesSortedFieldsGuidAndGenerator()
        {
            string FeedFile = WriteFile("title: One\ndescription: a\n b\n");
            RssFeed Feed = new RssFeed(FeedFile);
            string Copy = WriteFile("");
            Assert.True(Feed.Save(Copy));
            Assert.True(Feed.Save());
            string[] Lines = File.ReadAllLines(FeedFile);
            // Fields come out sorted by key, with continuations re-indented by one space, followed
            // by guid and generator lines and a blank line. Finding this in FeedFile also shows
            // that Save(Copy) did not change the path Save() writes to.
            Assert.Equal(new string[] { "description: a", " b", "title: One", "guid: ec16bc7eb5cdf4b29cdbb5d7f4978dbc", Generator, "" }, Lines);
            Assert.Equal(Lines, File.ReadAllLines(Copy));
            Feed.Open(FeedFile);
            Assert.Equal("a\r\nb", Feed.GetFeeds().First.Value["description"]);
        }

        [Fact]
        public void SaveWritesTheGuidAsTwoHexDigitsAByte()
        {
            string FeedFile = WriteFile("title: Two\n");
            Assert.True(new RssFeed(FeedFile).Save());
            // The guid is 32 lowercase hex digits, two per byte.
            Assert.Contains("guid: 0e0ca1940fcb6daa5704ec224fe12b3b", File.ReadAllLines(FeedFile));
        }

        [Fact]
        public void SaveWithoutAPathFails()
        {
            Assert.False(new RssFeed().Save());
        }

        // OpenUrl

        [Fact]
        public void OpenUrlReadsAFeedAndSaveRefuses()
        {
            string Url = FreeUrl();
            HttpListener Listener = new HttpListener();
            Listener.Prefixes.Add(Url);
            Listener.Start();
            Listener.BeginGetContext(delegate(IAsyncResult Result)
            {
                HttpListenerContext Context = Listener.EndGetContext(Result);
                byte[] Body = Encoding.UTF8.GetBytes("title: One\n\ntitle: Two\n");
                Context.Response.OutputStream.Write(Body, 0, Body.Length);
                Context.Response.Close();
            }, null);
            RssFeed Feed = new RssFeed();
            // The listener answers exactly one request, so after it closes the second OpenUrl must
            // fail; saving to an explicit path is refused for a feed read from the web.
            Assert.True(Feed.OpenUrl(Url));
            Listener.Close();
            Assert.Equal(2, Feed.GetFeeds().Count);
            Assert.Equal("Two", Feed.GetFeeds().Last.Value["title"]);
            Assert.False(Feed.Save(WriteFile("")));
            Assert.False(Feed.OpenUrl(Url));
        }

        [Fact]
        public void NewAfterOpenUrlLetsSaveAsWrite()
        {
            RssFeed Feed = new RssFeed();
            // The result is unchecked; the test only needs New to clear whatever makes Save refuse
            // after OpenUrl.
            Feed.OpenUrl(FreeUrl());
            Feed.New();
            Assert.True(Feed.Save(WriteFile("")));
        }

        // New and the live list of GetFeeds

        [Fact]
        public void EntriesChangedThroughGetFeedsAreWhatSaveWrites()
        {
            string FeedFile = WriteFile("title: One\n\ntitle: Two\n");
            RssFeed Feed = new RssFeed(FeedFile);
            // GetFeeds hands out the list Save writes from, not a copy, so this change, the
            // removal and the addition all reach the file.
            Feed.GetFeeds().First.Value["title"] = "Changed";
            Feed.GetFeeds().RemoveLast();
            RssFeedData Added = new RssFeedData();
            Added["link"] = "http://example.org/";
            Feed.GetFeeds().AddLast(Added);
            Assert.True(Feed.Save());
            // New reports success and empties the list; reopening then shows exactly what was
            // saved.
            Assert.True(Feed.New());
            Assert.Empty(Feed.GetFeeds());
            Feed.Open(FeedFile);
            Assert.Equal("Changed", Feed.GetFeeds().First.Value["title"]);
            Assert.Equal("http://example.org/", Feed.GetFeeds().Last.Value["link"]);
            Assert.Equal(2, Feed.GetFeeds().Count);
        }
    }
}
