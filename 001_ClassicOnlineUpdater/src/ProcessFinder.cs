/*
 * Maps each loaded module path to the processes that have it loaded, so callers can find which
 * running processes hold a given file. A snapshot of processes is scanned once at construction,
 * and each process's module list is read. Paths are lowercased and forward slashes turned into
 * backslashes before they are used as keys. Lookups normalize the query the same way, so
 * 'C:/App/Lib.DLL' matches a module reported as 'C:\app\lib.dll'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace ClassicOnlineUpdater
{
	public class ProcessFinder
	{
		public ProcessFinder(bool ignoreSelf)
		{
            Init(Process.GetProcesses(), ignoreSelf);
		}

        public ProcessFinder(Process[] processesToLookup, bool ignoreSelf)
        {
            Init(processesToLookup, ignoreSelf);
        }

		private void Init(Process[] processesToLookup, bool ignoreSelf)
		{
			_filepathToProcessLut = new Dictionary<string, DistinctProcessList>();

			// A null array falls back to a fresh snapshot of every process.
			if (processesToLookup == null)
			{
				processesToLookup = Process.GetProcesses();
			}

			// Processes are skipped by name, so other processes whose name matches this one's are
			// skipped too.
			if (ignoreSelf)
			{
				string currentProcessName = Process.GetCurrentProcess().ProcessName;
                foreach (Process process in processesToLookup)
				{
					// A process that has exited since the snapshot has no name any more; it is
					// skipped like one whose modules can't be read.
					try
					{
						if (process.ProcessName == currentProcessName)
						{
							continue;
						}
					}
					catch (InvalidOperationException)
					{
						continue;
					}
					PopulateFilepathToProcessLut(process);
				}
			}
			else
			{
                foreach (Process process in processesToLookup)
				{
					PopulateFilepathToProcessLut(process);
				}
			}
		}

		/// <summary>
		/// Reading Modules can throw for processes that have exited or can't be inspected; the
		/// catch-all skips them. Paths added before the throw keep their entries.
		/// </summary>
		private void PopulateFilepathToProcessLut(Process process)
		{
            try
            {
                foreach (ProcessModule module in process.Modules)
                {
                    string filepath = module.FileName.ToLower().Replace('/', '\\');

                    if (!_filepathToProcessLut.ContainsKey(filepath))
                    {
                        _filepathToProcessLut[filepath] = new DistinctProcessList();
                    }
                    // Adding the same process twice under one path keeps a single entry, because
                    // the list is keyed by Id.
                    _filepathToProcessLut[filepath].Add(process);
                }
            }
            catch
            { }
		}

        /// <summary>
        /// Returns a new array, which is empty rather than null when no process has the file
        /// loaded.
        /// </summary>
        public Process[] GetProcessesByModuleFilepath(string moduleFilepath)
		{
			moduleFilepath = moduleFilepath.ToLower().Replace('/', '\\');

			if (_filepathToProcessLut.ContainsKey(moduleFilepath))
			{
				return (_filepathToProcessLut[moduleFilepath]).ToArray();
			}
            return new Process[0];
		}

		private Dictionary<string, DistinctProcessList> _filepathToProcessLut;
	}

    /// <summary>
    /// A set of processes keyed by Id. Adding a process whose Id is already present replaces the
    /// stored one, so Count counts distinct Ids.
    /// </summary>
    public class DistinctProcessList : System.Collections.Generic.IEnumerable<Process>
    {
        public int Count { get { return _idToProcessLut.Count;} }

        public void Add(Process process)
        {
            _idToProcessLut[process.Id] = process;
        }

        public void AddRange(IEnumerable<Process> processCollection)
        {
            // A null collection is ignored.
            if (processCollection != null)
            {
                foreach (var process in processCollection)
                {
                    Add(process);
                }
            }
        }

        public Process[] ToArray()
        {
            var array = new Process[_idToProcessLut.Count];
            _idToProcessLut.Values.CopyTo(array, 0);
            return array;
        }

        #region IEnumerable<Process> Members

        public System.Collections.Generic.IEnumerator<Process> GetEnumerator()
        {
            return _idToProcessLut.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _idToProcessLut.Values.GetEnumerator();
        }

        #endregion

        private Dictionary<int, Process> _idToProcessLut = new Dictionary<int,Process>();
    }
}
