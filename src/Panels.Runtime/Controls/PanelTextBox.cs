/*
 * Base text box for panel controls: it gives the host colour access through the TextBox's own
 * colours and keeps the panel file's colours apart as defaults.
 */
using System.Drawing;
using System.Windows.Forms;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
    /// <summary>
    /// A text box of a panel whose colours the host can change and set back to those of the panel file.
    /// </summary>
    public abstract class PanelTextBox : TextBox, IPanelControl, ISupportsDefaultProperties
    {
        /// <summary>
        /// IsVisibleByLoad and the default colours have public setters because the panel serializer
        /// stores the loaded visibility and colours through SetProperty, which skips read-only
        /// properties.
        /// </summary>
        private bool m_IsVisibleByLoad = true;
        private Color m_DefaultControlForeColor;
        private Color m_DefaultControlBackColor;

        public string ControlName
        {
            get { return Name; }
        }

        public bool IsVisibleByLoad
        {
            get { return m_IsVisibleByLoad; }
            set { m_IsVisibleByLoad = value; }
        }

        public Color ControlForeColor
        {
            get { return ForeColor; }
            set { ForeColor = value; }
        }

        public Color ControlBackColor
        {
            get { return BackColor; }
            set { BackColor = value; }
        }

        public Color DefaultControlForeColor
        {
            get { return m_DefaultControlForeColor; }
            set { m_DefaultControlForeColor = value; }
        }

        public Color DefaultControlBackColor
        {
            get { return m_DefaultControlBackColor; }
            set { m_DefaultControlBackColor = value; }
        }
    }
}
