/*
 * Keeps a set of RSS channels keyed by feed URL, and each channel downloads and parses its feed on
 * its own background thread. The dictionary serves as the lock for channel changes and as the
 * disposed marker: once Dispose sets it to null, the public methods do nothing. When a channel
 * finishes a fetch, it calls back into the manager. The manager drops its cached combined item
 * array and raises its own event with the channel's URL. AllChannelItems rebuilds that array on
 * the next read by joining each channel's latest items. A failed or non-RSS download raises
 * nothing and leaves that channel's previous items in place.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;

namespace BRIRITOR.Common.UI.ClassicRssComponent
{
    /// <summary>
    /// This is class manages multiple RSS feed channels.
    /// </summary>
    public class RssFeedMgr : IDisposable
    {
        #region Public constructors & destructors

        /// <summary>
        /// Nothing to set up; the dictionary is created with its field, and channels start only
        /// through AddChannel.
        /// </summary>
        public RssFeedMgr()
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Get all valid RSS Feed items.
        /// </summary>
        public RssItem[] AllChannelItems
        {
            get
            {
                // Rebuilds only when the cache has been cleared; after Dispose both are null and
                // the getter returns null.
                if (_rssChannelLut != null && _allChannelItems == null)
                {
                    List<RssItem> rssItemList = new List<RssItem>();

                    lock (_rssChannelLut)
                    {
                        foreach (RssChannel rssChannel in _rssChannelLut.Values)
                        {
                            // Items are appended channel by channel in the dictionary's
                            // enumeration order.
                            rssItemList.AddRange(rssChannel.GetRssItems());
                        }
                    }

                    // Stays cached until a channel refresh or RemoveAllChannels clears it, so
                    // repeated reads return the same array instance.
                    _allChannelItems = rssItemList.ToArray();
                }

                return _allChannelItems;
            }
        }

        /// <summary>
        /// Check whether any of the channels is refreshing.
        /// </summary>
        public bool ChannelRefreshing
        {
            get
            {
                // True while any channel's download thread is alive; with no channels it is false.
                if (_rssChannelLut != null)
                {
                    foreach (RssChannel rssChannel in _rssChannelLut.Values)
                    {
                        if (rssChannel.Refreshing)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        #endregion

        #region Public delegates

        /// <summary>
        /// Carries the URL of the channel that refreshed and a copy of its new list of valid items.
        /// </summary>
        public delegate void ChannelItemListRefreshedEventHandler(string channelUrl, RssItem[] itemList);

        #endregion

        #region Public events

        /// <summary>
        /// Occurs when the channel retrieves its item list from the url.
        /// </summary>
        public event ChannelItemListRefreshedEventHandler ChannelItemListRefreshed;

        #endregion

        #region Protected/private fields

        /// <summary>
        /// Keyed by the exact URL string, so URLs that differ only in letter case or a trailing
        /// slash count as separate channels.
        /// </summary>
        private Dictionary<string, RssChannel> _rssChannelLut = new Dictionary<string, RssChannel>();
        /// <summary>
        /// Null means stale; the array is rebuilt on the next AllChannelItems read.
        /// </summary>
        private RssItem[] _allChannelItems;

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing path detaches subscribers and channels; both paths then null the fields,
        /// which turns later calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_rssChannelLut != null)
            {
                if (disposing)
                {
                    // Dropping subscribers first means a fetch still running on a channel thread
                    // cannot reach the owner after disposal.
                    this.ChannelItemListRefreshed = null;
                    this.RemoveAllChannels();
                }

                _allChannelItems = null;
                _rssChannelLut = null;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Add a RSS channel to manage its feed list.
        /// </summary>
        /// <param name="channelUrl"></param>
        public void AddChannel(string channelUrl)
        {
            if (_rssChannelLut != null)
            {
                lock (_rssChannelLut)
                {
                    // A duplicate URL is ignored, so adding a channel again does not start a
                    // second fetch.
                    if (!_rssChannelLut.ContainsKey(channelUrl))
                    {
                        _rssChannelLut.Add(channelUrl, new RssChannel(channelUrl));
                        _rssChannelLut[channelUrl].ItemListRefreshed += new RssChannel.ItemListRefreshedEventHandler(ChannelItemListRefreshedHandler);
                        // Starts the first download at once; Refresh returns immediately, and the
                        // result arrives later through ChannelItemListRefreshedHandler.
                        _rssChannelLut[channelUrl].Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Remove a RSS channel managed by this manager.
        /// </summary>
        /// <param name="channelUrl"></param>
        public void RemoveChannel(string channelUrl)
        {
            if (_rssChannelLut != null)
            {
                lock (_rssChannelLut)
                {
                    if (_rssChannelLut.ContainsKey(channelUrl))
                    {
                        // Delegates compare by target and method, so this new delegate removes the
                        // one added in AddChannel; a download already running for the channel
                        // finishes but no longer reports here.
                        _rssChannelLut[channelUrl].ItemListRefreshed -= new RssChannel.ItemListRefreshedEventHandler(ChannelItemListRefreshedHandler);
                        _rssChannelLut.Remove(channelUrl);
                    }
                }
            }
        }

        /// <summary>
        /// Remove all RSS channels managed by this manager.
        /// </summary>
        public void RemoveAllChannels()
        {
            if (_rssChannelLut != null)
            {
                lock (_rssChannelLut)
                {
                    foreach (RssChannel rssChannel in _rssChannelLut.Values)
                    {
                        rssChannel.ItemListRefreshed -= new RssChannel.ItemListRefreshedEventHandler(ChannelItemListRefreshedHandler);
                    }
                    _rssChannelLut.Clear();
                    // Clearing the cache makes the next AllChannelItems read return an empty
                    // array.
                    _allChannelItems = null;
                }
            }
        }

        /// <summary>
        /// Refresh all RSS channels managed by this manager.
        /// </summary>
        public void RefreshAllChannels()
        {
            if (_rssChannelLut != null)
            {
                lock (_rssChannelLut)
                {
                    foreach (RssChannel rssChannel in _rssChannelLut.Values)
                    {
                        // A channel whose download is still running ignores this call.
                        rssChannel.Refresh();
                    }
                }
            }
        }

        #endregion

        #region Protected/private methods

        /// <summary>
        /// Runs on the channel's download thread, so the manager's event is also raised off the UI
        /// thread.
        /// </summary>
        private void ChannelItemListRefreshedHandler(RssChannel channel, RssItem[] itemList)
        {
            
            // Marks the cache stale so the next AllChannelItems read includes the new list.
            _allChannelItems = null;

            if (this.ChannelItemListRefreshed != null)
            {
                this.ChannelItemListRefreshed(channel.ChannelUrl, itemList);
            }
        }

        #endregion

        /// <summary>
        /// Holds one feed URL, its title and its last successful list of valid items, and fetches
        /// the feed on a new thread for each refresh.
        /// </summary>
        private class RssChannel
        {
            #region Public constructors & destructors

            public RssChannel(string channelUrl)
            {
                _channelUrl = channelUrl;
            }

            #endregion

            #region Protected/private fields

            private Thread _refreshThread;
            private List<RssItem> _itemList = new List<RssItem>();
            private string _channelUrl;
            /// <summary>
            /// Set from the channel's title element on each successful fetch; empty when that
            /// element is missing.
            /// </summary>
            private string _title = "";

            #endregion

            #region Public delegates

            public delegate void ItemListRefreshedEventHandler(RssChannel channel, RssItem[] itemList);

            #endregion

            #region Public properties

            public string ChannelUrl
            {
                get { return _channelUrl; }
            }

            public string Title
            {
                get { return _title; }
            }

            #endregion

            #region Public events

            /// <summary>
            /// Occurs when an item list is successfully provided from the feed url.
            /// </summary>
            public event ItemListRefreshedEventHandler ItemListRefreshed;

            #endregion

            #region Public properties

            /// <summary>
            /// Check whether the channel is currently refreshing the RSS Feed item list.
            /// </summary>
            public bool Refreshing
            {
                // A thread that has finished or failed counts as not refreshing, which lets the
                // next Refresh start a new one.
                get { return (_refreshThread != null && _refreshThread.IsAlive); }
            }

            #endregion

            #region Public methods

            /// <summary>
            /// Get the latest item list successfully provided from the feed url.
            /// </summary>
            /// <returns></returns>
            public RssItem[] GetRssItems()
            {
                RssItem[] itemList;

                // Copying under the same lock that the refresh uses means callers get either the
                // old list or the new complete one, never a half-filled list.
                lock (_itemList)
                {
                    itemList = _itemList.ToArray();
                }
                
                return itemList;
            }

            /// <summary>
            /// Refresh the item from the feed url.
            /// </summary>
            public void Refresh()
            {
                // Locking the channel makes the check and the thread start a single step, so two
                // concurrent calls cannot start two downloads.
                lock (this)
                {
                    if (!this.Refreshing)
                    {
                        _refreshThread = new Thread(RefreshThread);
                        _refreshThread.Start();
                    }
                }
            }
            #endregion

            #region Protected/private methods

            private void RefreshThread()
            {
                // Any exception, such as a network or XML parse error, is swallowed, so a failed
                // fetch leaves the previous items and raises no event.
                try
                {
                    // XmlTextReader given a URL string fetches that URL itself, so the network
                    // download happens here on the background thread.
                    using (XmlTextReader txtReader = new XmlTextReader(_channelUrl))
                    {
                        // With no resolver, external DTDs and entities referenced by the feed are
                        // not fetched.
                        txtReader.XmlResolver = null;

                        XmlDocument doc = new XmlDocument();
                        doc.Load(txtReader);

                        // Only a document whose root element is rss with a channel child is
                        // accepted; anything else returns without touching the item list or
                        // raising the event.
                        XmlElement rssElement = doc["rss"];
                        if (rssElement == null)
                        {
                            return;
                        }

                        XmlElement channelElement = rssElement["channel"];
                        if (channelElement == null)
                        {
                            return;
                        }

                        XmlElement topTitleElement = channelElement["title"];

                        _title = topTitleElement != null ? topTitleElement.InnerText : "";

                        // Clearing and refilling happen under one lock, so readers of GetRssItems
                        // never see a partial list.
                        lock (_itemList)
                        {
                            _itemList.Clear();
                            foreach (XmlNode childNode in channelElement.ChildNodes)
                            {
                                // Only direct item children of channel are read, and RssItem
                                // decides through IsValidItem which of them to keep.
                                if (childNode.Name == "item")
                                {
                                    RssItem rssItem = new RssItem(childNode);
                                    if (rssItem.IsValidItem)
                                    {
                                        _itemList.Add(rssItem);
                                    }
                                }
                            }
                        }

                        if (this.ItemListRefreshed != null)
                        {
                            // Subscribers get a copy, so later refreshes do not change the array
                            // they hold.
                            this.ItemListRefreshed(this, _itemList.ToArray());
                        }
                    }
                }
                catch (Exception ex)
                {
                }

            }
            #endregion
        }
    }
}
