using System;
using System.Windows.Forms;

namespace WindowMonitor
{
    /// <summary>
    /// aMask is the mouse-key mask of the click (MK_* flags, the message's wParam).
    /// </summary>
    public delegate void MouseDoubleClickHandler(int aMask);

    /// <summary>
    /// Hooks into the messages of an existing window. The window keeps its own handling; the
    /// monitor only listens and passes every message on.
    /// </summary>
    public class DeviceVolumeMonitor : NativeWindow
    {
        private const int WM_LBUTTONDBLCLK = 0x0203;

        public event MouseDoubleClickHandler MouseDoubleClick;

        public DeviceVolumeMonitor(IntPtr hWnd)
        {
            AssignHandle(hWnd);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONDBLCLK)
            {
                if (MouseDoubleClick != null)
                {
                    MouseDoubleClick(m.WParam.ToInt32());
                }
            }
            base.WndProc(ref m);
        }
    }
}
