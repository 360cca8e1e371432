// Stands in for ServiceStack.Logging (ILog, LogManager): writes each line through System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace ServiceStack.Logging
{
    public interface ILog
    {
        void Debug(object message);
        void Info(object message);
        void Error(object message);
    }

    public static class LogManager
    {
        public static ILog GetLogger(Type type) => new TraceLog(type.Name);

        private class TraceLog : ILog
        {
            private readonly string _name;
            public TraceLog(string name) { _name = name; }
            public void Debug(object message) => Write("DEBUG", message);
            public void Info(object message) => Write("INFO", message);
            public void Error(object message) => Write("ERROR", message);
            private void Write(string level, object message) => Trace.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {_name}: {message}");
        }
    }
}
