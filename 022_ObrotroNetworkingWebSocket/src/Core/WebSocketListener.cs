/*
 * Accepts incoming WebSocket connections through an HttpListener and passes each one to an
 * IWebSocketListenerHandler. Start gets the listener from the handler, adds the prefixes, starts
 * it, and launches ListenerThreads pump tasks. Each pump loops on GetContextAsync while
 * m_httpListener is non-null. A request that is not a WebSocket upgrade gets 400, and one that
 * arrives with no handler set gets 403. Other requests go to ServerAcceptConnectionAsync, and
 * accepted ones are upgraded and handed to HandleNewConnectionAsync. Dispose nulls m_httpListener
 * atomically, stops it and waits a bounded time for the pumps, so ListenerThreads must be set
 * before Start.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Networking.WebSocket.Rpc;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket.Core
{
   /// <summary> Acceptor for incoming websocket connections. See comments on IWebSocketListenerHandler for callbacks. </summary>
   internal sealed class WebSocketListener : IDisposable
   {
      /// <summary>
      /// Null before Start and after Dispose. The pumps treat null as their signal to exit, and
      /// error logging is skipped once it is null.
      /// </summary>
      HttpListener m_httpListener;
      /// <summary>
      /// Can be swapped by SetHandler at any time, so the pump reads it into a local once per
      /// request.
      /// </summary>
      IWebSocketListenerHandler m_webSocketListenerHandler;

      public static int LowestListenerThreads { get; } = 1;
      public static int HighestListenerThreads { get; } = 10000;
      /// <summary>
      /// Scales with the core count, for example 8 processors give 32 pump tasks.
      /// </summary>
      public static int DefaultListenerThreads { get; } = Environment.ProcessorCount * 4;
      public int ListenerThreads
      {
         get => m_listenerPumpTasks.Length;
         // An unchanged value returns before the started check, so only a real resize throws after
         // Start. Out-of-range values are clamped rather than rejected, for example -5 becomes 1
         // and 20000 becomes 10000.
         set
         {
            if (value == m_listenerPumpTasks.Length) return;
            if (m_httpListener != null) throw new InvalidOperationException("ListenerThreads can only be set before starting the listener.");
            if (value < LowestListenerThreads) value = LowestListenerThreads;
            if (value > HighestListenerThreads) value = HighestListenerThreads;
            m_listenerPumpTasks = new Task[value];
         }
      }

      /// <summary>
      /// Reads through m_httpListener, so it is usable only between Start and Dispose.
      /// </summary>
      public ICollection<String> Prefixes
      {
         [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_httpListener.Prefixes;
      }

      public static TimeSpan DefaultDisposeTimeout { get; } = Constants.TimeSpanTenSeconds;
      /// <summary>
      /// Upper bound on how long Dispose blocks the calling thread waiting for the pump tasks to
      /// finish.
      /// </summary>
      public TimeSpan DisposeTimeout
      {
      [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_disposeTimeout;
      [MethodImpl(MethodImplOptions.AggressiveInlining)] set => m_disposeTimeout = value;
      }

      Task[] m_listenerPumpTasks = Array.Empty<Task>();
      TimeSpan m_disposeTimeout = DefaultDisposeTimeout;
      /// <summary>
      /// Tracing context passed to every log call here. It is kept non-null by falling back to an
      /// empty string.
      /// </summary>
      String m_tcms = String.Empty;

      public WebSocketListener(IWebSocketListenerHandler webSocketListenerHandler, int listenerThreads = 0)
      {
         // Zero selects the core-based default. Any other value goes through the ListenerThreads
         // setter and its clamping, which cannot throw here because no listener exists yet.
         if (listenerThreads == 0) listenerThreads = DefaultListenerThreads;
         ListenerThreads = listenerThreads;
         SetHandler(webSocketListenerHandler);
      }

      public void SetHandler(IWebSocketListenerHandler webSocketListenerHandler)
      {
         m_webSocketListenerHandler = webSocketListenerHandler;

         // Tracing context might not have been initialized when WebSocketListener was constructed
         if (webSocketListenerHandler != null) m_tcms = webSocketListenerHandler.Tcms ?? String.Empty;
      }

      /// <summary>
      /// Starts the listener by adding the specified prefixes and enabling listeners.
      /// </summary>
      /// <param name="prefixes">A collection of complete URI prefix strings, each terminated by a '/'.</param>
      public void Start(params String[] prefixes)
      {
         // Requires a handler to be set, since the listener instance comes from it.
         m_httpListener = m_webSocketListenerHandler.CreateHttpListener();

         foreach (var prefix in prefixes) m_httpListener.Prefixes.Add(prefix);

         // Do this after adding the prefixes
         m_httpListener.Start();

         // The listener pump is a number of queued tasks running on the thread pool.
         // Each task is one await expression long and requeues itself, etc.
         for (int i = m_listenerPumpTasks.Length - 1; i >= 0; --i)
            m_listenerPumpTasks[i] = Task.Run(ListenerPumpAsync);
      }

      /// <summary>
      /// Writes one line per header in the form [i] key: "value", with Authorization values masked
      /// as ***. The count check comes after each entry, so the last entry ends with a closing
      /// quote and no line break. For example, Host and Authorization at indent 6 yield two lines
      /// ending in "***".
      /// </summary>
      static void FormatRequestHeaders(StringBuilder sb, NameValueCollection wsHeaders, int indent = 3)
      {
         for (int i = 0; ;)
         {
            sb.Append(' ', indent);
            sb.Append('[');
            sb.Append(i.ToString(CultureInfo.InvariantCulture));
            sb.Append("] ");
            string key = wsHeaders.GetKey(i);
            sb.Append(key);
            sb.Append(": \"");
            sb.Append(String.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase) ? "***" : wsHeaders.Get(i));
            if (++i >= wsHeaders.Count)
            {
               sb.Append('"'); break;
            }
            sb.AppendLine("\"");
         }
      }

      /// <summary>
      /// Evaluates the value before appending anything. A request disposed mid-format then yields
      /// "name: null" instead of a half-written line. Only ObjectDisposedException is handled here;
      /// any other error reaches FormatRequest's catch.
      /// </summary>
      static void FormatField(StringBuilder sb, string fieldName, Func<string> fieldValue)
      {
         try
         {
            var fieldValueString = fieldValue.Invoke();
            sb.Append(fieldName);
            sb.Append(": ");
            sb.AppendLine(fieldValueString);
         }
         catch (ObjectDisposedException)
         {
            sb.Append(fieldName);
            sb.AppendLine(": null");
         }
      }

      /// <summary>
      /// Same as FormatField, but wraps the value in double quotes.
      /// </summary>
      static void FormatQuotedField(StringBuilder sb, string fieldName, Func<string> fieldValue)
      {
         try
         {
            var fieldValueString = fieldValue.Invoke();
            sb.Append(fieldName);
            sb.Append(": \"");
            sb.Append(fieldValueString);
            sb.AppendLine("\"");
         }
         catch (ObjectDisposedException)
         {
            sb.Append(fieldName);
            sb.AppendLine(": null");
         }
      }

      /// <summary>
      /// Builds an indented multi-line dump of one request for verbose tracing, with headers nested
      /// at double the indent. If an unexpected error occurs, it is logged and the text built so
      /// far is still returned.
      /// </summary>
      String FormatRequest(HttpListenerRequest request, int indent = 3)
      {
         // Paired with ReleaseToString at the end of this method. No await lies between them, so
         // the thread-static builder stays on one thread.
         var sb = ThreadStaticStringBuilder.Acquire(512);
         try
         {
            sb.Append(' ', indent);
            FormatQuotedField(sb, "ProtocolVersion", () => request.ProtocolVersion.ToString());
            sb.Append(' ', indent);
            FormatQuotedField(sb, "HttpMethod", () => request.HttpMethod.ToString(CultureInfo.InvariantCulture));
            sb.Append(' ', indent);
            FormatField(sb, "IsLocal", () => request.IsLocal.ToString(CultureInfo.InvariantCulture));
            sb.Append(' ', indent);
            FormatField(sb, "IsSecureConnection", () => request.IsSecureConnection.ToString(CultureInfo.InvariantCulture));
            sb.Append(' ', indent);
            FormatField(sb, "IsWebSocketRequest", () => request.IsWebSocketRequest.ToString(CultureInfo.InvariantCulture));
            sb.Append(' ', indent);
            FormatField(sb, "KeepAlive", () => request.KeepAlive.ToString(CultureInfo.InvariantCulture));
            sb.Append(' ', indent);
            FormatQuotedField(sb, "LocalEndPoint", () => request.LocalEndPoint.ToString());
            sb.Append(' ', indent);
            FormatQuotedField(sb, "RemoteEndPoint", () => request.RemoteEndPoint.ToString());
            sb.Append(' ', indent);
            FormatQuotedField(sb, "Url", () => request.Url.ToString());
            sb.Append(' ', indent);
            FormatField(sb, "ContentLength64", () => request.ContentLength64.ToString(CultureInfo.InvariantCulture));
            sb.Append(' ', indent);
            try
            {
               sb.AppendLine("Headers:");
               // With the default indent of 3, headers are indented by 6.
               FormatRequestHeaders(sb, request.Headers, indent * 2);
            }
            catch (ObjectDisposedException)
            {
               sb.AppendLine("Headers: null");
            }
         }
         catch (Exception e) { try { Log.Core.TraceError(m_tcms, nameof(WebSocketListener) + "." + nameof(this.FormatRequest) + " - Error: {0}", e); } catch { } }
         return ThreadStaticStringBuilder.ReleaseToString(sb);
      }

      /// <summary>
      /// Each iteration handles one request through the accept callback and the upgrade before
      /// fetching the next. Concurrent handshakes are therefore bounded by ListenerThreads, while
      /// the per-connection work runs separately.
      /// </summary>
      async Task ListenerPumpAsync()
      {
         while (m_httpListener != null)
         {
            try
            {
               // Once Dispose stops the listener, this await throws. The outer catch then skips
               // logging because m_httpListener is null, and the loop condition ends the pump.
               var httpListenerContext = await m_httpListener.GetContextAsync().ConfigureAwait(false);

               var request = httpListenerContext.Request;
               Log.Core.TraceVerbose(m_tcms, nameof(WebSocketListener) + "." + nameof(ListenerPumpAsync) + " - Received request:\n{{\n{0}\n}}", FormatRequest(request));
               if (!request.IsWebSocketRequest)
               {
                  httpListenerContext.Response.StatusCode = 400; // Bad request

                  Log.Core.TraceWarning(m_tcms, nameof(WebSocketListener) + "." + nameof(ListenerPumpAsync) + " - Rejected because IsWebSocketRequest is false. Returning: {0}",
                        httpListenerContext.Response.StatusCode);

                  httpListenerContext.Response.Close();
                  continue;
               }

               // The local copy keeps a concurrent SetHandler(null) from changing the handler
               // between the null check and its use below.
               var webSocketListenerHandler = m_webSocketListenerHandler; // Pin in case we get relased shortly
               if (webSocketListenerHandler == null)
               {
                  httpListenerContext.Response.StatusCode = 403; // Forbidden

                  Log.Core.TraceWarning(m_tcms, nameof(WebSocketListener) + "." + nameof(ListenerPumpAsync) + " - Rejected because listener is disposed. Returning: {0}", httpListenerContext.Response.StatusCode);

                  httpListenerContext.Response.Close();
                  continue;
               }

               var acceptConnectionEventArgs = new RpcServerAcceptConnectionEventArgs(httpListenerContext);
               try
               {
                  await webSocketListenerHandler.ServerAcceptConnectionAsync(acceptConnectionEventArgs).ConfigureAwait(false);
                  // A rejected connection is only logged here before the pump moves on to the next
                  // request.
                  if (!acceptConnectionEventArgs.IsAccepted)
                  {
                     Log.Core.TraceWarning(m_tcms, nameof(WebSocketListener) + "." + nameof(ListenerPumpAsync) + " - Rejected by ServerAcceptConnectionAsync: {0}", acceptConnectionEventArgs);
                     continue;
                  }
               }
               catch (Exception e)
               {
                  // Errors after Dispose are expected as shutdown noise and are not logged.
                  if (m_httpListener != null) Log.Core.TraceError(m_tcms, nameof(WebSocketListener) + "." + nameof(ListenerPumpAsync) + " - Error: {0}", e);

                  try
                  {
                     // Closing with 500 is best effort, because the context may already be
                     // unusable after the handler failed.
                     httpListenerContext.Response.StatusCode = 500; // Internal server error
                     httpListenerContext.Response.Close();
                  }
                  catch {/*ignore*/ }
                  continue;
               }

               Log.Core.TraceInformation(m_tcms, nameof(WebSocketListener) + "." + nameof(ListenerPumpAsync) + " - Accepting: {0}", acceptConnectionEventArgs);
               try
               {
                  // The handshake uses the sub-protocol the handler chose in
                  // ServerAcceptConnectionAsync.
                  var websocketContext = await httpListenerContext.AcceptWebSocketAsync(acceptConnectionEventArgs.SelectedSubProtocol).ConfigureAwait(false);

                  // Fire-and-forget so this pump goes straight back to GetContextAsync. Exceptions
                  // from HandleNewConnectionAsync are not observed by this loop.
                  _ = Task.Run(() => webSocketListenerHandler.HandleNewConnectionAsync(acceptConnectionEventArgs, websocketContext));
               }
               catch (Exception e)
               {
                  if (m_httpListener != null) Log.Core.TraceError(m_tcms, nameof(WebSocketListener) + "." + nameof(ListenerPumpAsync) + " - Error: {0}", e);

                  // A failed upgrade is answered with 400 Bad Request.
                  httpListenerContext.Response.StatusCode = 400; // Bad request
                  httpListenerContext.Response.Close();
               }
            }
            catch (Exception e)
            {
               // Catches failures of GetContextAsync itself and anything else in the iteration, so
               // a single bad request never ends the pump.
               if (m_httpListener != null) { try { Log.Core.TraceError(m_tcms, nameof(WebSocketListener) + "." + nameof(ListenerPumpAsync) + " - Error: {0}", e); } catch {/*ignore*/ } }
            }
         }
      }

      #region //////////////////////////// IDisposable ////////////////////////////////////

      public void Dispose()
      {
         // The cheap read skips the interlocked operation when already disposed. The Exchange then
         // ensures exactly one caller stops the listener and waits, while a racing second caller
         // returns at once.
         var httpListener = m_httpListener; if (httpListener == null) return;
         httpListener = Interlocked.Exchange(ref m_httpListener, null); if (httpListener == null) return;

         // Stopping the listener makes each pending GetContextAsync fail, which releases the pumps
         // into their null check.
         try { httpListener.Stop(); }
         catch (Exception e) { try { Log.Core.TraceError(m_tcms, nameof(WebSocketListener) + "." + nameof(Dispose) + " - Error: {0}", e); } catch { } }

         var tasks = m_listenerPumpTasks;
         if (tasks != null) try
            {
               // Blocks until all pumps finish or the dispose timeout elapses, 10 seconds by
               // default, whichever comes first. Pumps still busy after the timeout are left
               // running.
               Task.WhenAny(
                  Task.WhenAll(tasks),
                  StaticThreadPoolDeferredScheduler.Instance.Delay(m_disposeTimeout)
               ).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception e) { try { Log.Core.TraceError(m_tcms, nameof(WebSocketListener) + "." + nameof(Dispose) + " - Error: {0}", e); } catch { } }
      }

      #endregion ////////////////////////// IDisposable ////////////////////////////////////
   }
}
