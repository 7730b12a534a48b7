// Stands in for the media player (namespace HDX4MediaPlayer2), a renderer that can't be had
// here: it takes every call and draws nothing.
namespace HDX4MediaPlayer2
{
    public class HDX4MediaPlayer2Impl
    {
        public HDX4MediaPlayer2Impl(int hWnd)
        {
        }

        public void Open(string sPath)
        {
        }

        public void Play()
        {
        }

        public void Pause()
        {
        }

        public void Stop()
        {
        }

        // 0 = in the window, 1 = full screen
        public void SwitchIntoFullScreen(int iMode, int hWnd)
        {
        }

        // nothing is decoded, so the length is unknown
        public void GetPlayDuration(out double dSeconds)
        {
            dSeconds = 0;
        }

        public void SetWindowSize(int iNewWidth, int iNewHeight)
        {
        }

        // -10000 (silent) .. 0 (full)
        public void SetVolume(int iValue)
        {
        }

        public void SetPlayPosition(double dPos)
        {
        }
    }
}
