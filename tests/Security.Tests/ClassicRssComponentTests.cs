using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BRIRITOR.Common.UI.ClassicRssComponent;
using Xunit;

public class ClassicRssComponentTests : IDisposable
{
    const string Feed = "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>T</title>"
        + "<item><title>First headline</title><description>&lt;b&gt;Bold&lt;/b&gt; body</description><link>http://127.0.0.1/one</link></item>"
        + "<item><title>Second headline</title></item>"
        + "<item><link>http://127.0.0.1/nothing-to-show</link></item>"
        + "</channel></rss>";

    readonly string _dir = Path.Combine(Path.GetTempPath(), "rss-" + Guid.NewGuid().ToString("N"));
    readonly string _feed;

    public ClassicRssComponentTests()
    {
        Directory.CreateDirectory(_dir);
        _feed = Path.Combine(_dir, "feed.xml");
        File.WriteAllText(_feed, Feed);
    }

    public void Dispose() { Directory.Delete(_dir, true); }

    static bool Until(Func<bool> done, int seconds)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done() && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(50); }
        return done();
    }

    [Fact]
    public void ControlShowsTheFeedsFirstItemAsALinkAndClearEmptiesIt()
    {
        using (Form form = new Form())
        using (RssControl control = new RssControl())
        {
            form.Controls.Add(control);
            form.Show();
            control.AddChannel(_feed);
            Control link = control.Controls["uxRssLink"];
            // The control shows a new item every 10 s.
            Assert.True(Until(() => link.Visible && link.Text == "First headline", 20));
            Assert.Same(typeof(RssItem), ((LinkLabel)link).Links[0].LinkData.GetType());
            Assert.NotNull(((PictureBox)control.Controls["pictureBox1"]).Image);

            control.Clear();
            Assert.False(link.Visible);
            Assert.True(string.IsNullOrEmpty(control.Controls["uxRssMsg"].Text));
        }
    }

    [Fact]
    public void FeedRotatesValidItemsAndStopsAfterRemoveAllChannels()
    {
        List<string> seen = new List<string>();
        using (SimpleRssFeed feed = new SimpleRssFeed())
        {
            feed.ItemChangingInterval = 100;
            feed.MinRefreshListInterval = 60000;
            feed.RssItemChanged += item => { lock (seen) seen.Add(item == null ? null : item.Title ?? "(no title)"); };
            feed.AddChannel(_feed);
            Assert.True(Until(() => { lock (seen) return seen.Contains("First headline") && seen.Contains("Second headline"); }, 10));

            feed.RemoveAllChannels();
            Assert.True(Until(() => { lock (seen) return seen[seen.Count - 1] == null; }, 5));
            int count;
            lock (seen) count = seen.Count;
            Thread.Sleep(500);
            lock (seen)
            {
                Assert.Equal(count, seen.Count);
                Assert.DoesNotContain("(no title)", seen);
            }
        }
    }

    [Fact]
    public void ReloadOfAnUnreadableFeedKeepsTheLastItems()
    {
        using (RssFeedMgr mgr = new RssFeedMgr())
        {
            mgr.AddChannel(_feed);
            Assert.True(Until(() => mgr.AllChannelItems.Length == 2, 10));

            File.WriteAllText(_feed, "not xml");
            mgr.RefreshAllChannels();
            Assert.True(Until(() => !mgr.ChannelRefreshing, 10));
            Assert.Equal(new[] { "First headline", "Second headline" }, Array.ConvertAll(mgr.AllChannelItems, i => i.Title));
        }
    }
}
