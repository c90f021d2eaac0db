/*
 * Turns a millisecond count into short text in the largest fitting unit, truncating rather than
 * rounding.
 */
namespace ElleLia
{
    public class GetHumanReadableTime
    {

        /// <summary>
        /// Examples: 999 gives "999 ms", 59999 gives "59 s", 65000 gives "1 min 5 s", and 3725000
        /// gives "1 hour 2 min", which drops the seconds.
        /// </summary>
        public string Execute(long timeInMs)
        {
            if (timeInMs < 1000)
            {
                return $"{timeInMs} ms";
            }

            if (_GetSeconds(timeInMs) >= 60)
            {
                if (_GetMinutes(_GetSeconds(timeInMs)) >= 60)
                {
                    return $"{_GetHours(_GetMinutes(_GetSeconds(timeInMs)))} hour {_GetMinutes(_GetSeconds(timeInMs)) % 60} min";
                }

                return $"{_GetMinutes(_GetSeconds(timeInMs))} min {_GetSeconds(timeInMs) % 60} s";
            }

            return $"{_GetSeconds(timeInMs)} s";
        }

        public long _GetSeconds(long timeInMs)
        {
            return timeInMs / 1000;
        }

        public long _GetMinutes(long seconds)
        {
            return seconds / 60;
        }

        public long _GetHours(long minutes)
        {
            return minutes / 60;
        }

    }
}
