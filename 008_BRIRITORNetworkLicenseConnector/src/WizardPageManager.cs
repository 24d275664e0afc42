/*
 * Drives a Windows Forms wizard by swapping page controls into one group box and wiring the Next
 * and Previous buttons to navigation. Pages are registered by id, and AddFirstPage both registers
 * the start page and shows it. On a click, the current page's OnNextPage or OnPrevPage returns the
 * id to go to. The manager then hides the current page and shows that one, if it is registered and
 * different. A page can toggle the buttons through its status event, which is subscribed only
 * while that page is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BRIRITOR.Network.LicenseConnector
{
    public class WizardPageManager: IDisposable
    {
        public WizardPageManager(GroupBox groupBox, Button nextButton, Button prevButton)
        {
            _groupBox = groupBox;
            _nextButton = nextButton;
            _prevButton = prevButton;
            _nextButton.Click += new EventHandler(EventNextButtonOnClick);
            _prevButton.Click += new EventHandler(EventPrevButtonOnClick);
        }

        public void Dispose()
        {
            if (_nextButton!=null)
            {
                // A fresh delegate unsubscribes the original because delegate equality compares
                // target and method.
                _nextButton.Click -= new EventHandler(EventNextButtonOnClick);
            }
            if (_prevButton != null)
            {
                _prevButton.Click -= new EventHandler(EventPrevButtonOnClick);
            }
            _nextButton = null;
            _prevButton = null;
            _groupBox = null;
        }

        public void AddPage(IWizardPage page)
        {
            // Page ids must be unique; Dictionary.Add throws ArgumentException on a duplicate id.
            _pages.Add(page.PageId, page);
        }

        public void AddFirstPage(IWizardPage firstPage)
        {
            // Only takes effect while _firstPageId is still negative, so later calls are ignored.
            if (_firstPageId < 0)
            {
                _pages.Add(firstPage.PageId, firstPage);
                _firstPageId = firstPage.PageId;
                ShowPage(_firstPageId);
            }
        }

        private void HidePage(int pageId)
        {
            if (_pages.ContainsKey(pageId))
            {
                _pages[pageId].PageStatusUpdateEvent -= new PageStatusUpdate(PageStatusUpdate);
                // Clears every control in the group box, not only this page's, so the box should
                // hold nothing but the current page.
                _groupBox.Controls.Clear();
            }
        }

        private void ShowPage(int pageId)
        {
            if (_pages.ContainsKey(pageId))
            {
                _curPageId = pageId;
                _groupBox.Text = _pages[pageId].PageName;
                _groupBox.Controls.Add(_pages[pageId].PageControl);
                _pages[pageId].PageControl.Dock = DockStyle.Fill;
                _pages[pageId].PageStatusUpdateEvent += new PageStatusUpdate(PageStatusUpdate);

                if (_pages[pageId].IsEndPage)
                {
                    // With DialogResult OK, clicking Finish closes a modal host form with OK, and
                    // the click handler returns early for end pages.
                    _nextButton.DialogResult = DialogResult.OK;
                    _nextButton.Text = "&Finish";
                }
                else
                {
                    _nextButton.DialogResult = DialogResult.None;
                    _nextButton.Text = "&Next";
                }

                _pages[pageId].OnActivated();

                if (pageId == _firstPageId)
                {
                    _prevButton.Enabled = false;
                }
                _pages[pageId].PageControl.Focus();
            }
        }

        private void EventNextButtonOnClick(object sender, EventArgs e)
        {
            if (_pages[_curPageId].IsEndPage)
            {
                return;
            }

            if (_pages.ContainsKey(_curPageId))
            {
                int n;
                // Returning the current id keeps the wizard on this page; an id with no registered
                // page is also ignored.
                if ((n = _pages[_curPageId].OnNextPage()) != _curPageId)
                {
                    if (_pages.ContainsKey(n))
                    {
                        HidePage(_curPageId);
                        ShowPage(n);
                    }
                }
            }
        }

        private void EventPrevButtonOnClick(object sender, EventArgs e)
        {
            if (_pages.ContainsKey(_curPageId))
            {
                int n;
               
                if ((n = _pages[_curPageId].OnPrevPage()) != _curPageId)
                {
                    if (_pages.ContainsKey(n))
                    {
                        HidePage(_curPageId);
                        ShowPage(n);
                    }
                }
            }
        }

        private void PageStatusUpdate(bool enableNext, bool enablePrevious)
        {
            _nextButton.Enabled = enableNext;
            _prevButton.Enabled = enablePrevious;
            // The first page never enables Previous, whatever the page requests.
            if (_curPageId == _firstPageId)
            {
                _prevButton.Enabled = false;
            }
        }

        private GroupBox _groupBox;
        private Button _nextButton;
        private Button _prevButton;
        private Dictionary<int, IWizardPage> _pages= new Dictionary<int,IWizardPage>();
        /// <summary>
        /// -1 means no first page has been added and no page is shown yet.
        /// </summary>
        private int _firstPageId = -1;
        private int _curPageId = -1;
    }
}
