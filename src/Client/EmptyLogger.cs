/*
 * Implements ILogger with members that do nothing, so Config.Log can return it when no logger was
 * assigned. The one shared instance is built in the static constructor, and the private
 * constructor prevents any other.
 */
using System;

namespace Ralvitra.Client
{
    internal class EmptyLogger : ILogger
    {
        public static EmptyLogger Instance { get; private set; }

        static EmptyLogger()
        {
            Instance = new EmptyLogger();
        }

        private EmptyLogger()
        {

        }

        /// <summary>
        /// Every logging member, including the Format variants, ignores its arguments, so format
        /// strings are never parsed here and cannot throw. Callers still build their message
        /// arguments before the call.
        /// </summary>
        public void Debug(object message)
        {

        }

        public void Debug(object message, Exception exception)
        {

        }

        public void DebugFormat(string format, params object[] args)
        {

        }

        public void Error(object message)
        {

        }

        public void Error(object message, Exception exception)
        {

        }

        public void ErrorFormat(string format, params object[] args)
        {

        }

        public void Info(object message)
        {

        }

        public void Info(object message, Exception exception)
        {

        }

        public void InfoFormat(string format, params object[] args)
        {

        }

        public void Warn(object message)
        {

        }

        public void Warn(object message, Exception exception)
        {

        }

        public void WarnFormat(string format, params object[] args)
        {

        }

        public void WhoCalls(object message)
        {
        }

        /// <summary>
        /// Update does nothing either, so calling it on a schedule costs only the call.
        /// </summary>
        public void Update()
        {
            
        }
    }
}
