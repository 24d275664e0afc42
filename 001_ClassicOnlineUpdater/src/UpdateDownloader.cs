/*
 * Shows a modal progress dialog that downloads every package listed in an update catalog into a
 * packages folder, resuming from any partial file already there. The constructor totals the
 * package sizes and sizes the progress bar, and OnLoad starts a worker thread that walks the
 * catalog. For each entry the worker opens the local file, runs an HttpDownloader over it, waits
 * for it to finish and verifies the checksum. HttpDownloader runs its own thread that reads the
 * package from the remote update service and raises progress events back into the dialog. Both
 * threads touch controls only through the Invoke-marshalling helpers, and both poll the shared
 * _cancelIssued flag, which is set only after the user confirms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Jayrock.Json;
using Jayrock.Json.Conversion;

// Needed for using BRIRITOR OnlineUpdate.
using BRIRITOR.Common.OnlineUpdate.UpdateCore;


namespace ClassicOnlineUpdater
{
	/// <summary>
	/// The dialog result is OK only after every catalog entry has been downloaded and its checksum
	/// matched; every cancel or failure path closes with Cancel.
	/// </summary>
	class	UpdateDownloader
					:	Form
	{
				// Host used for downloading update packages.
		string			_host;

				// Identification number sent to update server.
		string			_sno;
				// Update catalog containing list of update packages.
		UpdateCatalog	_catalog;
				// Folder path where downloaded update packages are saved.
		string			_packagesFolderPath;
				// Update downloading is performed in this separate thread.
		Thread			_thread;
				// Folder for failed download packages and files already updated but has to revert for failing other updates.
		string			_deprecatedFolderPath;

				// Download speed and estimate update time timer.
		DateTime		_nextDownloadEstimateUpdate=DateTime.MinValue;
				// Misc values used in calculating download speed and estimated update time.
		RunningTotal	_runningTotal=new RunningTotal(new TimeSpan(0, 0, 30));

				// Total update download size from all update packages.
		long			_totalSize;
				// Total downloaded update packages size.
		long			_progressSize;
				// Current or resume progress of downloading update package.
		long			_packageCurSize;
				// Base size for calculating progress. Used by resume download.
		long			_packageBaseSize;

				// Flag to control closing of dialog.
		bool			_cancelIssued;
				// Flag to control closing of dialog.
		bool			_closeIssued;
				// Number of left shift used in scaling progress size into ProgressBar's.
				// ProgressBar's control value is 32 bits.
		int				_progressBarScaleShift;

				// Designer components.
		private System.ComponentModel.IContainer	components;
		private Button			uxCancel;
		private ProgressBar		uxProgressBar;
		private Label			uxProgressLabel;
		private Label			uxRemainingTime;
		private Label			uxDownloadSpeed;

	/// <summary>
	/// Nothing is downloaded here: the worker thread is only created, and the catalog is enumerated
	/// once to total the sizes.
	/// </summary>
	public		UpdateDownloader(	string host,
									string sno,
									UpdateCatalog catalog,
									string packagesFolderPath,
									string deprecatedFolderPath)
	{
		InitializeComponent();

		_host=host;
		_sno=sno;
		_catalog=catalog;
		_packagesFolderPath=packagesFolderPath;
		_deprecatedFolderPath=deprecatedFolderPath;

		_thread=new Thread(DownloadThread);

		foreach (UpdateCatalog.Entry entry in _catalog)
		{
			this._totalSize+=entry.DownloadSize;
		}

		{
			// The total is halved until it fits an int, counting the shifts. Example:
			// 5,000,000,000 bytes becomes 2,500,000,000 and then 1,250,000,000, so the shift is 2.
			long remain=_totalSize;
			while (remain>Int32.MaxValue)
			{
				remain>>=1;
				_progressBarScaleShift++;
			}
			// Maximum must fit in an int, so UpdateProgressBar shifts every progress sum right by
			// the same count to keep Value within Maximum.
			uxProgressBar.Maximum=(int)remain;
			uxProgressBar.Value=0;
		}
	}

	protected override void	OnLoad(EventArgs e)
	{
		base.OnLoad(e);

		// Starting here rather than in the constructor means the form's handle exists before the
		// worker first marshals calls through Invoke.
		_thread.Start();
	}

	protected override void	OnClosing(CancelEventArgs e)
	{
		// CloseDialog sets _closeIssued before it closes, so only the dialog's own close goes
		// through. A user close becomes a cancel request, and the window stays open until the
		// worker reacts.
		if (!_closeIssued)
		{	// Cancel closing...
			IssueCancelCommand();
			e.Cancel=true;
		}
	}

	private void			uxCancel_Click(object sender, EventArgs e)
	{
		IssueCancelCommand();
	}

	/// <summary>
	/// Runs on the worker thread and owns the whole download sequence; it ends in exactly one
	/// CloseDialog call, through either the OK path or CancelDownload.
	/// </summary>
	private void			DownloadThread()
	{
		try
		{
			if (!Directory.Exists(_packagesFolderPath))
			{
				Util.DirectoryCreateWithFullControlForEveryone(_packagesFolderPath);
			}

			// Saves the catalog as JSON in the packages folder, named from the upper-cased _sno,
			// before any package is fetched.
			File.WriteAllText(	Path.Combine(
					_packagesFolderPath,
					this._sno.ToUpper()+".cache"),
				Jayrock.Json.Conversion.JsonConvert.ExportToString(this._catalog.ToJson()));

			string				httpDownloadUrl=Global.UrlGetUpdatePackage;

			foreach (UpdateCatalog.Entry entry in this._catalog)
			{
				// Retries the same entry until it verifies or a cancel is confirmed; a successful
				// entry leaves through the break.
				while (true)
				{
					if (_cancelIssued)
					{
						CancelDownload();
						return;
					}

					try
					{
						StringBuilder	statusBuilder=new StringBuilder();

						statusBuilder.Append("Downloading...");
						statusBuilder.AppendLine();
						statusBuilder.Append(entry.Title);

						SetProgressLabel(statusBuilder.ToString());

						string				filename=Path.Combine(
							this._packagesFolderPath, entry.UpdateId+".zip");

						FileStream			fileStream=File.Open(
							filename,
							FileMode.OpenOrCreate,
							FileAccess.ReadWrite);

						// A local file longer than the catalog size cannot be a valid partial
						// download, so it is handed to Util.FileDelete with the deprecated folder
						// and reopened empty.
						if (fileStream.Length>entry.DownloadSize)
						{	// File has extra lengths. Possibly corrupted package file size.
							fileStream.Close();
							fileStream.Dispose();

							Util.FileDelete(filename, this._deprecatedFolderPath, 0, null);
							fileStream=File.Open(
								filename,
								FileMode.OpenOrCreate,
								FileAccess.ReadWrite);
						}

						// The using takes the variable as it now stands, so the reopened stream is
						// the one disposed.
						using (fileStream)
						{
							// Appending at the end, and passing that length as the resume
							// position, lets a partial file from an earlier run continue where it
							// stopped; a new file starts at 0.
							fileStream.Position=fileStream.Length;

							// Bytes already on disk go into _packageBaseSize and bytes received in
							// this run into _packageCurSize; both feed the progress sum.
							this._packageBaseSize=fileStream.Length;
							this._packageCurSize=0;
							UpdateProgressBar();

							HttpDownloader		httpDownloader=new HttpDownloader(
								this._host, this._sno, entry, fileStream, (int)fileStream.Position);
							httpDownloader.DownloadProgress+=EventDownloadProgress;
							httpDownloader.Start();

							// Blocks this worker until the download thread ends; meanwhile
							// progress arrives through EventDownloadProgress on that thread.
							httpDownloader.WaitEnded();

							if (httpDownloader.ThrownException!=null)
							{
								// Wrapping the stored exception sends it to the retry prompt
								// below.
								throw new DownloadErrorExceptions(httpDownloader.ThrownException);
							}
						}

						// An abort ends the transfer without an exception, so the flag is checked
						// again before a partial file reaches the checksum test.
						if (_cancelIssued)
						{
							CancelDownload();
							return;
						}

						// A mismatching file is removed, so a retry downloads the package from the
						// start rather than resuming corrupt data.
						if (Util.FileGetChecksum(filename)!=entry.Checksum)
						{
							Util.FileDelete(filename, this._deprecatedFolderPath, 0, null);
							throw new ChecksumErrorException(entry.Title, filename);
						}

						// The verified entry's full size moves into _progressSize, and the
						// per-package counters reset so it is not counted twice.
						this._progressSize+=entry.DownloadSize;
						this._packageBaseSize=0;
						this._packageCurSize=0;
						UpdateDownloadEstimate(false);
						UpdateProgressBar();

						break;
					}
					catch (Exception ex)
					{
						StringBuilder	messageBuilder=new StringBuilder();

						messageBuilder.AppendFormat(
							"Failed to download update package '{0}'.", entry.Title);
						messageBuilder.AppendLine();
						messageBuilder.Append(ex.Message);
						messageBuilder.AppendLine();
						messageBuilder.AppendLine();
						messageBuilder.Append("Do you want to retry download?");
						messageBuilder.AppendLine();
						messageBuilder.Append("    Press [Retry] to retry download.");
						messageBuilder.AppendLine();
						messageBuilder.Append("    Press [Cancel] to cancel update (can resume later).");

						// Retry leaves the flag unset, so the loop downloads the entry again,
						// resuming from whatever reached the file. Cancel still needs confirmation
						// in IssueCancelCommand, and a No answer also retries.
						if (ShowMessage(messageBuilder.ToString(),
								"Download Failed",
								MessageBoxButtons.RetryCancel)==DialogResult.Cancel)
						{
							IssueCancelCommand();
						}
					}
				}
			}

			if (this._cancelIssued)
			{
				CancelDownload();
				return;
			}

			// Forced so the final speed and the "Download completed" text are shown regardless of
			// the one-second throttle.
			UpdateDownloadEstimate(true);
			Thread.Sleep(500);
			CloseDialog(DialogResult.OK);
		}
		catch (Exception ex)
		{
			// Reached for errors outside the per-entry retry loop, such as creating the folder or
			// writing the cache file; these end the whole download.
			Logger.LogError(
				"Failed to download update package."+Environment.NewLine+ex.ToString());

			this.ShowMessage(
				"Failed to download update package."+Environment.NewLine+ex.Message,
				"Download Failed");

			CancelDownload();
		}
	}

	/// <summary>
	/// Called from the UI thread (button, closing) and from the worker (retry prompt); ShowMessage
	/// marshals the question either way. Only a Yes sets the flag, and nothing clears it.
	/// </summary>
	private void			IssueCancelCommand()
	{	// Issue cancelling of update.
		if (!this._cancelIssued)
		{
			DialogResult		dialogResult=ShowMessage(
				"Are you sure you want to cancel update?",
				"Confirm Cancel Update",
				MessageBoxButtons.YesNo);

			if (dialogResult==DialogResult.Yes)
			{
				this._cancelIssued=true;
			}
		}
	}

	/// <summary>
	/// Runs on the worker thread. Partial package files are left in place, so a later run can
	/// resume them.
	/// </summary>
	private void			CancelDownload()
	{
		SetCancellingDownload();
		Thread.Sleep(500);
		CloseDialog(DialogResult.Cancel);
	}

	/// <summary>
	/// Runs on the HttpDownloader thread while that downloader holds its own lock, so each Invoke
	/// made here holds back the next chunk until the UI thread has handled it.
	/// </summary>
	private void			EventDownloadProgress(	HttpDownloader	sender,
													int				downloadedBytes)
	{
		if (this._cancelIssued)
		{
			SetCancellingDownload();
			// Abort takes the downloader's lock again on the same thread, which is allowed; the
			// read loop then sees the null stream and returns.
			sender.Abort();
			return;
		}

		// TotalDownloaded counts only this run's bytes, so it sits on top of _packageBaseSize.
		this._packageCurSize=sender.TotalDownloaded;
		// Each chunk is stamped with the current time; the speed is the sum of the last 30 seconds
		// of stamps.
		this._runningTotal.StampValue(downloadedBytes);
		this.UpdateDownloadEstimate(false);
		this.UpdateProgressBar();
	}

	#region	UI thread functions.

	private	delegate	DialogResult	ShowMessageDelegate2(	string			message,
															string			caption);
	private	delegate	DialogResult	ShowMessageDelegate3(	string			message,
															string			caption,
													MessageBoxButtons		buttons);
	/// <summary>
	/// Off the UI thread it re-invokes itself synchronously and returns the button the user
	/// pressed, so the caller blocks until the box is closed.
	/// </summary>
	private DialogResult	ShowMessage(	string			message,
											string			caption)
	{
		if (this.InvokeRequired)
		{
			return (DialogResult)Invoke(new ShowMessageDelegate2(ShowMessage), new object[]{message, caption});
		}
		return MessageBox.Show(this, message, caption);
	}

	private DialogResult	ShowMessage(	string					message,
											string					caption,
											MessageBoxButtons		buttons)
	{
		if (this.InvokeRequired)
		{
			return (DialogResult)Invoke(new ShowMessageDelegate3(ShowMessage), new object[]{message, caption, buttons});
		}
		return MessageBox.Show(this, message, caption, buttons);
	}

	private	delegate	void		CloseDialogDelegate(DialogResult dialogResult);
	/// <summary>
	/// Sets _closeIssued first so that OnClosing lets this close through instead of turning it into
	/// a cancel prompt.
	/// </summary>
	private void			CloseDialog(	DialogResult			dialogResult)
	{
		if (this.InvokeRequired)
		{
			Invoke(new CloseDialogDelegate(CloseDialog), new object[]{dialogResult});
			return;
		}

		this._closeIssued=true;
		this.DialogResult=dialogResult;
		Close();
	}

	private	delegate	void		SetCancellingDownloadDelegate();
	private void			SetCancellingDownload()
	{
		if (this.InvokeRequired)
		{
			Invoke(new SetCancellingDownloadDelegate(SetCancellingDownload));
			return;
		}

		this.uxProgressLabel.Text="Canceling... Please wait...";
		this.uxDownloadSpeed.Text=null;
		this.uxRemainingTime.Text=null;
	}

	private	delegate	void		SetProgressLabelDelegate(string text);
	private void			SetProgressLabel(string text)
	{
		if (this.uxProgressLabel.InvokeRequired)
		{
			this.uxProgressLabel.Invoke(new SetProgressLabelDelegate(SetProgressLabel), new object[]{text});
			return;
		}

		this.uxProgressLabel.Text=text;
	}

	private	delegate	void		UpdateProgressBarDelegate();
	/// <summary>
	/// Example: with shift 2, a progress sum of 400,000,000 bytes sets Value to 100,000,000.
	/// </summary>
	private void			UpdateProgressBar()
	{
		if (this.uxProgressBar.InvokeRequired)
		{
			this.uxProgressBar.Invoke(new UpdateProgressBarDelegate(UpdateProgressBar));
			return;
		}

		long				value=this._progressSize+_packageBaseSize+_packageCurSize;
		uxProgressBar.Value=(int)(value>>_progressBarScaleShift);
	}

	private	delegate	void	UpdateDownloadEstimateDelegate(bool forceUpdate);
	/// <summary>
	/// Without forceUpdate the labels refresh at most once per second, however often progress
	/// events arrive.
	/// </summary>
	private void			UpdateDownloadEstimate(	bool			forceUpdate)
	{
		if (this.InvokeRequired)
		{
			Invoke(new UpdateDownloadEstimateDelegate(UpdateDownloadEstimate), new object[]{forceUpdate});
			return;
		}

		if (forceUpdate || this._nextDownloadEstimateUpdate<=DateTime.Now)
		{
			this._nextDownloadEstimateUpdate=DateTime.Now.AddSeconds(1);

			// The window total divided by the 30-second span gives the speed. Example: 3,145,728
			// bytes gives 104,857.6 B/s, which shows as "102.4 KB/s".
			double			bytesPerSecond=(double)this._runningTotal.Total/30.0;

			if (bytesPerSecond>=0x100000)
			{
				this.uxDownloadSpeed.Text=String.Format("Download Speed: {0:N1} MB/s", bytesPerSecond/0x100000);
			}
			else if (bytesPerSecond>=1024)
			{
				this.uxDownloadSpeed.Text=String.Format("Download Speed: {0:N1} KB/s", bytesPerSecond/1024);
			}
			else
			{
				this.uxDownloadSpeed.Text=String.Format("Download Speed: {0} Bytes/s", Math.Round(bytesPerSecond));
			}

			// Clamped at zero so that a count above the catalog size cannot give a negative
			// estimate.
			long			downloadRemaining=this._totalSize-(this._progressSize+_packageBaseSize+_packageCurSize);

			if (downloadRemaining<0)
			{
				downloadRemaining=0;
			}

			// Example: 3,725 seconds gives 5 seconds and 62 minutes, then 2 minutes and 1 hour, so
			// the label reads "1 Hour 2 Minutes 5 Seconds.".
			long			estimatedRemainingSeconds=(long)((double)downloadRemaining/bytesPerSecond);
			if (estimatedRemainingSeconds>5)
			{
				#region	Calculating time remaining.
				long			seconds=estimatedRemainingSeconds%60;
				long			totalMinutes=estimatedRemainingSeconds/60;
				string			value=String.Format("{0} Second{1}.", seconds, seconds>1?"s":"");
				if (totalMinutes>0)
				{
					long		minutes=totalMinutes%60;
					long		totalHours=totalMinutes/60;
					value=String.Format("{0} Minute{1} ", minutes, minutes>1?"s":"")+value;
					if (totalHours>0)
					{
						long	hours=totalHours%24;
						long	days=totalHours/24;
						value=String.Format("{0} Hour{1} ", hours, hours>1?"s":"")+value;
						if (days>0)
						{
							value=String.Format("{0} Day{1} ", days, days>1?"s":"")+value;
						}
					}
				}
				#endregion

				this.uxRemainingTime.Text="Remaining Time: "+value;
			}
			else if (downloadRemaining>0)
			{
				this.uxRemainingTime.Text="Remaining Time: Less than 5 seconds.";
			}
			else
			{
				this.uxRemainingTime.Text="Remaining Time: Download completed.";
			}
		}
	}
	#endregion	// UI thread functions.

	#region	Designer functions.

	protected override void	Dispose(bool disposing)
	{
		if (disposing && components!=null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void			InitializeComponent()
	{
		this.uxCancel=new Button();
		this.uxProgressBar=new ProgressBar();
		this.uxProgressLabel=new Label();
		this.uxRemainingTime=new Label();
		this.uxDownloadSpeed=new Label();
		this.SuspendLayout();
		//
		// uxCancel
		//
		this.uxCancel.Anchor=AnchorStyles.Bottom | AnchorStyles.Right;
		this.uxCancel.Location=new Point(297, 107);
		this.uxCancel.Name="uxCancel";
		this.uxCancel.Size=new Size(75, 23);
		this.uxCancel.TabIndex=2;
		this.uxCancel.Text="Cancel";
		this.uxCancel.UseVisualStyleBackColor=true;
		this.uxCancel.Click+=new EventHandler(this.uxCancel_Click);
		//
		// uxProgressBar
		//
		this.uxProgressBar.Anchor=AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this.uxProgressBar.Location=new Point(12, 47);
		this.uxProgressBar.Name="uxProgressBar";
		this.uxProgressBar.Size=new Size(360, 23);
		this.uxProgressBar.TabIndex=1;
		//
		// uxProgressLabel
		//
		this.uxProgressLabel.Anchor=AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		this.uxProgressLabel.Location=new Point(12, 9);
		this.uxProgressLabel.Name="uxProgressLabel";
		this.uxProgressLabel.Size=new Size(360, 35);
		this.uxProgressLabel.TabIndex=0;
		this.uxProgressLabel.Text="Preparing to download...";
		this.uxProgressLabel.TextAlign=ContentAlignment.BottomLeft;
		//
		// uxRemainingTime
		//
		this.uxRemainingTime.Anchor=AnchorStyles.Bottom | AnchorStyles.Left;
		this.uxRemainingTime.AutoSize=true;
		this.uxRemainingTime.Location=new Point(12, 73);
		this.uxRemainingTime.Name="uxRemainingTime";
		this.uxRemainingTime.Size=new Size(150, 13);
		this.uxRemainingTime.TabIndex=3;
		this.uxRemainingTime.Text="Remaining Time: Calculating...";
		//
		// uxDownloadSpeed
		//
		this.uxDownloadSpeed.Anchor=AnchorStyles.Bottom | AnchorStyles.Left;
		this.uxDownloadSpeed.AutoSize=true;
		this.uxDownloadSpeed.Location=new Point(12, 88);
		this.uxDownloadSpeed.Name="uxDownloadSpeed";
		this.uxDownloadSpeed.Size=new Size(128, 13);
		this.uxDownloadSpeed.TabIndex=3;
		this.uxDownloadSpeed.Text="Download Speed: 0 KB/s";
		//
		// UpdateDownloader
		//
		this.AutoScaleDimensions=new SizeF(6F, 13F);
		this.AutoScaleMode=AutoScaleMode.Font;
		this.ClientSize=new Size(384, 142);
		this.Controls.Add(this.uxDownloadSpeed);
		this.Controls.Add(this.uxRemainingTime);
		this.Controls.Add(this.uxProgressLabel);
		this.Controls.Add(this.uxProgressBar);
		this.Controls.Add(this.uxCancel);
		this.FormBorderStyle=FormBorderStyle.FixedSingle;
		this.MaximizeBox=false;
		this.MinimizeBox=false;
		this.Name="UpdateDownloader";
		this.ShowIcon=false;
		this.StartPosition=FormStartPosition.CenterParent;
		this.Text="Update Downloader";
		this.ResumeLayout(false);
		this.PerformLayout();
	}
	#endregion	// Designer functions.

		/// <summary>
		/// A sliding-window sum: values are stamped with their arrival time, and only stamps inside
		/// the duration count.
		/// </summary>
		private class		RunningTotal
		{
				// Duration or time slice for total.
			TimeSpan			_duration;
				// Total value members based on given duration.
			List<EntryStamp>	_entryList=new List<EntryStamp>();

						// The running total within duration window.
			public long			Total
			{
				get
				{
					// Reading also prunes: entries older than the window are dropped while the
					// rest are summed, so the list stays bounded by recent traffic.
					lock (this)
					{
						long					total=0;
						DateTime				threshold=DateTime.Now-this._duration;
						List<EntryStamp>		newEntryList=new List<EntryStamp>();

						foreach (EntryStamp e in this._entryList)
						{
							if (e.Timestamp>=threshold)
							{
								total+=e.Value;
								newEntryList.Add(e);
							}
						}

						this._entryList=newEntryList;

						return total;
					}
				}
			}

			public		RunningTotal(			TimeSpan			duration)
			{
				this._duration=duration;
			}

			/// <summary>
			/// Locked because stamps arrive from the download thread while Total is read on the UI
			/// thread.
			/// </summary>
			public void				StampValue(	long				value)
			{
				lock (this)
				{
					this._entryList.Add(new EntryStamp(value));
				}
			}

			/// <summary>
			/// The timestamp is taken when the stamp is constructed, not passed in.
			/// </summary>
			private class		EntryStamp
			{
						// Value member that was stamp ed.
						public long			Value
						{
							get { return _value; }
						}
				private long				_value;

						// Timestamp of value member.
						public DateTime		Timestamp
						{
							get { return _timestamp; }
						}
				private DateTime			_timestamp=DateTime.Now;

				public		EntryStamp(		long		value)
				{
					this._value=value;
				}
			}
		}
	}

	/// <summary>
	/// A single-use downloader: one thread fetches one catalog entry from the update service into a
	/// caller-owned stream. Status goes from Idle to Requesting at Start, then to Downloading, and
	/// ends as Completed or Aborted.
	/// </summary>
	class	HttpDownloader
			:	IDisposable
	{
		public delegate void DownloaderEvent(HttpDownloader sender);
		public delegate void DownloaderProgressEvent(HttpDownloader sender, int downloadedBytes);

		public		enum DownloadStatus
		{
			Idle, Requesting, Downloading, Completed, Aborted
		}

				// The downloader status.
				public DownloadStatus	Status
				{
					get { return _status; }
				}

				// The downloader resume position or lastly downloaded position.
				public int				ResumePosition
				{
					get { return _resumePosition; }
				}

				// A shared variable for exception thrown in the downloading thread.
				public Exception		ThrownException
				{
					get { return _thrownException; }
				}

				// Total number of bytes downloaded.
				public int				TotalDownloaded
				{
					get { return _totalDownloaded; }
				}

				// Added as HttpDownloader.DownloadCompleted event.
				public event DownloaderEvent DownloadCompleted
				{
					add { this._downloadCompletedEvent+=value; }
					remove { this._downloadCompletedEvent-=value; }
				}
		private event	DownloaderEvent		_downloadCompletedEvent;

				// Added as HttpDownloader.DownloadProgress event.
				public event DownloaderProgressEvent DownloadProgress
				{
					add { this._downloadProgressEvent+=value; }
					remove { this._downloadProgressEvent-=value; }
				}
		private event	DownloaderProgressEvent	_downloadProgressEvent;

				// Added as HttpDownloader.DownloadAborted event.
				public event DownloaderEvent DownloadAborted
				{
					add { this._downloadAbortedEvent+=value; }
					remove { this._downloadAbortedEvent-=value; }
				}
		private event	DownloaderEvent		_downloadAbortedEvent;

		private	string		_sno;
		/// <summary>
		/// Used only when the caller passes a null or empty host.
		/// </summary>
		private	string		_serverHost="127.0.0.1";
		private	UpdateCatalog.Entry	_catalogEntry;
		private	volatile	Thread		_downloadThread;
		private volatile	Stream		_outStream;
		private DownloadStatus	_status;
		private int				_resumePosition;
		private Exception		_thrownException;
		private int				_totalDownloaded;

		/// <summary>
		/// Create instance of file downloader. NOTE: Object can be used once!
		/// </summary>
		/// <param name="serverHost">Address to remote update server.</param>
		/// <param name="sno">Identification number sent to update server.</param>
		/// <param name="catalogEntry">Catalog entry of the update package to download.</param>
		/// <param name="outStream">Stream to use when saving file data.</param>
		/// <param name="resumePosition">Position to resume the download from.</param>
		public		HttpDownloader(	string				serverHost,
									string				sno,
									UpdateCatalog.Entry	catalogEntry,
									Stream				outStream,
									int					resumePosition)
		{
			// All argument checks run before any field is set, so a rejected call leaves no partly
			// built object.
			if (sno==null)
				throw new ArgumentNullException("sno");
			if (sno.Length<=0)
				throw new ArgumentException("Not allowed to have empty string.", "sno");
			if (catalogEntry==null)
				throw new ArgumentNullException("catalogEntry");
			if (outStream==null)
				throw new ArgumentNullException("outStream");

			if (!outStream.CanWrite)
				throw new ArgumentException("Output stream is not writable.", "outStream");

			if (serverHost!=null && serverHost.Length>0)
			{
				this._serverHost=serverHost;
			}

			this._sno=sno;
			this._catalogEntry=catalogEntry;
			this._outStream=outStream;
			this._resumePosition=resumePosition;
			this._downloadThread=new Thread(WorkingThread);
		}

			/// <summary>
			/// Start the download.
			/// </summary>
		public void			Start()
		{
			// The call does nothing once the thread is running or has ended, or after Dispose has
			// cleared it. Once the stream is released, a start attempt on the idle thread throws
			// instead.
			Thread			thread=this._downloadThread;
			if (thread!=null && !thread.IsAlive)
			{
				if (this._outStream==null)
				{
					throw new	FileDownloaderException(	FileDownloaderError.ReuseNotAllowed,
													"Cannot reuse HttpDownloader object.");
				}

				this._status=HttpDownloader.DownloadStatus.Requesting;

				thread.Start();
			}
		}

			/// <summary>
			/// Abort the file download.
			/// </summary>
		public void			Abort()
		{
			// Only releases the output stream; the worker notices this at its next chunk and
			// stops.
			this.CloseStream(true);
		}

			/// <summary>
			/// Wait until thread in downloader is ended.
			/// </summary>
		public void			WaitEnded()
		{
			// Returns at once after Dispose, because the thread reference is then null.
			Thread			thread=this._downloadThread;
			if (thread!=null)
			{
				thread.Join();
			}
		}

			/// <summary>
			/// Wait until thread in downloader is ended.
			/// </summary>
		public bool			WaitEnded(int millisecondsTimeout)
		{
			Thread			thread=this._downloadThread;
			// Returns true when there is no thread to wait for; otherwise it returns whether the
			// thread ended within the timeout.
			return (thread==null)?true:thread.Join(millisecondsTimeout);
		}

		/// <summary>
		/// Nulling _outStream under the lock is the stop signal for the read loop. Only the first
		/// call has any effect, and only an abort raises DownloadAborted. The stream is not closed
		/// here; the caller that owns it disposes it.
		/// </summary>
		private void		CloseStream(bool		abort)
		{
			lock (this)
			{
				if (this._outStream!=null)
				{
					this._outStream=null;
					if (abort)
					{
						this._status=HttpDownloader.DownloadStatus.Aborted;
						if (this._downloadAbortedEvent!=null)
						{
							this._downloadAbortedEvent(this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Any exception is stored in ThrownException rather than thrown, and the caller reads it
		/// after WaitEnded.
		/// </summary>
		private void		WorkingThread()
		{
			if (this._outStream==null)
				return;

			try
			{
				if (this._outStream==null)
					return;

				// The request is a JSON object that holds the catalog entry's JSON and the _sno
				// string.
				JsonObject			obj=new JsonObject();
				obj["UpdateCatalog.Entry"]=this._catalogEntry.ToJson();
				obj["Sno"]=this._sno;

				UpdateResource		resource=UpdateService.GetRemoteUpdateService(this._serverHost)
					.GetResource(obj.ToString());

				using (resource)
				{
					using (Stream stream=resource.OpenStream())
					{
						// Chunks of 0x19000 bytes (102,400); each chunk is one write and one
						// progress event.
						const int	transferSize=0x19000;
						byte[]		buffer=new byte[transferSize];
						int			readBytes;

						stream.ReadTimeout=1000*30;	// 30 seconds.

						// Starts reading the source at the resume offset, which matches the length
						// already in the local file.
						stream.Position=this._resumePosition;

						while ((readBytes=stream.Read(buffer, 0, buffer.Length))>0)
						{
							// Checking the stream and writing under one lock means an Abort either
							// lands before a chunk is written or waits until it has been written.
							lock (this)
							{
								if (this._outStream==null)
								{
									return;
								}

								this._totalDownloaded+=readBytes;

								this._outStream.Write(buffer, 0, readBytes);
								this._status=HttpDownloader.DownloadStatus.Downloading;

								if (this._downloadProgressEvent!=null)
								{
									this._downloadProgressEvent(this, readBytes);
								}
							}
						}
					}
				}

				// Completed is set only if no abort released the stream during the transfer.
				lock (this)
				{
					if (this._outStream!=null)
					{
						this._status=HttpDownloader.DownloadStatus.Completed;
						if (this._downloadCompletedEvent!=null)
						{
							this._downloadCompletedEvent(this);
						}
					}
				}
			}
			catch (Exception ex)
			{
				this._thrownException=ex;
			}

			try
			{
				// Releases the stream after success or failure; the false argument keeps the
				// status from becoming Aborted.
				this.CloseStream(false);
			}
			catch (Exception ex)
			{
				if (this._thrownException!=null)
				{
					this._thrownException=ex;
				}
			}
		}

		/// <summary>
		/// Detaching the thread under the lock makes a second Dispose do nothing. The first call
		/// aborts, which stops the read loop at its next chunk, and clears every handler.
		/// </summary>
		protected virtual void	Dispose(bool disposing)
		{
			if (disposing)
			{
				Thread			thread;
				lock (this)
				{
					thread=this._downloadThread;
					this._downloadThread=null;
				}

				if (thread!=null)
				{
					this.CloseStream(true);
					this._downloadCompletedEvent=null;
					this._downloadProgressEvent=null;
					this._downloadAbortedEvent=null;
				}
			}
		}

		public void		Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
