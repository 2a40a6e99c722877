/*
 * Wraps the int-levelled Logger base in the LogLevels enum, from Critical as 0 up to Trace as 5,
 * and keeps the last Initialize result in Instance. ChangeLogging needs Initialize to have run
 * first, and Testing holds only at Trace.
 */
using soldavex.ValheimMods;

namespace soldavex.ModSdk
{
    public class Logging : Logger
    {
        public enum LogLevels { Critical, Error, Warning, Info, Debug, Trace }

        public static Logging Instance { get; private set; }

        public new LogLevels LogLevel
        {
            get { return (LogLevels)base.LogLevel; }
            set { base.LogLevel = (int)value; }
        }

        Logging(LogLevels level, string modName) : base((int)level, modName)
        {
        }

        public static Logging Initialize(LogLevels level, string modName)
        {
            Instance = new Logging(level, modName);
            return Instance;
        }

        public bool Testing()
        {
            return LogLevel >= LogLevels.Trace;
        }

        public static void ChangeLogging(LogLevels level)
        {
            Instance.LogLevel = level;
        }
    }
}
