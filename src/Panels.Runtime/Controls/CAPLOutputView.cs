using System;
using System.Drawing;
using System.Windows.Forms;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
    /// <summary>
    /// Shows the CAPL output of its name: written texts and colours. "Clear" in its context menu clears
    /// the common CAPL output buffer and every view of that name.
    /// </summary>
    public class CAPLOutputView : TextBox, IPanelControl, ICAPLOutputViewControl
    {
        private bool m_IsVisibleByLoad = true;
        private Color m_DefaultControlForeColor;
        private Color m_DefaultControlBackColor;
        private int m_BufferSize = int.MaxValue;
        private CAPLOutputBufferDelegate m_DeleteText;

        public CAPLOutputView()
        {
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Vertical;
            ContextMenu = new ContextMenu(new MenuItem[] { new MenuItem("Clear", ClearMenuItem_Click) });
            m_DefaultControlForeColor = ForeColor;
            m_DefaultControlBackColor = BackColor;
        }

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

        /// <summary>
        /// Keeps at most size characters; the oldest go.
        /// </summary>
        public void SetBufferSize(int size)
        {
            m_BufferSize = size;
        }

        public void SetCAPLOutputDelegates(CAPLOutputBufferDelegate deleteText)
        {
            m_DeleteText = deleteText;
        }

        /// <summary>
        /// Appends CAPL output; its "\n" starts a new line.
        /// </summary>
        public void AddText(string text)
        {
            AppendText(text.Replace("\n", Environment.NewLine));
            if (TextLength > m_BufferSize)
                Text = Text.Substring(TextLength - m_BufferSize);
        }

        public void DeleteText()
        {
            Clear();
        }

        public void SetDefaultColors()
        {
            ForeColor = m_DefaultControlForeColor;
            BackColor = m_DefaultControlBackColor;
        }

        private void ClearMenuItem_Click(object sender, EventArgs e)
        {
            if (m_DeleteText != null)
                m_DeleteText();
        }
    }
}
