#if !V2CLI

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

namespace PelsaVan
{
    public static partial class Enumerable2
    {
        private sealed partial class AggregateAsParallelCore<TSource> : IEnumerable<TSource>
        {
            public AggregateAsParallelCore(IEnumerator<TSource> current, ManualResetEvent source_loop_complete)
            {
                _current = current;
                sources_exists = true;
                this.source_loop_complete = source_loop_complete;
            }

            public void ThreadComplete()
            {
                var now = Interlocked.Decrement(ref waiting_count);
                if (now == 0) source_loop_complete.Set();
            }

            public IEnumerator<TSource> GetEnumerator()
            {
                try
                {
                    while (true)
                    {
                        if ((!sources_exists && arrive_count == 0)
                        ||
                        Interlocked.CompareExchange(ref loop_get_lock, 1, 0) != 0)
                        {
                            if (sources_exists)
                            {
                                Interlocked.Increment(ref arrive_count);
                                arrive_wait.WaitOne();
                                Interlocked.Decrement(ref arrive_count);
                            }
                            else arrive_reset.Set();

                            lock (lock_object) if (current_exists)
                                    yield return Current;
                                else yield break;
                        }
                        else
                        {
                            if (sources_exists)
                            {
                                if (sources_exists = _current.MoveNext())
                                {
                                    current_exists = true;
                                    Current = _current.Current;
                                }
                                else
                                {
                                    current_exists = false;
                                    _current.Dispose();
                                }
                            }
                            else current_exists = false;

                            if (arrive_count != 0)
                            {
                                arrive_reset.Reset();
                                arrive_wait.Set();
                                arrive_reset.WaitOne();
                            }
                            Interlocked.Decrement(ref loop_get_lock);

                            if (current_exists)
                                yield return Current;
                            else yield break;
                        }
                    }
                }
                finally
                {
                    ThreadComplete();
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }

    public static partial class Enumerable2
    {
        public static TResult[] AggregateAsParallel<TSource, TArgs, TResult>(
            this IEnumerable<TSource> source,
            IEnumerable<TArgs> args,
            Func<TArgs, IEnumerable<TSource>, TResult> aggregation)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (args == null) throw new ArgumentNullException("args");

            TArgs[] args_array = args as TArgs[] ?? args.ToArray();

            ManualResetEvent
                source_loop_complete = new ManualResetEvent(false);

            IEnumerator<TSource> current = source.GetEnumerator();

            TResult[] result = new TResult[args_array.Length];

            var loop = new AggregateAsParallelCore<TSource>(current, source_loop_complete);

            Func<int, AggregateAsParallelCore<TSource>> set_work = i =>
            {
                var th = new Thread(() =>
                {
                    result[i] = aggregation(args_array[i], loop);
                    loop.ThreadComplete();
                });
                th.Start();

                return loop;
            };

            Enumerable.Range(0, args_array.Length).Select(set_work).ToArray();

            if (args_array.Length > 0) source_loop_complete.WaitOne();

            return result;
        }
    }
}

#endif
