/*
 * Records named timing segments for one operation, tagged with a correlation token, and writes
 * them to a logger. The static StartMetric creates the instance and, by default, starts its
 * stopwatch. Each AddMetric stores the time since the last reset under a name and adds it to
 * Total. FinalizeMetrics stops timing and stamps the end time, and LogMetrics writes a summary
 * line plus one line per segment at Trace level. The expected order is create, AddMetric as often
 * as needed, FinalizeMetrics, then LogMetrics.
 */
using Microsoft.Extensions.Logging;

using System.Diagnostics;

namespace GaldaRel.HttpFilter
{
    public class HandleLambdaMetric
    {
        #region Properties

        private DateTime Started { get; init; }

        private DateTime Finished { get; set; }

        /// <summary>
        /// Sum of the recorded segments, not Finished minus Started; for example, segments of 12.5
        /// and 30 ms give 42.5.
        /// </summary>
        private double Total { get; set; }

        private Dictionary<string, double> Durations { get; } = new Dictionary<string, double>();

        private string CorrellationToken { get; init; }

        private Stopwatch StopWatch { get; init; }

        #endregion

        /// <summary>
        /// With startRecord false the stopwatch stays idle until the instance StartMetric is
        /// called; an AddMetric before that records 0 ms.
        /// </summary>
        public static HandleLambdaMetric StartMetric(string correllationToken, bool startRecord = true)
        {
            Stopwatch? watch = new Stopwatch();

            HandleLambdaMetric metric = new HandleLambdaMetric()
            {
                Started = DateTime.Now,
                StopWatch = watch!,
                CorrellationToken = correllationToken
            };

            if (startRecord)
            {
                metric.StopWatch.Start();
            }

            return metric;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same metric name is recorded twice. Reset
        /// zeroes the stopwatch, so each segment measures only the time since the previous
        /// AddMetric or start.
        /// </summary>
        public void AddMetric(string metric, bool restart = true)
        {
            StopWatch.Stop();
            var duration = StopWatch.Elapsed.TotalMilliseconds;
            StopWatch.Reset();
            Durations.Add(metric, duration);

            if (restart)
            {
                StopWatch.Start();
            }

            Total += duration;
        }

        /// <summary>
        /// Stop followed by Start does not reset Elapsed, so a paused segment resumes and keeps its
        /// earlier time.
        /// </summary>
        public void StartMetric()
        {
            if (StopWatch.IsRunning)
            {
                StopWatch.Stop();
            }
            StopWatch.Start();
        }

        public void FinalizeMetrics()
        {
            if (StopWatch.IsRunning)
            {
                StopWatch.Stop();
            }
            // Finished is local time, like Started; time spent after the last AddMetric is not
            // added to Total.
            Finished = DateTime.Now;
        }

        public void LogMetrics(ILogger logger)
        {
            logger.LogTrace("[Metrics:{Id}] {Start}-{End} ==> {Total}ms", CorrellationToken, Started, Finished, Total);
            foreach (var duration in this.Durations)
            {
                logger.LogTrace("[Metrics:{Id}] {Metric}: {Duration}ms", CorrellationToken, duration.Key, duration.Value);
            }
        }
    }
}
