/*
 * Runs an action synchronously and returns its elapsed time in whole milliseconds. If the action
 * throws, the exception propagates and no time is returned.
 */
using System;
using System.Diagnostics;

namespace ElleLia
{
    public class MeasureExecutionTime
    {
        public long Execute(Action action)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            action.Invoke();
            stopWatch.Stop();
            return stopWatch.ElapsedMilliseconds;
        }
    }
}
