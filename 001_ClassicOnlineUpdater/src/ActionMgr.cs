/*
 * Runs reversible update steps (creating directories, copying and deleting files, changing a
 * service's status) and keeps enough state to undo or finalize them. Each public step method wraps
 * its arguments in an Action subclass and hands it to DoAction. DoAction runs Do and stacks the
 * action only when Do succeeds; on failure it undoes the action itself. Rollback later undoes the
 * stacked actions newest first. Cleanup finalizes them and deletes the registered temp files and
 * folders. Deleted and overwritten files are moved aside rather than removed, so an undo can move
 * them back until Cleanup runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ServiceProcess;

namespace ClassicOnlineUpdater
{
	internal class ActionMgr
	{
		#region Public

		/// <summary>
		/// Finalizes actions newest first, then deletes temp entries in reverse order of
		/// registration, and forgets their paths so they can be registered again. Because Rollback
		/// pops every action, a Cleanup after Rollback only deals with temp entries.
		/// </summary>
		public void Cleanup()
		{
			while (_actionStack.Count > 0)
			{
				_actionStack.Pop().Cleanup();
			}
			while (_tempFileStack.Count > 0)
			{
				_tempFileStack.Pop().Cleanup();
			}
			_tempFileLut.Clear();
		}

		/// <summary>
		/// Undoes actions newest first, so later steps that depend on earlier ones are reversed
		/// before them. Each action is popped before its Undo runs. If an Undo throws, that action
		/// is dropped, the older actions stay on the stack, and the exception propagates.
		/// </summary>
		public void Rollback()
		{
			while (_actionStack.Count > 0)
			{
				_actionStack.Pop().Undo();
			}
		}

		/// <summary>
		/// The lowercased path is the lookup key, so registering 'C:\Temp\A.tmp' and then
		/// 'c:\temp\a.tmp' keeps only the first entry. Files and folders share one lookup, so a
		/// path already registered as one kind is ignored as the other.
		/// </summary>
		public void AddTempFile(string tempFilepath)
		{
			if (!_tempFileLut.ContainsKey(tempFilepath.ToLower()))
			{
				ITempEntry entry = new TempFileEntry(tempFilepath);

				_tempFileLut.Add(tempFilepath.ToLower(), entry);
				_tempFileStack.Push(entry);
			}
		}

		public void AddTempFolder(string tempFolderPath)
		{
			if (!_tempFileLut.ContainsKey(tempFolderPath.ToLower()))
			{
				var entry = new TempFolderEntry(tempFolderPath);

				_tempFileLut.Add(tempFolderPath.ToLower(), entry);
				_tempFileStack.Push(entry);
			}
		}

		/// <summary>
		/// Each step method builds its action and runs it through DoAction. If the step throws, its
		/// own Undo has already been attempted and the step is not recorded for Rollback.
		/// </summary>
		public void DirectoryCreate(string directoryPath, int timeoutMilliseconds, Util.CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
		{
			var action = new ActionDirectoryCreate(directoryPath, timeoutMilliseconds, callbackCheckIsCancelled);

			DoAction(action);
		}

		public void FileCopy(string sourceFilepath, string destinationFilepath, string deprecatedFolderPath, int timeoutMilliseconds, Util.CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
		{
			var action = new ActionFileCopy(sourceFilepath, destinationFilepath, deprecatedFolderPath, timeoutMilliseconds, callbackCheckIsCancelled);

			DoAction(action);
		}

		public void FileDelete(string filepath, string deprecatedFolderPath, int timeoutMilliseconds, Util.CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
		{
			var action = new ActionFileDelete(filepath, deprecatedFolderPath, timeoutMilliseconds, callbackCheckIsCancelled);

			DoAction(action);
		}

		/// <summary>
		/// Passing null for originalStatus makes Do read the service's current status before
		/// changing it; that status is what Undo restores.
		/// </summary>
		public void ServiceSetStatus(string serviceName, ServiceControllerStatus? originalStatus, ServiceControllerStatus setToStatus, int timeoutMilliseconds, Util.CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
		{
			var action = new ActionServiceSetStatus(serviceName, originalStatus, setToStatus, timeoutMilliseconds, callbackCheckIsCancelled);

			DoAction(action);
		}

		#endregion

		/// <summary>
		/// Completed actions in the order they ran; an action is pushed only after its Do returns
		/// normally.
		/// </summary>
		private Stack<Action> _actionStack = new Stack<Action>();
		private Stack<ITempEntry> _tempFileStack = new Stack<ITempEntry>();
		/// <summary>
		/// Maps a lowercased path to its temp entry and is used only to reject duplicate
		/// registrations; _tempFileStack holds the same entries in registration order.
		/// </summary>
		private Dictionary<string, ITempEntry> _tempFileLut = new Dictionary<string, ITempEntry>();

		/// <summary>
		/// A failed Do may have done part of its work, and the action never reaches the stack
		/// Rollback uses, so Undo must run here. Errors from that Undo are swallowed so that the
		/// bare throw rethrows Do's original exception with its stack trace.
		/// </summary>
		private void DoAction(Action action)
		{
			try
			{
				action.Do();
				_actionStack.Push(action);
			}
			catch
			{
				try
				{
					action.Undo();
				}
				catch
				{
				}
				throw;
			}
		}
		
		/// <summary>
		/// Base for one reversible step: Do applies it and records undo info, Undo reverses only
		/// what was recorded, and Cleanup (a no-op by default) discards the undo data once the step
		/// is kept. The timeout and cancel callback are kept for the subclasses' Util calls.
		/// </summary>
		private abstract class Action
		{
			public abstract void Do();
			public abstract void Undo();

			protected int TimeoutMilliseconds { get { return _timeoutMilliseconds; } }
			protected Util.CallbackCheckIsCancelledDelegate CallbackCheckIsCancelled { get { return _callbackCheckIsCancelled; } }

			protected Action(int timeoutMilliseconds, Util.CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
			{
				_timeoutMilliseconds = timeoutMilliseconds;
				_callbackCheckIsCancelled = callbackCheckIsCancelled;
			}

			public virtual void Cleanup()
			{
			}

			private int _timeoutMilliseconds;
			private Util.CallbackCheckIsCancelledDelegate _callbackCheckIsCancelled;
		}

		private class ActionDirectoryCreate : Action
		{
			public ActionDirectoryCreate(string directoryPath, int timeoutMilliseconds, Util.CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
				: base(timeoutMilliseconds, callbackCheckIsCancelled)
			{
				_directoryPath = directoryPath;
			}

			public override void Do()
			{
				// If the directory already exists nothing is recorded, so Undo leaves it alone.
				if (!Directory.Exists(_directoryPath))
				{
					//
					// Walk backwards to see which directores needs to be created
					//

					string firstCreationPath = _directoryPath;

					// Example: creating C:\a\b\c when only C:\a exists checks C:\a\b, then stops
					// at C:\a, leaving firstCreationPath = C:\a\b. The loop also ends when
					// GetDirectoryName returns null at a root.
					for (string parentPath = Path.GetDirectoryName(_directoryPath); parentPath != null && !Directory.Exists(parentPath); parentPath = Path.GetDirectoryName(parentPath))
					{
						firstCreationPath = parentPath;
					}

					//
					// Create directory
					//

					Util.DirectoryCreate(_directoryPath, TimeoutMilliseconds, CallbackCheckIsCancelled);
					Logger.LogInfo(String.Format("Action: Directory created '{0}'.", _directoryPath));

					//
					// Set undo info
					//

					_creationPath = firstCreationPath; // To allow proper undo even if other tasks have created other directories since.
				}
			}

			/// <summary>
			/// Deletes the topmost directory this action created, not just _directoryPath. The
			/// field is cleared only on success; on failure the error is logged and rethrown with
			/// the path still set.
			/// </summary>
			public override void Undo()
			{
				if (_creationPath != null)
				{
					try
					{
						Util.DirectoryDelete(_creationPath, true, TimeoutMilliseconds, null);
						Logger.LogInfo(String.Format("Undo: Deleted directory '{0}'.", _directoryPath));
						_creationPath = null;
					}
					catch (Exception ex)
					{
						Logger.LogError(String.Format("Failed to delete directory '{0}'.", _directoryPath) + Environment.NewLine + ex.ToString());
						throw;
					}
				}
			}

			private string _directoryPath;
			private string _creationPath;
		}

		private class ActionFileDelete : Action
		{
			public ActionFileDelete(string deleteFilepath, string deprecatedFolderPath, int timeoutMilliseconds, Util.CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
				: base(timeoutMilliseconds, callbackCheckIsCancelled)
			{
				_deleteFilepath = deleteFilepath;
				_deprecatedFolderPath = deprecatedFolderPath;
			}
			
			/// <summary>
			/// The file is moved to a path from Util.GetTempDeletedFilepath rather than deleted, so
			/// Undo can move it back and Cleanup can make the delete final. A missing file only
			/// logs a warning and records nothing, so Undo and Cleanup then do nothing.
			/// </summary>
			public override void Do()
			{
				if (File.Exists(_deleteFilepath))
				{
					//
					// Delete by moving it to backup folder
					//

					string backupFilepath = Util.GetTempDeletedFilepath(_deleteFilepath, _deprecatedFolderPath);

					Util.FileMove(_deleteFilepath, backupFilepath, TimeoutMilliseconds, CallbackCheckIsCancelled);
					Logger.LogInfo(String.Format("Action: File deleted '{0}'.", _deleteFilepath));

					//
					// Set undo info
					//

					_backupFilepath = backupFilepath;
				}
				else
				{
					Logger.LogWarning(String.Format("Failed to delete '{0}'. File does not exist.", _deleteFilepath));
				}
			}

			/// <summary>
			/// Clearing _backupFilepath after a successful restore stops Cleanup from deleting
			/// anything at the backup path. If the restore fails, the path is kept and the
			/// exception is rethrown.
			/// </summary>
			public override void Undo()
			{
				if (_backupFilepath != null)
				{
					try
					{
						Util.FileMove(_backupFilepath, _deleteFilepath, TimeoutMilliseconds, null);
						Logger.LogInfo(String.Format("Undo: Restored deleted file '{0}'.", _deleteFilepath));
						_backupFilepath = null;
					}
					catch (Exception ex)
					{
                        Logger.LogError(String.Format("Failed to restore file from '{0}' to '{1}'.", _backupFilepath, _deleteFilepath) + Environment.NewLine + ex.ToString());
						throw;
					}
				}
			}

			/// <summary>
			/// Deleting the backup makes the delete permanent. A failure only logs a warning and
			/// leaves both the file and the field in place.
			/// </summary>
			public override void Cleanup()
			{
				if (_backupFilepath != null)
				{
					try
					{
						Util.FileDelete(_backupFilepath, 0, null);
						Logger.LogInfo(String.Format("Cleanup: Deleted undo temp file '{0}'.", _backupFilepath));
						_backupFilepath = null;
					}
					catch (Exception ex)
					{
						Logger.LogWarning(String.Format("Failed to remove temp file '{0}'.", _backupFilepath) + Environment.NewLine + ex.Message);
					}
				}
			}

			private string _deleteFilepath;
			private string _deprecatedFolderPath;

			private string _backupFilepath;
		}

		private class ActionFileCopy : Action
		{
			public ActionFileCopy(string sourceFilepath, string destinationFilepath, string deprecatedFolderPath, int timeoutMilliseconds, Util.CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
				: base(timeoutMilliseconds, callbackCheckIsCancelled)
			{
				_sourceFilepath = sourceFilepath;
				_destinationFilepath = destinationFilepath;
				_deprecatedFolderPath = deprecatedFolderPath;
			}
			
			/// <summary>
			/// An existing destination is moved aside first. _backupFilepath is set only after that
			/// move succeeds and _copied only after the copy succeeds, so Undo can tell which of
			/// the two steps happened.
			/// </summary>
			public override void Do()
			{
				if (File.Exists(_destinationFilepath))
				{
					//
					// Copy destination exist.
					// Move destination aside
					//

					string tempDeletedFilepath = Util.GetTempDeletedFilepath(_destinationFilepath, _deprecatedFolderPath);
					Logger.LogInfo(String.Format("Action: Copy destination '{0}' exist. Moving destination to backup folder '{1}'.", _destinationFilepath, tempDeletedFilepath));
					try
					{
						Util.FileMove(_destinationFilepath, tempDeletedFilepath, TimeoutMilliseconds, CallbackCheckIsCancelled);

						//
						// Set undo info
						//

						_backupFilepath = tempDeletedFilepath;
					}
					catch (Exception ex)
					{
                        Logger.LogError(String.Format("Failed to move file from '{0}' to '{1}'.", _destinationFilepath, tempDeletedFilepath) + Environment.NewLine + ex.ToString());
						throw;
					}
				}

				//
				// Copy
				//

				try
				{
					Util.FileCopy(_sourceFilepath, _destinationFilepath, false, 0, null);
					_copied = true;
					Logger.LogInfo(String.Format("Action: File copied from '{0}' to '{1}'.", _sourceFilepath, _destinationFilepath));
				}
				catch (Exception ex)
				{
                    Logger.LogError(String.Format("Failed to copy file from '{0}' to '{1}'.", _sourceFilepath, _destinationFilepath) + Environment.NewLine + ex.ToString());
					throw;
				}
			}

			public override void Undo()
			{
				try
				{
					// Undo may run from DoAction after a failed Do. A copy that never happened
					// makes the FileDelete call in the first branch act on a file that was not written.
					if (_backupFilepath != null)
					{
						//
						// Replaced an existing file.
						// Delete copied destination and restore
						//

						Util.FileDelete(_destinationFilepath, TimeoutMilliseconds, null);
						Util.FileMove(_backupFilepath, _destinationFilepath, 0, null);
						Logger.LogInfo(String.Format("Undo: Restored overwritten file '{0}'.", _destinationFilepath));
					}
					else if (_copied)
					{
						//
						// File did not exist before.
						// Delete copied destination
						//

						Util.FileDelete(_destinationFilepath, TimeoutMilliseconds, null);
						Logger.LogInfo(String.Format("Undo: Removed copied file '{0}'.", _destinationFilepath));
					}
					// Clearing the backup path after a restore stops Cleanup from deleting at that
					// path later.
					_backupFilepath = null;
				}
				catch (Exception ex)
				{
                    Logger.LogError(String.Format("Failed to restore file to '{0}'.", _destinationFilepath) + Environment.NewLine + ex.ToString());
					throw;
				}
			}

			/// <summary>
			/// Deletes the moved-aside original, which makes the overwrite final; a failure only
			/// logs a warning.
			/// </summary>
			public override void Cleanup()
			{
				if (_backupFilepath != null)
				{
					try
					{
						Util.FileDelete(_backupFilepath, 0, null);
						Logger.LogInfo(String.Format("Cleanup: Deleted undo temp file '{0}'.", _backupFilepath));
					}
					catch (Exception ex)
					{
						Logger.LogWarning(String.Format("Failed to remove temp file '{0}'.", _backupFilepath) + Environment.NewLine + ex.Message);
					}
				}
			}

			protected string _sourceFilepath;
			protected string _destinationFilepath;
			protected string _deprecatedFolderPath;

			protected string _backupFilepath;
			private bool _copied;
		}

		private class ActionServiceSetStatus : Action
		{
			public ActionServiceSetStatus(string serviceName, ServiceControllerStatus? originalStatus, ServiceControllerStatus setToStatus, int timeoutMilliseconds, Util.CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
				: base(timeoutMilliseconds, callbackCheckIsCancelled)
			{
				_serviceName = serviceName;
				_setToStatus = setToStatus;
				_originalStatus = originalStatus; // null == Fetch new original status.
			}

			/// <summary>
			/// The original status is recorded before the change is tried, so Undo has a status to
			/// restore even if setting it fails. Failures other than cancellation are logged and
			/// swallowed, so DoAction still records the action. Cancellation propagates, and
			/// DoAction then undoes the action at once. A missing service only logs a warning.
			/// </summary>
			public override void Do()
			{
				ServiceController controller = Util.GetServiceController(_serviceName);
				if (controller != null)
				{
					//
					// Set original status (if not already set)
					//

					if (!_originalStatus.HasValue)
					{
						_originalStatus = controller.Status;
					}

					//
					// Set status
					//

					try
					{
						Util.ServiceSetStatus(controller, _setToStatus, TimeoutMilliseconds, CallbackCheckIsCancelled);
						Logger.LogInfo(String.Format("Action: Service '{0}' set to status '{1}'.", _serviceName, EnumToName<ServiceControllerStatus>.GetName(_setToStatus)));
					}
					catch (OperationCanceledException)
					{
						// Do not respond
						throw;
					}
					catch (Exception ex)
					{
						Logger.LogWarning(String.Format("Failed to set service '{0}' to status '{1}'.", _serviceName, EnumToName<ServiceControllerStatus>.GetName(_setToStatus)) + Environment.NewLine + ex.ToString());
					}
				}
				else
				{
					Logger.LogWarning(String.Format("Failed to set service '{0}' to status '{1}'.", _serviceName, EnumToName<ServiceControllerStatus>.GetName(_setToStatus)) + Environment.NewLine + "Service not found.");
				}
			}

			/// <summary>
			/// Restore failures inside the try, and a missing service, are logged as warnings
			/// rather than thrown.
			/// </summary>
			public override void Undo()
			{
				if (!_originalStatus.HasValue)
				{
					return;
				}
				ServiceController controller = Util.GetServiceController(_serviceName);
				if (controller != null)
				{
					try
					{
						// Do leaves _originalStatus null when the service was missing and no
						// original status was passed in. Undo then returns before this point.
						Util.ServiceSetStatus(controller, _originalStatus.Value, TimeoutMilliseconds, null);
						Logger.LogInfo(String.Format("Undo: Service '{0}' set to status '{1}'.", _serviceName, EnumToName<ServiceControllerStatus>.GetName(_originalStatus.Value)));
					}
					catch (Exception ex)
					{
						Logger.LogWarning(String.Format("Failed to set service '{0}' to status '{1}'.", _serviceName, EnumToName<ServiceControllerStatus>.GetName(_originalStatus.Value)) + Environment.NewLine + ex.ToString());
					}
				}
				else
				{
					Logger.LogWarning(String.Format("Failed to set service '{0}' to status '{1}'.", _serviceName, EnumToName<ServiceControllerStatus>.GetName(_originalStatus.Value)) + Environment.NewLine + "Service not found.");
				}
			}

			private string _serviceName;
			private ServiceControllerStatus _setToStatus;
			private ServiceControllerStatus? _originalStatus;
		}

		/// <summary>
		/// A temp file or folder to delete at Cleanup; both implementations log failures instead of
		/// throwing.
		/// </summary>
		private interface ITempEntry
		{
			void Cleanup();
		}

		private class TempFileEntry : ITempEntry
		{
			public TempFileEntry(string filepath)
			{
				_filepath = filepath;
			}

			public void Cleanup()
			{
				try
				{
					Util.FileDelete(_filepath, 0, null);
					Logger.LogInfo(String.Format("Cleanup: Deleted temp file '{0}'.", _filepath));
				}
				catch (Exception ex)
				{
					Logger.LogWarning(String.Format("Failed to delete temp file '{0}'.", _filepath) + Environment.NewLine + ex.Message);
				}
			}

			private string _filepath;
		}

		private class TempFolderEntry : ITempEntry
		{
			public TempFolderEntry(string folderPath)
			{
				_folderPath = folderPath;
			}

			/// <summary>
			/// Directory.Delete with true removes the folder and all its contents. A missing folder
			/// or a locked file throws, and that is only logged.
			/// </summary>
			public void Cleanup()
			{
				try
				{
					Directory.Delete(_folderPath, true);
					Logger.LogInfo(String.Format("Cleanup: Deleted temp folder '{0}'.", _folderPath));
				}
				catch (Exception ex)
				{
					Logger.LogWarning(String.Format("Failed to delete temp folder '{0}'.", _folderPath) + Environment.NewLine + ex.Message);
				}
			}

			private string _folderPath;
		}
	}
}
