/*
 * Runs the action between stopwatch start and stop and returns the elapsed milliseconds; if the
 * action throws, the exception propagates and no time is returned.
 */
using System;
using System.Diagnostics;

namespace ElleLia 
{
    public class MeasureExecutionTime {
        public long Execute(Action action) {
            Stopwatch stopWatch = new Stopwatch();

            stopWatch.Start();

            action();

            stopWatch.Stop();

            return stopWatch.ElapsedMilliseconds;
        }
    }
}
