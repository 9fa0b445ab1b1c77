/*
 * File logger used throughout the handler. Every level, from success to error, writes the bare
 * message as one line to a file named install beside the executing assembly.
 */
using System;
using System.Linq;
using System.IO;

namespace CamsFpHandler
{
    class Logger
    {
        
        static String filePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\install";
        /// <summary>
        /// While this is false, fileLog returns at once and nothing is written at any level.
        /// </summary>
        static bool DEBUG_MODE = false;
        public static void success(String message)
        {
           fileLog(message);
        }

        public static void failure(String message)
        {
            fileLog(message);
        }
        public static void info(String message)
        {
            fileLog(message);
        }
        public static void warning(String message)
        {
            fileLog(message);
        }
        public static void error(String message)
        {
            fileLog(message);
        }

        /// <summary>
        /// Writes only the exception message, without its type or stack trace.
        /// </summary>
        public static void error(Exception e)
        {
            fileLog(e.Message);
        }

        public static void fileLog(String message)
        {
            if (DEBUG_MODE == false)
            {
                return;
            }

            // Each call opens the file, appends one line and closes it. FileShare.ReadWrite lets
            // other writers open the file at the same time.
            using (FileStream stream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                using (StreamWriter sw = new StreamWriter(stream))
                {
                    sw.WriteLine(message);
                }
            }
        }
    }
}
