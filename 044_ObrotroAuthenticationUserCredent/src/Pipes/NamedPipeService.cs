using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Obrotro.Authentication.UserCredentialServices.Pipes
{
    /// <summary>
    /// Serves one message per connection. A listener thread waits for a client on a new pipe
    /// instance, hands the connected instance to a worker and goes back to waiting. Stop wakes the
    /// listener by connecting to the pipe itself and sending a no-op.
    /// </summary>
    public abstract class NamedPipeService
    {
        private const int StopConnectTimeoutMillis = 5000;
        private const int RetryIntervalMillis = 1000;

        private readonly string _tracingTag;
        private string _pipeName;
        private Thread _listener;
        private volatile bool _stopping;

        protected NamedPipeService(string tracingTag)
        {
            _tracingTag = tracingTag;
        }

        protected void SetPipeName(string pipeName)
        {
            _pipeName = pipeName;
        }

        protected abstract IPipeInstance CreatePipeInstance();

        /// <summary>
        /// Reads the request from the connected instance and writes any reply; the instance is
        /// disposed afterwards.
        /// </summary>
        protected abstract void HandleMessage(IPipeInstance pipeInstance);

        protected abstract void SendNoOp(Stream stream);

        public void Start()
        {
            _stopping = false;
            _listener = new Thread(Listen) { IsBackground = true, Name = _tracingTag + " pipe listener" };
            _listener.Start();
        }

        public void Stop()
        {
            _stopping = true;
            try
            {
                using (var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut))
                {
                    client.Connect(StopConnectTimeoutMillis);
                    SendNoOp(client);
                    client.Flush();
                }
            }
            catch (Exception e)
            {
                Trace.TraceWarning("{0} NamedPipeService::Stop could not wake the listener [{1}]", _tracingTag, e.Message);
            }
            _listener?.Join(StopConnectTimeoutMillis);
        }

        private void Listen()
        {
            while (!_stopping)
            {
                IPipeInstance instance = null;
                try
                {
                    instance = CreatePipeInstance();
                    instance.WaitForConnection();
                }
                catch (Exception e)
                {
                    Trace.TraceError("{0} NamedPipeService::Listen [Pipe: {1}][Error: {2}]", _tracingTag, _pipeName, e.Message);
                    instance?.Dispose();
                    Thread.Sleep(RetryIntervalMillis);
                    continue;
                }

                var connected = instance;
                ThreadPool.QueueUserWorkItem(_ => Serve(connected));
            }
        }

        private void Serve(IPipeInstance instance)
        {
            try
            {
                HandleMessage(instance);
            }
            catch (Exception e)
            {
                Trace.TraceError("{0} NamedPipeService::HandleMessage [Error: {1}]", _tracingTag, e.Message);
            }
            finally
            {
                instance.Dispose();
            }
        }
    }
}
