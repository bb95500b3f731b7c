/*
 * Lets other threads hand callbacks to the one thread that calls Process, and runs timers on that
 * thread. Initialize must be called once before any other static member, which otherwise throws.
 * Wrap turns a completion callback into a delegate that only enqueues work on the locked
 * callbackqueue, as AddCallback does. Process drains executequeue, swaps in prepairqueue when it
 * has items, fires due timers from a deadline-sorted linked list, then swaps in the pending
 * callbacks. Every callback runs on the Process caller's thread, so an exception escapes Process
 * unless an error handler was given to Wrap.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace RalmeMex
{
    public class AsyncManager
    {
        /// <summary>
        /// Set once by Initialize; a second Initialize throws.
        /// </summary>
        private static AsyncManager _current = null;


        private Queue<Callback> executequeue = new Queue<Callback>();
        private Queue<Callback> prepairqueue = new Queue<Callback>();

        /// <summary>
        /// The queue filled from other threads; it is only touched under lockcallbackqueue.
        /// </summary>
        private Queue<Callback> callbackqueue = new Queue<Callback>();
        private object lockcallbackqueue = new object();

        /// <summary>
        /// Head and tail of a singly linked list sorted by due ticks ascending; the tail lets a
        /// later deadline be appended without walking the list.
        /// </summary>
        private TimeoutNode firstTimeout = null;
        private TimeoutNode lastTimeout = null;
        private object locktimeoutqueue = new object();


        private static AsyncManager GetCurrent()
        {
            AsyncManager manager = _current;
            if (manager == null)
                throw new Exception("Async Manager not initialized");
            return manager;
        }

        public static void Initialize()
        {
            if (_current != null)
                throw new Exception("Async Manager already initialized");

            _current = new AsyncManager();
        }

        public static void Uninitialize()
        {
        }

        public static void SetTimeout(TimeSpan timeout, Callback callback)
        {
            GetCurrent().SetTimeoutInternal(callback, timeout);
        }

        public static void AddCallback(Callback callback)
        {
            GetCurrent().AddCallbackInternal(callback);
        }

        public static AsyncCallback Wrap(AsyncCallback callback)
        {
            return GetCurrent().WrapInternal(callback);
        }

        public static AsyncCallback Wrap(AsyncCallback callback, Action<Exception> errhandler)
        {
            return GetCurrent().WrapInternal(callback, errhandler);
        }

        public static AsyncCallback Wrap(AsyncCallback callback, Action<Callback> callbackhandler)
        {
            return GetCurrent().WrapInternal(callback, callbackhandler);
        }

        public static AsyncCallback Wrap(AsyncCallback callback, ICallbackHandler callbackhandler)
        {
            return GetCurrent().WrapInternal(callback, callbackhandler);
        }

        public static void Process(bool processNewQueue, TimeSpan timeout)
        {
            GetCurrent().RunInternal(processNewQueue, timeout);
        }
        protected AsyncManager()
        {
        }

        /// <summary>
        /// Elapsed time is measured from the call's start and checked only after each callback, so
        /// one slow callback can overrun: with a 50 ms budget and 30 ms callbacks, Process returns
        /// after the second and leaves the rest queued for the next call.
        /// </summary>
        private void RunInternal(bool processNewQueue, TimeSpan timeout)
        {
            DateTime start = DateTime.Now;
            do
            {
                while (executequeue.Count > 0)
                {
                    executequeue.Dequeue().Invoke();
                    if (DateTime.Now - start > timeout)
                        return;
                }

                // The drained queue object is kept so it can be handed back as the new empty queue
                // in a swap.
                Queue<Callback> tmp = executequeue;
                //投げなおされたらとりあえず
                if (prepairqueue.Count > 0)
                {
                    // In a do-while, continue jumps to the condition, so with processNewQueue
                    // false the swapped-in items wait for the next Process call.
                    executequeue = prepairqueue;
                    prepairqueue = tmp;
                    continue;
                }

                // Each due node is unlinked before its handler runs.
                while (firstTimeout != null && firstTimeout.Ticks < DateTime.Now.Ticks)
                {
                    TimeoutNode node = firstTimeout;
                    firstTimeout = firstTimeout.Next;
                    if (firstTimeout == null)
                        lastTimeout = null;
                    node.Handler.Invoke();
                    if (DateTime.Now - start > timeout)
                        return;
                }

                // The swap hands the whole pending batch to executequeue and gives producers an
                // empty queue; if nothing is pending the loop ends even when processNewQueue is
                // true, so Process returns once idle.
                lock (lockcallbackqueue)
                {
                    if (callbackqueue.Count == 0)
                        break;
                    executequeue = callbackqueue;
                    callbackqueue = tmp;
                }
                if (DateTime.Now - start > timeout)
                    return;
            }
            while (processNewQueue);
        }

        private void InternalAddExecute(Callback callback)
        {
            executequeue.Enqueue(callback);
        }

        private void AddCallbackInternal(Callback callback)
        {
            QueueCallbackInternal(callback);
        }

        private void SetTimeoutInternal(Callback callback, TimeSpan timeout)
        {
            // The deadline is an absolute DateTime.Now tick count; a 2-second TimeSpan adds
            // 20,000,000 ticks.
            long ticks = (DateTime.Now + timeout).Ticks;
            TimeoutNode node = new TimeoutNode();
            node.Handler = callback;
            node.Ticks = ticks;
            lock (locktimeoutqueue)
            {
                if (firstTimeout == null)
                {
                    lastTimeout = firstTimeout = node;
                    return;
                }
                // An earlier deadline becomes the new head.
                if (ticks < firstTimeout.Ticks)
                {
                    node.Next = firstTimeout;
                    firstTimeout = node;
                    return;
                }
                // Deadlines equal to the tail go after it, so equal deadlines fire in the order
                // they were set.
                if (ticks >= lastTimeout.Ticks)
                {
                    lastTimeout.Next = node;
                    lastTimeout = node;
                    return;
                }
                // Walks until the next node is later than the new deadline; for deadlines 10, 20,
                // 30 a new 25 is linked between 20 and 30.
                TimeoutNode pnode = firstTimeout;
                for (; pnode != null; pnode = pnode.Next)
                {
                    if (ticks < pnode.Next.Ticks)
                    {
                        node.Next = pnode.Next;
                        pnode.Next = node;
                        return;
                    }
                }
                throw new Exception("NO POSSIBLE CONDITION");
            }
        }

        private class TimeoutNode
        {
            public long Ticks;
            public Callback Handler;
            public TimeoutNode Next;
        }

        private AsyncCallback WrapInternal(AsyncCallback callback)
        {
            return WrapInternal(callback, (ICallbackHandler)null);
        }

        private AsyncCallback WrapInternal(AsyncCallback callback, Action<Exception> errhandler)
        {
            if (errhandler == null)
            {
                return WrapInternal(callback, (ICallbackHandler)null);
            }
            else
            {
                return WrapInternal(callback, new ErrHandler() { errhandler = errhandler });
            }
        }

        /// <summary>
        /// Catches any exception from the wrapped callback and passes it to the handler instead of
        /// letting it leave Process.
        /// </summary>
        private class ErrHandler : ICallbackHandler
        {
            public Action<Exception> errhandler;

            public void Execute(Callback callback)
            {
                try
                {
                    callback.Invoke();
                }
                catch (Exception ex)
                {
                    errhandler.Invoke(ex);
                }
            }
        }

        private AsyncCallback WrapInternal(AsyncCallback callback, Action<Callback> callbackhandler)
        {
            if (callbackhandler == null)
            {
                return WrapInternal(callback, (ICallbackHandler)null);
            }
            else
            {
                return WrapInternal(callback, new CbHandler() { cbhandler = callbackhandler });
            }
        }

        /// <summary>
        /// Passes the ready-to-run invocation to the caller's delegate, which decides when and how
        /// to run it.
        /// </summary>
        private class CbHandler : ICallbackHandler
        {
            public Action<Callback> cbhandler;

            public void Execute(Callback callback)
            {
                cbhandler(callback);
            }
        }

        /// <summary>
        /// The returned delegate runs on whichever thread completes the async operation, but only
        /// enqueues; the callback itself runs later inside Process, directly when handler is null
        /// and otherwise through handler.Execute.
        /// </summary>
        private AsyncCallback WrapInternal(AsyncCallback callback, ICallbackHandler handler)
        {
            return ((IAsyncResult result) =>
            {
                QueueCallbackInternal(delegate ()
                {
                    if (handler == null)
                        callback(result);
                    else
                        handler.Execute(() => { callback(result); });
                });
            });
        }

        private void QueueCallbackInternal(Callback callback)
        {
            lock (lockcallbackqueue)
            {
                callbackqueue.Enqueue(callback);
            }
        }
    }
}
