using System.Diagnostics;

namespace MelveRel.Engine.SchedulingEngine
{
    /// <summary>
    /// The simulation clock. With the internal clock, simulation time runs from StartTime with the
    /// wall clock, slowed down by ClockRatio (ratio 5: five real milliseconds per simulated one)
    /// and held while the simulation is paused. With an external clock (an FMU, or a model
    /// variable chosen as time variable) the time is whatever was last reported.
    /// </summary>
    public static class SimulationTime
    {
        private static readonly object _sync = new object();
        private static readonly Stopwatch _watch = new Stopwatch();
        private static double _externalTime;
        private static string _timeVariable;

        public static ClockMode UsedTimeKind { get; private set; } = ClockMode.InternalClock;

        public static TimeUnit TimeUnit { get; private set; } = TimeUnit.None;

        /// <summary>Milliseconds in one unit of the configured time unit.</summary>
        public static double AlternateUnits => TimeUnit switch
        {
            TimeUnit.Second => 1000d,
            TimeUnit.Minute => 60d * 1000d,
            TimeUnit.Hour => 60d * 60d * 1000d,
            _ => 1d
        };

        /// <summary>Real milliseconds per simulated millisecond.</summary>
        public static int ClockRatio { get; private set; } = 1;

        /// <summary>Start of the simulation, in the configured unit.</summary>
        public static double StartTime { get; private set; }

        /// <summary>End of the simulation, in the configured unit; not after the start means no end.</summary>
        public static double EndTime { get; private set; }

        /// <summary>Step of stepped (external) models, in the configured unit.</summary>
        public static double StepSize { get; private set; } = 1d;

        /// <summary>Real pause after each step of stepped models, in milliseconds.</summary>
        public static int StepDelay { get; private set; }

        /// <summary>Current simulation time in milliseconds.</summary>
        public static long RunTime
        {
            get
            {
                lock (_sync)
                {
                    if (UsedTimeKind == ClockMode.ExternalClock)
                        return (long)(_externalTime * AlternateUnits);
                    return (long)(StartTime * AlternateUnits + _watch.Elapsed.TotalMilliseconds / ClockRatio);
                }
            }
        }

        /// <summary>Current simulation time in the configured unit.</summary>
        public static double CurrentTime => RunTime / AlternateUnits;

        /// <summary>Whether the end time has been reached.</summary>
        internal static bool IsEndReached => EndTime > StartTime && RunTime >= EndTime * AlternateUnits;

        public static void SetTimeUnit(TimeUnit unit) => TimeUnit = unit;

        public static void SetClockRatio(int ratio) => ClockRatio = ratio > 0 ? ratio : 1;

        public static void SetStartTime(double start) => StartTime = start;

        public static void SetEndTime(double end) => EndTime = end;

        public static void SetStepSize(double stepSize) => StepSize = stepSize;

        public static void SetStepDelay(double stepDelay) => StepDelay = stepDelay > 0 ? (int)stepDelay : 0;

        /// <summary>
        /// Takes the simulation time from a model variable, given as "&lt;instance id&gt;@&lt;variable name&gt;":
        /// every value written to it moves the clock.
        /// </summary>
        public static void SetTimeVariable(string variable)
        {
            lock (_sync)
            {
                _timeVariable = string.IsNullOrWhiteSpace(variable) ? null : variable;
                UsedTimeKind = _timeVariable != null ? ClockMode.ExternalClock : ClockMode.InternalClock;
            }
        }

        /// <summary>Sets the time of the external clock, in the configured unit.</summary>
        public static void SetExternalTime(double time)
        {
            lock (_sync)
            {
                _externalTime = time;
                UsedTimeKind = ClockMode.ExternalClock;
            }
            NotificationEventHub.OnExternalTimeChanged(time);
        }

        /// <summary>Puts the clock back to the start; the settings stay.</summary>
        public static void Reset()
        {
            lock (_sync)
            {
                _watch.Reset();
                _externalTime = StartTime;
            }
        }

        internal static bool IsTimeVariable(string instanceId, string name)
        {
            var variable = _timeVariable;
            return variable != null && name != null && variable == instanceId + "@" + name;
        }

        internal static void Start()
        {
            lock (_sync)
            {
                _watch.Restart();
                _externalTime = StartTime;
            }
        }

        internal static void Pause()
        {
            lock (_sync)
                _watch.Stop();
        }

        internal static void Resume()
        {
            lock (_sync)
                _watch.Start();
        }

        internal static void Stop()
        {
            lock (_sync)
                _watch.Stop();
        }
    }

    public enum ClockMode
    {
        InternalClock,
        ExternalClock
    }

    public enum TimeUnit
    {
        None,
        Second,
        Minute,
        Min = Minute,
        Hour
    }
}
