/*
 * Completion handlers for outgoing RPC calls: each one wraps a request and its connection and
 * starts a send stopwatch when it is built. A call is then finished by one of TrySetResult,
 * TrySetCanceled or TrySetException, and the first of these to arrive wins. The base class accepts
 * every completion and records nothing, which gives the one-way behaviour. ResultHandler completes
 * under a lock on itself and pulses that monitor to wake a thread waiting on it.
 * AsyncResultHandler claims completion with an atomic compare-exchange and finishes a
 * TaskCompletionSource. Before signalling, both run the connection's reply-in inspector and then
 * the per-call one, with RpcContext's current value pointing at the handler, and they trace
 * inspector exceptions instead of rethrowing them.
 */
using System;
using Obrotro.Networking.WebSocket.Core;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Obrotro.Diagnostics.Tracing;
using System.Threading.Tasks;
using System.Diagnostics;

namespace Obrotro.Networking.WebSocket.Rpc
{
    //
    // The "base result handler" gives "oneway" semantics on the caller side. It does not wait
    // for the reply at all, so, for example, exceptions will not be available.
    //
    internal class ResultHandlerBase : RpcWorkItem, IRpcCall
    {
        /// <summary>
        /// Every IRpcCall member resolves to this handler or its connection, so these views read
        /// the same fields that the completion methods fill in.
        /// </summary>
        RpcConnection IRpcCall.Connection => Connection;
        IRpcRequestInfo IRpcCall.RequestInfo => this;
        IRpcReplyInfo IRpcCall.ReplyInfo => this;
        IRpcTimesCallerSide IRpcCall.TimesCallerSide => this;
        IRpcTimesDispatchSide IRpcCall.TimesDispatchSide => this;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ResultHandlerBase(RpcItem request,RpcConnection rpcConnection)
        {
            // Timing starts at construction. Caller-side LocalElapsed, TotalLatency and
            // NetworkLatency therefore measure from when the handler was created.
            SendStopwatch = Stopwatch.StartNew();
            Request = request;
            Connection = rpcConnection;
        }

        /// <summary>
        /// The one-way completions ignore their arguments and always return true. They never report
        /// a duplicate, never store a reply and never run inspectors.
        /// </summary>
        public virtual bool TrySetResult(RpcItem reply) { return true; }
        public virtual bool TrySetCanceled() { return true; }
        public virtual bool TrySetException(RpcItem reply,Exception exception) { return true; }

        public override RpcSemantics Semantic => RpcSemantics.OneWay;
    }

    /// <summary>
    /// Synchronous handler. The outcome is kept in Result or m_exception, and a thread waiting on
    /// the handler's monitor is woken when the call completes.
    /// </summary>
    internal sealed class ResultHandler : ResultHandlerBase, IRpcReplyInfo
    {
        /// <summary>
        /// Set only by TrySetResult. IRpcReplyInfo.Result is redirected here instead of to
        /// Reply.Result.
        /// </summary>
        public Object Result;
        IDictionary<string,string> IRpcReplyInfo.ReplyHeaders => Reply.Headers;
        Object IRpcReplyInfo.Result => Result;
        Exception IRpcReplyInfo.Exception => m_exception;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ResultHandler(RpcItem request,RpcConnection rpcConnection) : base(request,rpcConnection) {}

        public override RpcSemantics Semantic => RpcSemantics.Synchronows;

        public override bool TrySetResult(RpcItem reply)
        {
            // The lock is on the same object that Monitor.Pulse signals. Pulse must be called
            // while holding this lock, otherwise it throws SynchronizationLockException.
            lock(this)
            {
                // Target acts as the completed flag. It is null until the first completion sets it
                // to the empty string, after which any later TrySetResult, TrySetCanceled or
                // TrySetException returns false and changes nothing.
                if( Target!=null )
                    return false;

                Target = "";

                // Reply and Result are stored before the inspectors run, so OnReplyIn can read the
                // reply headers and the result through this handler.
                Reply = reply;
                Result = reply.Result;

                // The connection-wide inspector runs first and the per-call inspector second.
                // m_replyType is set only when at least one inspector will run; otherwise it stays
                // None.
                if( Connection.m_replyInInspector!=null )
                {
                    m_replyType = RpcReplyTypes.Result;

                    // While OnReplyIn runs, RpcContext's current value points at this handler, and
                    // it is reset to null afterwards.
                    RpcContext._current.Value = this;

                    // An inspector failure is traced and swallowed. This lets the context reset
                    // and the Pulse below still happen.
                    try { Connection.m_replyInInspector.OnReplyIn(this); }
                    catch(Exception e) { Tracing.Log.Rpc.TraceError("ResultHandler.TrySetResult - Connection's OnReplyIn failed. Error: {0}",e); }

                    if( m_replyInInspector!=null )
                        try { m_replyInInspector.OnReplyIn(this); }
                        catch(Exception e) { Tracing.Log.Rpc.TraceError("ResultHandler.TrySetResult - RpcContext's OnReplyIn failed. Error: {0}",e); }

                    RpcContext._current.Value = null;
                }
                else if( m_replyInInspector!=null )
                {
                    m_replyType = RpcReplyTypes.Result;

                    RpcContext._current.Value = this;
                    try { m_replyInInspector.OnReplyIn(this); }
                    catch(Exception e) { Tracing.Log.Rpc.TraceError("ResultHandler.TrySetResult - RpcContext's OnReplyIn failed. Error: {0}",e); }
                    RpcContext._current.Value = null;
                }

                // Pulse wakes at most one thread blocked in Monitor.Wait on this handler. That
                // thread resumes once this lock is released.
                System.Threading.Monitor.Pulse(this);
                return true;
            }
        }

        public override bool TrySetCanceled()
        {
            lock(this)
            {
                if( Target!=null )
                    return false;

                Target = "";

                // Cancellation is reported as a TaskCanceledException in m_exception. Reply is
                // left unchanged.
                m_exception = new TaskCanceledException();

                if( Connection.m_replyInInspector!=null )
                {
                    m_replyType = RpcReplyTypes.Cancelled;

                    RpcContext._current.Value = this;

                    try { Connection.m_replyInInspector.OnReplyIn(this); }
                    catch(Exception e) { Tracing.Log.Rpc.TraceError("ResultHandler.TrySetCanceled - Connection's OnReplyIn failed. Error: {0}",e); }

                    if( m_replyInInspector!=null )
                        try { m_replyInInspector.OnReplyIn(this); }
                        catch(Exception e) { Tracing.Log.Rpc.TraceError("ResultHandler.TrySetCanceled - RpcContext's OnReplyIn failed. Error: {0}",e); }

                    RpcContext._current.Value = null;
                }
                else if( m_replyInInspector!=null )
                {
                    m_replyType = RpcReplyTypes.Cancelled;

                    RpcContext._current.Value = this;
                    try { m_replyInInspector.OnReplyIn(this); }
                    catch(Exception e) { Tracing.Log.Rpc.TraceError("ResultHandler.TrySetCanceled - RpcContext's OnReplyIn failed. Error: {0}",e); }
                    RpcContext._current.Value = null;
                }

                System.Threading.Monitor.Pulse(this);
                return true;
            }
        }

        public override bool TrySetException(RpcItem reply,Exception exception)
        {
            lock(this)
            {
                if( Target!=null )
                    return false;

                Target = "";

                // Both the exception and the reply item are stored before the inspectors run, so
                // inspectors can see each of them.
                m_exception = exception;

                Reply = reply;

                if( Connection.m_replyInInspector!=null )
                {
                    m_replyType = RpcReplyTypes.Exception;

                    RpcContext._current.Value = this;

                    try { Connection.m_replyInInspector.OnReplyIn(this); }
                    catch(Exception e) { Tracing.Log.Rpc.TraceError("ResultHandler.TrySetException - Connection's OnReplyIn failed. Error: {0}",e); }

                    if( m_replyInInspector!=null )
                        try { m_replyInInspector.OnReplyIn(this); }
                        catch(Exception e) { Tracing.Log.Rpc.TraceError("ResultHandler.TrySetException - RpcContext's OnReplyIn failed. Error: {0}",e); }

                    RpcContext._current.Value = null;
                }
                else if( m_replyInInspector!=null )
                {
                    m_replyType = RpcReplyTypes.Exception;

                    RpcContext._current.Value = this;
                    try { m_replyInInspector.OnReplyIn(this); }
                    catch(Exception e) { Tracing.Log.Rpc.TraceError("ResultHandler.TrySetException - RpcContext's OnReplyIn failed. Error: {0}",e); }
                    RpcContext._current.Value = null;
                }

                System.Threading.Monitor.Pulse(this);
                return true;
            }
        }
    }

    //
    // This is a strongly typed result handler.
    //
    internal class AsyncResultHandler<TResult> : ResultHandlerBase, IRpcReplyInfo
    {
        public IDeferredSchedulerWorkItem WorkItem;
        /// <summary>
        /// The task handed to the awaiting caller. Exactly one of the three completion methods
        /// finishes it, because they share the Target claim.
        /// </summary>
        public readonly TaskCompletionSource<TResult> Tcs;
        /// <summary>
        /// Filled in only when an inspector will run; otherwise it stays null.
        /// </summary>
        protected Object Result;
        IDictionary<string,string> IRpcReplyInfo.ReplyHeaders => Reply.Headers;
        Object IRpcReplyInfo.Result => Result;
        Exception IRpcReplyInfo.Exception => m_exception;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AsyncResultHandler(RpcItem request,RpcConnection rpcConnection) : base(request,rpcConnection)
        {
            Tcs = new TaskCompletionSource<TResult>();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AsyncResultHandler(RpcItem request,RpcConnection rpcConnection,Object state) : base(request,rpcConnection)
        {
            // The state object passed here becomes Tcs.Task.AsyncState.
            Tcs = new TaskCompletionSource<TResult>(state);
        }

        public override RpcSemantics Semantic => RpcSemantics.Async;

        public override bool TrySetResult(RpcItem reply)
        {
            // A lock-free claim replaces the lock used by ResultHandler. Only the thread that
            // swaps Target from null to the empty string goes on; every other caller gets false.
            if( System.Threading.Interlocked.CompareExchange(ref Target, "", null)!=null )
                return false;

            Reply = reply;

            // The cast happens before the inspectors run; a reply of the wrong type completes
            // Tcs with the cast error.
            TResult result;
            // On that failure path no inspector runs and Target stays claimed, so later
            // completions return false. For example, a null Result with an int TResult fails the
            // unboxing.
            try { result = (TResult)reply.Result; }
            catch(Exception e) { Tcs.SetException(e); return true; }

            if( Connection.m_replyInInspector!=null )
            {
                // Result and m_replyType are written only when an inspector is present, so without
                // inspectors they keep their defaults.
                Result = reply.Result;
                m_replyType = RpcReplyTypes.Result;

                RpcContext._current.Value = this;

                try { Connection.m_replyInInspector.OnReplyIn(this); }
                catch(Exception e) { Tracing.Log.Rpc.TraceError("AsyncResultHandler.TrySetResult - Connection's OnReplyIn failed. Error: {0}",e); }

                if( m_replyInInspector!=null )
                    try { m_replyInInspector.OnReplyIn(this); }
                    catch(Exception e) { Tracing.Log.Rpc.TraceError("AsyncResultHandler.TrySetResult - RpcContext's OnReplyIn failed. Error: {0}",e); }

                RpcContext._current.Value = null;
            }
            else if( m_replyInInspector!=null )
            {
                Result = reply.Result;
                m_replyType = RpcReplyTypes.Result;

                RpcContext._current.Value = this;
                try { m_replyInInspector.OnReplyIn(this); }
                catch(Exception e) { Tracing.Log.Rpc.TraceError("AsyncResultHandler.TrySetResult - RpcContext's OnReplyIn failed. Error: {0}",e); }
                RpcContext._current.Value = null;
            }

            // The task is completed as the last step, so both inspectors have already returned
            // before any continuation can run.
            Tcs.SetResult(result);
            return true;
        }

        public override bool TrySetCanceled()
        {
            if( System.Threading.Interlocked.CompareExchange(ref Target,"",null)!=null )
                return false;

            // Unlike ResultHandler, cancellation here stores no exception, so inspectors see a
            // null Exception for a cancelled call.
            if( Connection.m_replyInInspector!=null )
            {
                m_replyType = RpcReplyTypes.Cancelled;

                RpcContext._current.Value = this;

                try { Connection.m_replyInInspector.OnReplyIn(this); }
                catch(Exception e) { Tracing.Log.Rpc.TraceError("AsyncResultHandler.TrySetCanceled - Connection's OnReplyIn failed. Error: {0}",e); }

                if( m_replyInInspector!=null )
                    try { m_replyInInspector.OnReplyIn(this); }
                    catch(Exception e) { Tracing.Log.Rpc.TraceError("AsyncResultHandler.TrySetCanceled - RpcContext's OnReplyIn failed. Error: {0}",e); }

                RpcContext._current.Value = null;
            }
            else if( m_replyInInspector!=null )
            {
                m_replyType = RpcReplyTypes.Cancelled;

                RpcContext._current.Value = this;

                try { m_replyInInspector.OnReplyIn(this); }
                catch(Exception e) { Tracing.Log.Rpc.TraceError("AsyncResultHandler.TrySetCanceled - RpcContext's OnReplyIn failed. Error: {0}",e); }

                RpcContext._current.Value = null;
            }

            // The task ends in the Canceled state. Awaiting it throws TaskCanceledException.
            Tcs.SetCanceled();
            return true;
        }

        public override bool TrySetException(RpcItem reply,Exception exception)
        {
            if( System.Threading.Interlocked.CompareExchange(ref Target,"",null)!=null )
                return false;

            Reply = reply;

            if( Connection.m_replyInInspector!=null )
            {
                // The exception is copied into m_exception only when an inspector will read it.
                // The task is faulted with it either way.
                m_exception = exception;
                m_replyType = RpcReplyTypes.Exception;

                RpcContext._current.Value = this;

                try { Connection.m_replyInInspector.OnReplyIn(this); }
                catch(Exception e) { Tracing.Log.Rpc.TraceError("AsyncResultHandler.TrySetException - Connection's OnReplyIn failed. Error: {0}",e); }

                if( m_replyInInspector!=null )
                    try { m_replyInInspector.OnReplyIn(this); }
                    catch(Exception e) { Tracing.Log.Rpc.TraceError("AsyncResultHandler.TrySetException - RpcContext's OnReplyIn failed. Error: {0}",e); }

                RpcContext._current.Value = null;
            }
            else if( m_replyInInspector!=null )
            {
                m_exception = exception;
                m_replyType = RpcReplyTypes.Exception;

                RpcContext._current.Value = this;
                try { m_replyInInspector.OnReplyIn(this); }
                catch(Exception e) { Tracing.Log.Rpc.TraceError("AsyncResultHandler.TrySetException - RpcContext's OnReplyIn failed. Error: {0}",e); }
                RpcContext._current.Value = null;
            }

            Tcs.SetException(exception);
            return true;
        }
    }
}
