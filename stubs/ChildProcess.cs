// Helper of the RTMP loader (RtmpCom.cs) and the media converter (MediaConverter2.cs), which hand
// their work on to a served program: runs it in the background and reports its end on the
// caller's synchronisation context, the way WebClient does.
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Stubs
{
    internal class ChildProcess
    {
        Process oProcess;
        volatile bool bCancelled;

        // starts sProgram; fnCompleted gets the end, with the error or the cancel
        public void Start(string sProgram, string sArguments, Action<AsyncCompletedEventArgs> fnCompleted)
        {
            AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(null);
            Action<Exception, bool> fnPost = delegate (Exception error, bool cancelled)
            {
                asyncOp.PostOperationCompleted(delegate (object state) { fnCompleted((AsyncCompletedEventArgs)state); },
                    new AsyncCompletedEventArgs(error, cancelled, null));
            };

            bCancelled = false;
            Process process = new Process();
            process.StartInfo.FileName = sProgram;
            process.StartInfo.Arguments = sArguments;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.EnableRaisingEvents = true;
            process.Exited += delegate (object sender, EventArgs e)
            {
                int iExitCode = process.ExitCode;
                process.Dispose();
                if (bCancelled)
                    fnPost(null, true);
                else if (iExitCode != 0)
                    fnPost(new Exception(sProgram + " exited with code " + iExitCode), false);
                else
                    fnPost(null, false);
            };
            oProcess = process;

            try
            {
                process.Start();
            }
            catch (Exception ex)
            {
                // the program is missing or can't be run
                oProcess = null;
                process.Dispose();
                fnPost(ex, false);
            }
        }

        // ends the running program; its end is reported as cancelled
        public void Cancel()
        {
            bCancelled = true;
            try
            {
                oProcess.Kill();
            }
            catch { }
        }

        // quotes one argument for the command line
        public static string Quote(string sArgument)
        {
            return "\"" + sArgument + "\"";
        }
    }
}
