using System.Windows.Forms;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
    /// <summary>
    /// Stand-in for a media player: playing media needs a renderer that these machines lack, so this
    /// control only shows which file or stream it was given to play.
    /// </summary>
    public class MediaPlayerControl : Label, IPanelControl, IMediaControl, IMediaStreamControl
    {
        private bool m_IsVisibleByLoad = true;

        public string ControlName
        {
            get { return Name; }
        }

        public bool IsVisibleByLoad
        {
            get { return m_IsVisibleByLoad; }
            set { m_IsVisibleByLoad = value; }
        }

        public void SetMediaFile(string mediaFile)
        {
            Text = "Media file: " + mediaFile;
        }

        public void SetMediaStream(MediaStream mediaStream)
        {
            Text = "Media stream: " + mediaStream.Address;
        }
    }
}
