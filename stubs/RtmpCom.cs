// Stands in for the RTMP loader (namespace HDX4RTMPLoaderLib): downloads an rtmp stream to a file
// by handing on to rtmpdump (`rtmpdump -r <url> -o <file>`), which must be on the PATH.
using System.ComponentModel;
using Stubs;

namespace HDX4RTMPLoaderLib
{
    public class RtmpCom
    {
        ChildProcess oRtmpDump = new ChildProcess();

        // raised on the caller's context: error on a non-zero exit, cancelled after CancelDownload
        public event AsyncCompletedEventHandler DownloadCompleted;

        public RtmpCom()
        {
        }

        public void DownloadAsync(string sUrl, string sFile)
        {
            oRtmpDump.Start("rtmpdump", "-r " + ChildProcess.Quote(sUrl) + " -o " + ChildProcess.Quote(sFile), delegate (AsyncCompletedEventArgs e)
            {
                if (DownloadCompleted != null)
                    DownloadCompleted(this, e);
            });
        }

        public void CancelDownload()
        {
            oRtmpDump.Cancel();
        }
    }
}
