// Stands in for the media converter (namespace HDX4MediaConverter2) that ucConvertList drives:
// converts one file into another by handing on to ffmpeg (`ffmpeg -y -i <in> <options> <out>`,
// the output's extension picks the format), which must be on the PATH. The options come from
// the conversion profile: screen size, frame rate, video and audio bitrate, channels and sample
// rate, each left off when the profile does not hold it.
using System;
using System.ComponentModel;
using System.Xml;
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

        // sProfileFile is the profile as ucSettings saves it
        public void ConvertAsync(string sSourceFile, string sTargetFile, string sProfileFile)
        {
            string sArguments = "-y -i " + ChildProcess.Quote(sSourceFile) + ProfileArguments(sProfileFile) + " " + ChildProcess.Quote(sTargetFile);
            oFfmpeg.Start("ffmpeg", sArguments, delegate (AsyncCompletedEventArgs e)
            {
                if (ConvertCompleted != null)
                    ConvertCompleted(this, e);
            });
        }

        public void Cancel()
        {
            oFfmpeg.Cancel();
        }

        // the ffmpeg options for the values the profile holds, each with a leading space;
        // paths and meanings as ucSettings loads them
        static string ProfileArguments(string sProfileFile)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sProfileFile);
            XmlElement xmlRoot = xmlDoc.DocumentElement;
            string sArguments = "";

            // first video encoder: size in pixels, bitrate in kbit/s
            XmlNode xmlVideo = xmlRoot.SelectSingleNode("m_CmFile/m_CmVideo/vEncoders/*");
            if (xmlVideo != null)
            {
                string sWidth = Value(xmlVideo, "iResize_width/@value");
                string sHeight = Value(xmlVideo, "iResize_height/@value");
                if (sWidth != null && sHeight != null)
                    sArguments += " -s " + sWidth + "x" + sHeight;
                string sFrameRate = Value(xmlRoot, "m_CmFile/dFrameRate/@value");
                if (sFrameRate != null)
                    sArguments += " -r " + sFrameRate;
                string sBitrate = Value(xmlVideo, "iBitrate/@value");
                if (sBitrate != null)
                    sArguments += " -b:v " + sBitrate + "k";
            }

            // first audio encoder: bitrate in kbit/s and sample rate in Hz, each an index into its list
            XmlNode xmlAudio = xmlRoot.SelectSingleNode("m_CmFile/m_CmAudio/vEncoders/*");
            if (xmlAudio != null)
            {
                string sBitrate = ListChoice(xmlAudio, "vBitrate");
                if (sBitrate != null)
                    sArguments += " -b:a " + sBitrate + "k";
                // "3" is mono, any other value stereo
                string sChannels = Value(xmlAudio, "eStereoMode/@dwUserChoice");
                if (sChannels != null)
                    sArguments += (sChannels == "3") ? " -ac 1" : " -ac 2";
                string sSamplerate = ListChoice(xmlAudio, "vSampletrate");
                if (sSamplerate != null)
                    sArguments += " -ar " + sSamplerate;
            }
            return sArguments;
        }

        static string Value(XmlNode xmlNode, string sPath)
        {
            XmlNode xmlValue = xmlNode.SelectSingleNode(sPath);
            return (xmlValue == null) ? null : xmlValue.Value;
        }

        // the entry of the "a;b;c;" list in vlValues that lUserChoice points at, or null
        static string ListChoice(XmlNode xmlEncoder, string sName)
        {
            string sValues = Value(xmlEncoder, sName + "/@vlValues");
            int iChoice;
            if (sValues == null || !Int32.TryParse(Value(xmlEncoder, sName + "/@lUserChoice"), out iChoice))
                return null;
            string[] vValues = sValues.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            return (iChoice >= 0 && iChoice < vValues.Length) ? vValues[iChoice] : null;
        }
    }
}
