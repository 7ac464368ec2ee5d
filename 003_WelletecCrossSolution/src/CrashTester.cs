/*
 * Throws exceptions on purpose to exercise crash reporting, driven by a "--testCrash N" pair of
 * command-line arguments. CrashAppIfRequested parses N and then either throws at once (1), throws
 * on a thread-pool task (2), throws and swallows an exception (3), or stores 4 to 6 in shared
 * static state. Later CrashWhenInMode calls throw when they pass the stored mode. A missing or
 * malformed mode argument, or a negative number, leaves the app running, while any other unknown
 * number throws straight away.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.CrossSolution
{
    public static class CrashTester
    {
        /// <summary>
        /// Holds the mode stored by CrashAppIfRequested and stays 0 until mode 4, 5 or 6 is
        /// requested.
        /// </summary>
        static int _crashMode = 0;
        public static void CrashAppIfRequested(string[] commandLineArgs)
        {
            int crashMode = GetMode(commandLineArgs);

            // Every negative value means no crash, whether it is one of GetMode's codes or a
            // literal negative number given after the flag.
            if (crashMode < 0) return;

            switch (crashMode)
            {
                case 1:
                    ClassicAppCrash();
                    break;
                case 2:
                    CrashAppOnTask();
                    break;
                case 3:
                    FirstChanceException();
                    break;
                case 4:
                case 5:
                case 6:
                    // These modes only arm a crash; the throw itself happens later in
                    // CrashWhenInMode.
                    _crashMode = crashMode;
                    break;
                default:
                    throw new Exception($"Crash type for number {crashMode} does not exist");
            }
        }

        public static void CrashWhenInMode(int mode)
        {
            if (mode == _crashMode)
                throw new Exception($"Crash for application mode:{_crashMode}");
        }

        /// <summary>
        /// Returns the integer after the first "--testCrash", or -1 with no flag, -2 when the flag
        /// is the last argument, and -3 when the next argument is not an integer; for example
        /// {"--testCrash","2"} gives 2.
        /// </summary>
        private static int GetMode(string[] commandLineArgs)
        {
            const string cmdFlag = "--testCrash";

            const int testCrashNotFound = -1;
            const int notIntParameter = -3;
            const int lackOfMode = -2;

            //this is needed to find --testCrash flag
            int flagIndex = Array.FindIndex(commandLineArgs, a => a == cmdFlag);

            //if there is no testCrash flag
            if (flagIndex < 0)
            {
                return testCrashNotFound;
            }

            //if there is not next modes number
            int modeIndex = flagIndex + 1;
            if (modeIndex >= commandLineArgs.Length)
            {
                return lackOfMode;
            }

            //if mode is not a number
            int mode;
            if (!int.TryParse(commandLineArgs[modeIndex], out mode))
            {
                return notIntParameter;
            }

            return mode;
        }

        private static void ClassicAppCrash()
        {
            throw CreateException("Classic App Crash ;)");
        }

        private static void CrashAppOnTask()
        {
            // The task is not awaited, so the exception stays on the task instead of reaching this
            // caller, which returns normally.
            Task.Run(() =>
            {
                throw CreateException("Classic App Crash ;)");
            });
        }

        private static void FirstChanceException()
        {
            // The exception is caught at once, so it only raises a first-chance notification and
            // never propagates.
            try
            {
                throw CreateException("FirstChance Exception. Dump should not be created for it.");
            }
            catch (Exception)
            {
            }
        }

        private static Exception CreateException(string message)
        {
            // default(DateTime) is DateTime.MinValue, so every message starts with the same fixed
            // timestamp text rather than the current time.
            return new Exception($"{default(DateTime)} {message}");
        }
    }
}
