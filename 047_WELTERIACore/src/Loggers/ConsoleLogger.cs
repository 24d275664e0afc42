using System;
using WELTERIA.Core.Logging;

namespace WELTERIA.Core.Loggers
{
    public class ConsoleLogger : ILogger
    {
        public void Write(LogLevel level, string line) => Console.WriteLine(line);

        public void Dispose() { }
    }
}
