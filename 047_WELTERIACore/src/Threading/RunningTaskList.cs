using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WELTERIA.Core.Threading
{
    /// <summary>
    /// The tasks still running among those handed to it; each leaves the list when it ends.
    /// </summary>
    public class RunningTaskList : IDisposable
    {
        private readonly HashSet<Task> _tasks = new HashSet<Task>();

        public async void MonitorTaskAsync(Task task)
        {
            lock (_tasks)
            {
                _tasks.Add(task);
            }
            try
            {
                await task;
            }
            catch { }
            finally
            {
                lock (_tasks)
                {
                    _tasks.Remove(task);
                }
            }
        }

        public IEnumerable<Task> GetRunningTasks()
        {
            lock (_tasks)
            {
                return _tasks.ToArray();
            }
        }

        public void Dispose()
        {
            lock (_tasks)
            {
                _tasks.Clear();
            }
        }
    }
}
