// Stands in for the media converter (namespace HDX4MediaConverter2) that ucConvertList drives:
// converts one file into another by handing on to ffmpeg (`ffmpeg -y -i <in> <out>`, the
// output's extension picks the format), which must be on the PATH.
using System.ComponentModel;
using Stubs;

namespace HDX4MediaConverter2
{
    public class HDX4MediaConverter2Impl
    {
        ChildProcess oFfmpeg = new ChildProcess();

        // raised on the caller's context: error when ffmpeg fails or is missing, cancelled after Cancel
        public event AsyncCompletedEventHandler ConvertCompleted;

        public HDX4MediaConverter2Impl()
        {
        }

        public void ConvertAsync(string sSourceFile, string sTargetFile)
        {
            oFfmpeg.Start("ffmpeg", "-y -i " + ChildProcess.Quote(sSourceFile) + " " + ChildProcess.Quote(sTargetFile), delegate (AsyncCompletedEventArgs e)
            {
                if (ConvertCompleted != null)
                    ConvertCompleted(this, e);
            });
        }

        public void Cancel()
        {
            oFfmpeg.Cancel();
        }
    }
}
