/*
 * Cycles through the combined items of all its channels one at a time, raising RssItemChanged on
 * each tick of a System.Timers.Timer. The manager's refresh event replaces the item array as a
 * whole. The tick handler walks that array by index and wraps to the start when it reaches the
 * end. Only at that wrap point, and only when no download is running and MinRefreshListInterval
 * has passed, does it ask the manager to fetch every channel again. The timer raises Elapsed on a
 * thread-pool thread, so subscribers receive items off the UI thread.
 */
using System;
using System.Timers;

namespace BRIRITOR.Common.UI.ClassicRssComponent
{
    /// <summary>
    /// This is the simple RSS feed reader.
    /// 
    /// When using this class, after constructing the object, 
    /// set the URL using AddChannel().
    /// Then handle the event RssItemChanged.
    /// e.g.
    /// <code>
    /// _rssFeed.AddChannel("http://feeds.example/feed/");
    /// _rssFeed.ItemChangingInterval = 5000;
    /// _rssFeed.MinRefreshListInterval = 15 * 60 * 1000; // 15 minutes
    /// 
    /// _rssFeed.RssItemChanged += new SimpleRssFeed.RssItemChangedEventHandler(RssItemChanged);
    /// 
    /// private void RssItemChanged(RssItem rssItem)
    /// {
    ///     MessageBox.Show("" + rssItem.Title + Environment.NewLine + rssItem.Description);   
    /// }
    /// 
    /// </code>
    /// </summary>
    public class SimpleRssFeed : IDisposable
    {
        #region Public constructors & destructors

        public SimpleRssFeed()
        {
            // Subscribes before any channel exists, so no refresh result can be missed.
            _rssMgr.ChannelItemListRefreshed += new RssFeedMgr.ChannelItemListRefreshedEventHandler(RssChannelItemListRefreshed);

            _itemChangingTimer.Elapsed += new ElapsedEventHandler(ChangeItemTimerElapsed);
            _itemChangingTimer.Interval = 5000;
            _itemChangingTimer.AutoReset = true;

            // The timer starts ticking at once; ticks that come before any items arrive find an
            // empty array and show nothing.
            _itemChangingTimer.Start();
        }

        #endregion

        #region Public delegates
        public delegate void RssItemChangedEventHandler(RssItem rssItem);
        #endregion

        #region Public properties

        /// <summary>
        /// Milliseconds; zero lets a refresh start every time the rotation wraps.
        /// </summary>
        public double MinRefreshListInterval { get; set; }

        public double ItemChangingInterval
        {
            get { return this._itemChangingTimer.Interval; }
            // Milliseconds between item changes; the constructor's default is 5000.
            set { this._itemChangingTimer.Interval = value; }
        }

        public RssItem CurrentRssItem
        {
            get { return this._currentRssItem; }
        }

        #endregion

        #region Public events
        public event RssItemChangedEventHandler RssItemChanged;
        #endregion

        #region Protected/private fields
        private RssFeedMgr _rssMgr = new RssFeedMgr();

        /// <summary>
        /// Starts empty rather than null so the tick handler can read Length before any refresh.
        /// </summary>
        private RssItem[] _rssItemArr = new RssItem[0];

        private System.Timers.Timer _itemChangingTimer = new System.Timers.Timer();
        /// <summary>
        /// Index of the item the next tick will show; reset to 0 whenever it reaches the array's
        /// length.
        /// </summary>
        private int _nextIndex = 0;

        /// <summary>
        /// MinValue makes the first wrap always eligible for a refresh.
        /// </summary>
        private DateTime _lastRefreshListTimestamp = DateTime.MinValue;

        private RssItem _currentRssItem;
        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_rssMgr != null)
            {
                if (disposing)
                {
                    _rssMgr.ChannelItemListRefreshed -= new RssFeedMgr.ChannelItemListRefreshedEventHandler(RssChannelItemListRefreshed);
                    _rssMgr.Dispose();
                    _itemChangingTimer.Elapsed -= new ElapsedEventHandler(ChangeItemTimerElapsed);
                    _itemChangingTimer.Stop();
                    _itemChangingTimer.Dispose();
                }
                // The null fields act as the disposed marker that the public methods and the tick
                // handler check.
                _itemChangingTimer = null;
                _rssItemArr = null;
                _rssMgr = null;
            }
        }

       #endregion

        #region Public methods

        /// <summary>
        /// Add a channel to the feed.
        /// </summary>
        /// <param name="channelUrl"></param>
        public void AddChannel(string channelUrl)
        {
            if (_rssMgr != null)
            {
                _rssMgr.AddChannel(channelUrl);
            }
        }

        /// <summary>
        /// Remove a channel
        /// </summary>
        /// <param name="channelUrl"></param>
        public void RemoveChannel(string channelUrl)
        {
            if (_rssMgr != null)
            {
                _rssMgr.RemoveChannel(channelUrl);
            }
        }

        /// <summary>
        /// Remove all channels.
        /// </summary>
        public void RemoveAllChannels()
        {
            if (_rssMgr != null)
            {
                _rssMgr.RemoveAllChannels();
                // Reading the emptied manager gives an empty array, so the next tick raises
                // RssItemChanged with null once.
                _rssItemArr = _rssMgr.AllChannelItems;
            }
        }

        #endregion

        #region Protected/private methods
        private void RssChannelItemListRefreshed(string channelUrl, RssItem[] itemList)
        {
            if (_rssMgr != null)
            {
                // Runs on a channel's download thread; the array is replaced with the new combined
                // list while the index is kept, so the rotation continues at the same position, or
                // wraps if the new list is shorter.
                _rssItemArr = _rssMgr.AllChannelItems;
            }
        }

        private void ChangeItemTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (_rssMgr == null)
            {
                return;
            }
            // Disabling the timer while the handler runs keeps a slow subscriber from overlapping
            // the next tick.
            _itemChangingTimer.Enabled = false;

            if (_rssItemArr.Length <= 0)
            {
                // The null notification is raised only on the change from some item to none, not
                // on every empty tick.
                if (this._currentRssItem != null)
                {
                    this._currentRssItem = null;
                    if (this.RssItemChanged != null)
                    {
                        this.RssItemChanged(null);
                    }
                }
                
            }
            else
            {
                // Guards against an index left past the end after the array was replaced by a
                // shorter one.
                if (_nextIndex < _rssItemArr.Length)
                {
                    _currentRssItem = _rssItemArr[_nextIndex++];

                    if (this.RssItemChanged != null)
                    {
                        this.RssItemChanged(this._currentRssItem);
                    }
                }
            }

            // With three items, ticks show indices 0, 1 and 2; after the third, _nextIndex is 3,
            // so this block may refresh and then resets the index to 0. With an empty array it
            // runs on every tick, and the first such tick sets the refresh timestamp even when no
            // channel exists yet.
            if (_nextIndex >= _rssItemArr.Length)
            {
                // When the index is at the end of the list,
                // check whether the reason is due to the refresh.
                // So check whether the RSS Feed is refreshing.
                if (!_rssMgr.ChannelRefreshing)
                {
                    // If refreshing is not in progress,
                    // then check the minimum refresh interval, to see whether we need 
                    // to refresh.
                    if (_lastRefreshListTimestamp.AddMilliseconds(MinRefreshListInterval) <= DateTime.Now)
                    {
                        // If the last refresh was at time T, the next one is allowed at T +
                        // MinRefreshListInterval, so T + 900000 ms with the control's setting.
                        _lastRefreshListTimestamp = DateTime.Now;
                        // The downloads run in the background, so the next items shown come from
                        // the old array until each channel's refresh event replaces it.
                        _rssMgr.RefreshAllChannels();
                    }
                }
                _nextIndex = 0;
            }
            // Re-enabled at the end, so the next interval starts after this tick's work is done.
            _itemChangingTimer.Enabled = true;

        }

        #endregion
    }
}
