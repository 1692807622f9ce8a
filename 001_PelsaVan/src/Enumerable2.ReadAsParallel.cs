using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan
{
    public static partial class Enumerable2
    {
        partial class AggregateAsParallelCore<T> : NonElement, IEnumerable<T>
        {
            /// <summary>
            /// Reader side of a handoff: each item is read only after the worker signals begin, and
            /// end is set after each item so the worker can publish the next value into current.
            /// </summary>
            static IEnumerable<T> ReadAsParallel(StrongBox<T> current, StrongBox<Boolean> sourceLoopComplete, WaitHandle begin, EventWaitHandle end)
            {
                begin.WaitOne();
                while (!sourceLoopComplete.Value)
                {
                    yield return current.Value;
                    end.Set();
                    begin.WaitOne();
                }
                // Releases the worker one last time once it has flagged the source as complete, so
                // it is not left blocked on end.
                end.Set();
            }
        }
    }
}
