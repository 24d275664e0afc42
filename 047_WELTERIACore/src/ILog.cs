namespace WELTERIA.Core
{
    /// <summary>
    /// A named log; sub-logs append their name to the parent's and write to the same loggers.
    /// </summary>
    public interface ILog
    {
        ILog Root { get; }

        ILog CreateSubLog(string name);

        ILog CreateSubLog<T>();

        void Debug(string message);

        void Info(string message);

        void Warning(string message);

        void Error(string message);
    }
}
