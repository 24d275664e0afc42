using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using BRIRITOR.Common.UI.MarqueeLabel;
using Xunit;

public class MarqueeLabelTests : IDisposable
{
    readonly string _feed = Path.Combine(Path.GetTempPath(), "marquee-" + Guid.NewGuid().ToString("N") + ".xml");
    readonly Form _form = new Form();
    readonly MarqueeLabel _label = new MarqueeLabel();

    public MarqueeLabelTests()
    {
        File.WriteAllText(_feed, "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>T</title>"
            + "<item><title>First headline</title><link>http://127.0.0.1/one</link></item>"
            + "<item><title>Second headline</title><link>http://127.0.0.1/two</link></item>"
            + "</channel></rss>");
        _form.Controls.Add(_label);
        _form.Show();
    }

    public void Dispose()
    {
        _form.Dispose();
        File.Delete(_feed);
    }

    Control Panel { get { return _label.Controls[0].Controls["pnlFlying"]; } }

    LinkLabel[] Items { get { return Panel.Controls.OfType<LinkLabel>().ToArray(); } }

    static bool Until(Func<bool> done, double seconds)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done() && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(20); }
        return done();
    }

    static void Pump(int ms) { Until(() => false, ms / 1000.0); }

    [Fact]
    public void FeedItemsScrollInTheViewAndResetRssClearsThem()
    {
        _label.AddRSS(_feed);
        Assert.True(Until(() => Items.Length == 2, 10));
        Assert.Equal(new[] { "First headline", "Second headline" }, Items.Select(l => l.Text));
        Assert.Equal("http://127.0.0.1/two", Items[1].Links[0].LinkData);
        Pump(200);
        int left = Panel.Left;
        Pump(500);
        Assert.True(Panel.Left < left);

        _label.ResetRSS();
        Assert.True(Until(() => Items.Length == 0, 5));
    }

    [Fact]
    public void DisableRssStopsTheScrolling()
    {
        _label.AddRSS(_feed);
        Assert.True(Until(() => Items.Length == 2, 10));
        _label.DisableRSS(true);
        Pump(200);
        int left = Panel.Left;
        Pump(500);
        Assert.Equal(left, Panel.Left);

        _label.DisableRSS(false);
        Pump(500);
        Assert.True(Panel.Left < left);
    }

    [Fact]
    public void FeedThatCannotBeFetchedShowsTheThreeFallbackLines()
    {
        // Nothing listens on port 1 here, so the fetch is refused.
        _label.AddRSS("http://127.0.0.1:1/feed.xml");
        Assert.True(Until(() => Items.Length == 3, 20));
        Assert.All(Items, l => Assert.Equal("www.software-vendor.example", l.Links[0].LinkData));
    }
}
