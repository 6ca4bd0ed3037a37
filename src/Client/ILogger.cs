/*
 * Logging contract with four levels, Debug, Error, Info and Warn, each with a plain message
 * overload, a message plus exception overload and a format-string overload. WhoCalls and Update
 * are further members whose behaviour rests with the implementing class.
 */
using System;

namespace Ralvitra.Client
{
    public interface ILogger
    {
        void Debug(object message);
        void Debug(object message, Exception exception);
        void DebugFormat(string format, params object[] args);

        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(string format, params object[] args);

        void Info(object message);
        void Info(object message, Exception exception);
        void InfoFormat(string format, params object[] args);

        void Warn(object message);
        void Warn(object message, Exception exception);
        void WarnFormat(string format, params object[] args);

        void WhoCalls(object message);

        void Update();
    }
}
