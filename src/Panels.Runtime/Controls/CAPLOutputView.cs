using System;
using System.Windows.Forms;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
    /// <summary>
    /// Shows the CAPL output of its name: written texts and colours. "Clear" in its context menu clears
    /// the common CAPL output buffer and every view of that name.
    /// </summary>
    public class CAPLOutputView : PanelTextBox, ICAPLOutputViewControl
    {
        /// <summary>
        /// int.MaxValue keeps all text until SetBufferSize is called.
        /// </summary>
        private int m_BufferSize = int.MaxValue;
        private CAPLOutputBufferDelegate m_DeleteText;

        public CAPLOutputView()
        {
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Vertical;
            ContextMenu = new ContextMenu(new MenuItem[] { new MenuItem("Clear", ClearMenuItem_Click) });
        }

        /// <summary>
        /// Keeps at most size characters; the oldest go.
        /// </summary>
        public void SetBufferSize(int size)
        {
            // size must not be negative: AddText would then ask Substring to start past the end of
            // the text and throw.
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
            {
                // Size 10 with 14 characters keeps the last 10. Replacing Text moves the caret to
                // the start, so it is put back at the end to show the newest line.
                Text = Text.Substring(TextLength - m_BufferSize);
                Select(TextLength, 0);
                ScrollToCaret();
            }
        }

        public void DeleteText()
        {
            // Clears only this view; the common buffer is cleared through the delegate.
            Clear();
        }

        public void SetDefaultColors()
        {
            ForeColor = DefaultControlForeColor;
            BackColor = DefaultControlBackColor;
        }

        private void ClearMenuItem_Click(object sender, EventArgs e)
        {
            if (m_DeleteText != null)
                m_DeleteText();
        }
    }
}
