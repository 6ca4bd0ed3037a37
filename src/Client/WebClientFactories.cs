/*
 * Process-wide factory for HTTP clients. WebClientFactory holds one installed instance and before
 * and after request events, and it logs any handler exceptions. WebClientFactorySimple.Install
 * installs an implementation whose Get and Post return WebClientSimple objects. Execute runs each
 * request on a thread pool thread using WebClient and raises the factory events around it. It
 * keeps the response bytes and fires OnComplete or OnError, then drops listeners when autoDispose
 * is set. Callers read the response through Result<T>, either as raw UTF-8 text or as JSON.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;

namespace Ralvitra.Client
{
	[System.Diagnostics.DebuggerStepThrough]
	public abstract class WebClientFactory
	{
		private static readonly object s_instanceLock = new object();
		/// <summary>
		/// The field is volatile so the unlocked read in the double-checked setter sees a completed
		/// assignment.
		/// </summary>
		private static volatile WebClientFactory s_instance;

		public class WebClientEventArgs : EventArgs
		{
			public WebClientEventArgs(IWebClient client)
			{
				Client = client;
			}

			public IWebClient Client { get; private set; }
		}

		public abstract IWebClient Get(string url, object tag = null, bool autoDispose = true, bool autoRetry = false);

		public abstract IWebClient Post(string url, object postObject = null, object tag = null, bool autoDispose = true, bool autoRetry = false);

		/// <summary>
		/// Both this check and the setter reject a second instance, so a repeated Install throws
		/// here, before the setter runs.
		/// </summary>
		protected WebClientFactory()
		{
			if (Instance != null)
				throw new ApplicationException("WebClientFactory already initialized");
		}

		public static WebClientFactory Instance
		{
			get { return s_instance; }
			protected set
			{
				// The fast path skips the lock. The inner check settles two threads racing to
				// install, and the losing thread falls through to the exception.
				if (s_instance == null)
				{
					lock (s_instanceLock)
					{
						if (s_instance == null)
						{
							s_instance = value;
							return;
						}
					}
				}
				throw new ApplicationException("Web client factory already installed.");
			}
		}

		public event EventHandler<WebClientEventArgs> OnBeforeRequest;

		protected void RaiseOnBeforeRequest(IWebClient client)
		{
			if (client == null)
				return;

			if (OnBeforeRequest != null)
			{
				var args = new WebClientEventArgs(client);
				// Each handler is invoked separately, so one that throws is logged as a warning
				// and the rest still run.
				foreach (var handler in OnBeforeRequest.GetInvocationList().OfType<EventHandler<WebClientEventArgs>>())
				{
					try { handler(this, args); }
					catch (Exception ex)
					{
						Config.Instance.Log.WarnFormat("Failed to execute 'OnBeforeRequest' event. Error: {0} ", ex);
					}
				}
			}
		}

		public event EventHandler<WebClientEventArgs> OnAfterRequest;

		protected void RaiseOnAfterRequest(IWebClient client)
		{
			if (client == null)
				return;

			if (OnAfterRequest != null)
			{
				WebClientEventArgs args = new WebClientEventArgs(client);
				// The same isolation applies as for OnBeforeRequest: each handler's exception is
				// logged and does not stop the others.
				foreach (var handler in OnAfterRequest.GetInvocationList().OfType<EventHandler<WebClientEventArgs>>())
				{
					try { handler(this, args); }
					catch (System.Exception ex)
					{
						Config.Instance.Log.WarnFormat("Failed to execute 'OnAfterRequest' event. Error: {0} ", ex);
					}
				}
			}
		}
	}

	public class WebClientFactorySimple : WebClientFactory
	{
		private class WebClientSimple : IWebClient, IDisposable
		{
			private readonly bool _autoDispose;
			private readonly bool _usePost;
			private readonly object _postObject;
			private readonly bool _autoRetry;
			private byte[] _result;

			public WebClientSimple(string url, object tag, bool autoDispose, bool autoRetry = false)
			{
				Url = url;
				Tag = tag;
				_autoDispose = autoDispose;
				_result = null;
				_usePost = false;
				StatusCode = 0;
				_autoRetry = autoRetry;
			}

			public WebClientSimple(string url, object postObject, object tag, bool autoDispose, bool autoRetry = false)
			{
				Url = url;
				Tag = tag;
				_postObject = postObject;
				_autoDispose = autoDispose;
				_result = null;
				_usePost = true;
				StatusCode = 0;
				_autoRetry = autoRetry;
			}

			public int StatusCode { get; private set; }

			#region IWebClient implementation

			public void Execute()
			{
				// Execute returns immediately, and OnComplete and OnError fire later on a pool
				// thread, not on the caller's thread.
				ThreadPool.QueueUserWorkItem(delegate
				{
					try
					{
						(Instance as WebClientFactorySimple)?.RaiseOnBeforeRequest(this);

						using (var client = new WebClient())
						{
							var uri = new Uri(Url);
							client.Headers[HttpRequestHeader.UserAgent] = "tt-client";

							if (_usePost)
							{
								client.Headers[HttpRequestHeader.ContentType] = "application/json";
								client.Headers[HttpRequestHeader.Accept] = "*/*";
								// The POST body is the JSON form of postObject, or an empty
								// string. The response text is stored as UTF-8 bytes for
								// Result<T>.
								string text = client.UploadString(uri, _postObject != null ? Config.Instance.JsonConverter.From(_postObject) : string.Empty);
								_result = System.Text.Encoding.UTF8.GetBytes(text);
							}
							else
							{
								_result = client.DownloadData(uri);
								// A successful GET records 200. Otherwise StatusCode keeps 0 from
								// construction unless an error response supplies a code.
								StatusCode = 200;
							}
						}

						// Handler exceptions are swallowed here so that a failing OnComplete is
						// not reported as a request error by the outer catch.
						try { if (OnComplete != null) OnComplete(this, EventArgs.Empty); }
						catch (System.Exception)
						{ }
					}
					catch (System.Exception ex)
					{
						// An HTTP error response sets StatusCode to its code, such as 404. A
						// failure with no response, such as an unreachable host, leaves it at 0.
						if (ex is WebException)
						{
							var webException = (WebException)ex;
							var response = webException.Response as HttpWebResponse;
							if (response != null)
								StatusCode = (int)response.StatusCode;
						}

						Error = ex;
						try { if (OnError != null) OnError(this, EventArgs.Empty); }
						catch (System.Exception)
						{ }
					}
					finally
					{
						(Instance as WebClientFactorySimple)?.RaiseOnAfterRequest(this);
						if (_autoDispose) Dispose();
					}
				});
			}

			public T Result<T>()
			{
				return Result<T>(string.Empty);
			}

			public string ResponseText
			{
				get
				{
					return null;
				}
			}

			public T Result<T>(string property)
			{
				// With no stored result the method returns default(T), such as null or 0. A string
				// request returns the raw text, and any other type is deserialised from JSON.
				if (_result == null)
					return default(T);

				if (typeof(string) == typeof (T))
					return (T) (object) System.Text.Encoding.UTF8.GetString(_result);

				return Config.Instance.JsonConverter.To<T>(System.Text.Encoding.UTF8.GetString(_result));
			}

			public event EventHandler OnComplete;

            public event EventHandler OnError;

			public string Url { get; private set; }

			public object Tag { get; private set; }

			public Exception Error { get; private set; }

			#endregion

			/// <summary>
			/// Dispose detaches every OnError and OnComplete subscriber; the stored result and
			/// error are kept.
			/// </summary>
			public void Dispose()
			{
				if (OnError != null)
				{
					foreach (var d in OnError.GetInvocationList())
						OnError -= (EventHandler)d;
				}

				if (OnComplete != null)
				{
					foreach (var d in OnComplete.GetInvocationList())
						OnComplete -= (EventHandler)d;
				}
			}
		}

		public override IWebClient Get(string url, object tag = null, bool autoDispose = true, bool autoRetry = false)
		{
			// An empty or null URL fails at creation, before any request is queued.
			if (string.IsNullOrEmpty(url))
				throw new ArgumentNullException("url");

			return new WebClientSimple(url, tag, autoDispose, autoRetry);
		}

		public override IWebClient Post(string url, object postObject = null, object tag = null, bool autoDispose = true, bool autoRetry = false)
		{
			if (string.IsNullOrEmpty(url))
				throw new ArgumentNullException("url");

			return new WebClientSimple(url, postObject, tag, autoDispose, autoRetry);
		}

		public static void Install()
		{
			// A second Install throws ApplicationException from the base constructor.
			Instance = new WebClientFactorySimple();
		}
	}
}
