using Renmeza.Torridon.Helpers;

namespace TestMonkey
{
    /// <summary>
    /// Converts between pattern times held as whole microseconds and their text, such as "5ms".
    /// </summary>
    public static class TimeHelpers
    {
        public static bool TimeStrToNum(string TimeString, out int Time)
        {
            TimeValue value;
            bool valOK = TimeValue.StringToTime(TimeString, out value);
            Time = valOK ? (int)value.ToLongTime(TimeUnit.uS) : 0;
            return valOK;
        }

        public static string NumToTimeStr(int Time)
        {
            return new TimeValue(Time, TimeUnit.uS).ToMinString();
        }
    }
}
