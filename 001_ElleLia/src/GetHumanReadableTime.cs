/*
 * Turns milliseconds into text, for example 3,725,000 ms gives "1 hours and 2 minutes and 5
 * seconds". Whole seconds, minutes and hours are each derived from the previous unit, and only the
 * minute and second parts are reduced modulo 60.
 */
namespace ElleLia 
{
    public class GetHumanReadableTime 
    {
        public string Execute(long timeInMs)
        {
            string result = "";

            long seconds = _GetSeconds(timeInMs);
            long minutes = _GetMinutes(seconds);
            long hours = _GetHours(minutes);

            if (hours > 0) {
                result += $"{hours} hours and ";
            }
            if (minutes > 0) {
                result += $"{minutes % 60} minutes and ";
            }
            
            
            // Sub-second remainders are dropped, so 999 ms gives "0 seconds".
            result += $"{seconds % 60} seconds";
            return result;
        }

        public long _GetSeconds(long timeInMs) {
            return timeInMs/1000;
        }

        public long _GetMinutes(long seconds) {
            return seconds/60;
        }

        public long _GetHours(long minutes) {
            return minutes/60;
        }
    }
}
