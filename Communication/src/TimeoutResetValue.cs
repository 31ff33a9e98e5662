/*
 * Holds a value that reads as absent once more than Timeout has passed since it was last set,
 * measured by one shared process-wide Stopwatch.
 */
using System;
using System.Diagnostics;

namespace Communication
{
    /// <summary>
    /// Fair operation. Struct provides transparent behaviour. 
    /// </summary>
    public struct TimeoutResetValue<T>
    {
        /// <summary>
        /// Setting stamps the current elapsed time and restarts the countdown, even when the new
        /// value is default.
        /// </summary>
        public T? Value
        {
            get => HasValue ? _value : default;
            set
            {
                _lastUpdated = TimerProvider.Timer.Elapsed;
                _value = value;
            }
        }

        public TimeSpan Timeout { get; set; }

        public TimeSpan ElapsedSinceLastUpdate => TimerProvider.Timer.Elapsed - _lastUpdated;

        /// <summary>
        /// Default value should be false
        /// </summary>
        public bool HasValue
        {
            get
            {
                // The test is strictly greater, so a value is still present at exactly Timeout.
                // With a timeout of 5 s, a value set at 10 s and read at 16 s gives 6 s > 5 s,
                // which clears _value in this instance only.
                if (ElapsedSinceLastUpdate > Timeout)
                {
                    _value = default;
                    return false;
                }

                return true;
            }
        }

        private TimeSpan _lastUpdated = default;
        private T? _value = default;

        public TimeoutResetValue(TimeSpan timeout)
        {
            Timeout = timeout;
        }
    }

    public static class TimeoutResetValueExtensions
    {
        /// <summary>
        /// The struct is passed by value, so any clearing done by HasValue affects only this copy.
        /// </summary>
        public static Nullable<T> ToNullable<T>(this TimeoutResetValue<T> value) where T : struct
        {
            if (!value.HasValue)
            {
                return null;
            }

            return value.Value;
        }
    }

    public static class TimerProvider
    {
        public static readonly Stopwatch Timer = Stopwatch.StartNew();
    }
}
