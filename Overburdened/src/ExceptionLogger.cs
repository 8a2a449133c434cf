/*
 * Installs a process-wide handler that writes a plain-text crash log for any unhandled exception.
 * The exception is wrapped in an UnhandledExceptionContext and saved through PersistentData with
 * StringFormatter. The log goes first next to the executable and, if that save's exception is
 * absorbed, once more under the application data folder.
 */
using System;
using System.IO;
using SolvaRel.Assets;
using Microsoft.Xna.Framework;

namespace Overburdened
{
    public static class ExceptionLogger
    {
        public static void Initialize()
        {
            AppDomain.CurrentDomain.UnhandledException += (object sender, UnhandledExceptionEventArgs e) =>
            {
                if (e != null)
                {
                    // ExceptionObject need not be an Exception; in that case the context gets
                    // null.
                    var context = new UnhandledExceptionContext(e.ExceptionObject as Exception);
                    var logger = new PersistentData<UnhandledExceptionContext>(null, new StringFormatter(), context);
                    var logFileName = GetLogFileName();
                    var isRetry = false;
                    logger.AbsorbException = true;
                    logger.SaveExceptionAbsorbed = (Exception absorbed) =>
                    {
                        // Guards against a second failure re-entering this handler, so the
                        // fallback is attempted only once.
                        if (isRetry)
                        {
                            return;
                        }
                        isRetry = true;
                        var fullName = Path.Combine(PersistentData.GetApplicationDataPath(OverburdenedGame.Folder), logFileName);
                        Directory.CreateDirectory(Path.GetDirectoryName(fullName));
                        logger.Save(fullName);
                    };
                    logger.Save(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, logFileName));
                }
            };
        }

        private static string GetLogFileName()
        {
            var local = DateTime.Now;
            // Uses local time to the second, with hyphens and an underscore only, so the name
            // holds no characters that are invalid in paths. Both save attempts share this name.
            var file = string.Format("Overburdened_crashlog_{0:yyyy-MM-dd_HH-mm-ss}.txt", local);
            return file;
        }
    }
}
