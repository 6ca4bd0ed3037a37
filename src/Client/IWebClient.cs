/*
 * One HTTP request as handed out by WebClientFactory: Execute, completion and error events, the
 * reply as text or as T through Result<T>, plus status code, URL, tag and Error; it is
 * IDisposable.
 */
using System;

namespace Ralvitra.Client
{
    public interface IWebClient : IDisposable
    {
        void Execute();
        T Result<T>();

        string ResponseText { get; }

        event EventHandler OnComplete;
        event EventHandler OnError;

        int StatusCode { get; }
        string Url { get; }
        object Tag { get; }
        Exception Error { get; }
    }
}
