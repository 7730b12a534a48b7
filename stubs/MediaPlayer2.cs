// Stands in for the media player (namespace HDX4MediaPlayer2), a renderer that can't be had
// here: it keeps what it is told and draws nothing.
namespace HDX4MediaPlayer2
{
    public class HDX4MediaPlayer2Impl
    {
        public HDX4MediaPlayer2Impl(int hWnd)
        {
            iWindow = hWnd;
        }

        // what the player was told
        string sFile { get; set; }
        PlayState eState { get; set; }
        int iWindow { get; set; }
        int iWidth { get; set; }
        int iHeight { get; set; }
        int iVolume { get; set; }
        double dPosition { get; set; }
        bool bFullScreen { get; set; }

        public void Open(string sPath)
        {
            sFile = sPath;
            eState = PlayState.Stopped;
            dPosition = 0;
        }

        public void Play()
        {
            eState = PlayState.Playing;
        }

        public void Pause()
        {
            eState = PlayState.Paused;
        }

        public void Stop()
        {
            eState = PlayState.Stopped;
            dPosition = 0;
        }

        // 0 = in the window, 1 = full screen
        public void SwitchIntoFullScreen(int iMode, int hWnd)
        {
            bFullScreen = iMode == 1;
            iWindow = hWnd;
        }

        // nothing is decoded, so the length is unknown
        public void GetPlayDuration(out double dSeconds)
        {
            dSeconds = 0;
        }

        public void SetWindowSize(int iNewWidth, int iNewHeight)
        {
            iWidth = iNewWidth;
            iHeight = iNewHeight;
        }

        // -10000 (silent) .. 0 (full)
        public void SetVolume(int iValue)
        {
            iVolume = iValue;
        }

        public void SetPlayPosition(double dPos)
        {
            dPosition = dPos;
        }

        enum PlayState
        {
            Stopped,
            Playing,
            Paused
        }
    }
}
