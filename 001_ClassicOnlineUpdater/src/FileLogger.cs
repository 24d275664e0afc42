using System.IO;

namespace ClassicOnlineUpdater
{
    /// <summary>
    /// Logger that appends every category to one text file.
    /// </summary>
    class FileLogger : Logger
    {
        private string _filepath;

        public FileLogger(string filepath)
            : base(true, true, true)
        {
            _filepath = filepath;
        }

        protected override void WriteMessage(string message)
        {
            try
            {
                File.AppendAllText(_filepath, message);
            }
            catch
            { }
        }
    }
}
