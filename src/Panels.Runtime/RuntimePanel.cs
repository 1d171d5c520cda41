/*
 * Loads nothing itself but wires a panel's direct child controls to two shared services:
 * Initialize registers every child at PanelAccessService, registers each symbol configuration of
 * symbol-aware children at SymbolService, and subscribes to database disconnect and reconnect. A
 * disconnect drops the panel's symbol registrations and a reconnect rebuilds them from the
 * controls. Controls marked pending get a red frame painted on the panel. Dispose undoes the
 * subscriptions and both registrations. ErrorPanel is a red, auto-sized label showing a file name
 * above an error text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
    /// <summary>
    /// A panel loaded from a panel file. Its controls are registered at the panel access service and its
    /// symbol controls at the symbol service until the panel is disposed.
    /// </summary>
    public class RuntimePanel : UserControl, IPanel, IHostPanel
    {
        /// <summary>
        /// Empty means no name was set; Initialize then derives one from the file name.
        /// </summary>
        private string m_PanelName = "";
        private List<Control> m_PendingControls = new List<Control>();

        public string PanelName
        {
            get { return m_PanelName; }
            set { m_PanelName = value; }
        }

        public void Initialize(string fileName, ref IList<GeneralError> errors)
        {
            // A name set before Initialize is kept; otherwise "Panels\Engine.xvp" yields "Engine".
            if (m_PanelName == "")
                m_PanelName = Path.GetFileNameWithoutExtension(fileName);

            foreach (Control control in Controls)
            {
                PanelAccessService.Instance().RegisterControl(this, control as IPanelControl);
            }
            RegisterSymbols();
            SymbolService.Instance().DatabaseDisconnect += SymbolService_DatabaseDisconnect;
            SymbolService.Instance().DatabaseReconnect += SymbolService_DatabaseReconnect;
        }

        /// <summary>
        /// Marks a control as waiting for its sent value with a frame around it, or unmarks it.
        /// </summary>
        public void SetPendingState(ISymbolControl symbolControl, bool pending)
        {
            Control control = symbolControl as Control;
            if (control == null)
                return;
            // Removing first keeps each control in the list at most once, even if marked pending
            // twice; pending false leaves it removed.
            m_PendingControls.Remove(control);
            if (pending)
                m_PendingControls.Add(control);
            // Forces OnPaint so frames appear or vanish at once.
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (Control control in m_PendingControls)
            {
                Rectangle frame = control.Bounds;
                // Frames are drawn on the panel surface, which the child covers, so growing by 2
                // makes them visible: bounds (10,10,50,20) become (8,8,54,24).
                frame.Inflate(2, 2);
                e.Graphics.DrawRectangle(Pens.Red, frame);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The singleton services are touched only on explicit disposal, not from the finalizer
            // path.
            if (disposing)
            {
                SymbolService.Instance().DatabaseDisconnect -= SymbolService_DatabaseDisconnect;
                SymbolService.Instance().DatabaseReconnect -= SymbolService_DatabaseReconnect;
                PanelAccessService.Instance().UnregisterPanel(this);
                SymbolService.Instance().UnregisterPanel(this);
            }
            base.Dispose(disposing);
        }

        private void RegisterSymbols()
        {
            foreach (Control control in Controls)
            {
                ISymbolControl symbolControl = control as ISymbolControl;
                if (symbolControl == null)
                    continue;
                // One registration per configuration entry, so a control bound to several keys is
                // registered several times.
                foreach (KeyValuePair<string, SymbolConfiguration> pair in symbolControl.SymbolConfigurations)
                {
                    SymbolService.Instance().RegisterControl(this, symbolControl, pair.Key, pair.Value);
                }
            }
        }

        private void SymbolService_DatabaseDisconnect(object sender, EventArgs e)
        {
            // Removes every symbol registration of this panel; the reconnect handler rebuilds
            // them.
            SymbolService.Instance().UnregisterPanel(this);
        }

        private void SymbolService_DatabaseReconnect(object sender, EventArgs e)
        {
            RegisterSymbols();
        }
    }

    /// <summary>
    /// Shown in place of a panel that could not be loaded: the panel file's name and the error.
    /// </summary>
    public class ErrorPanel : Label
    {
        private string m_FileName = "";
        private string m_ErrorText = "";

        public ErrorPanel()
        {
            AutoSize = true;
            ForeColor = Color.Red;
        }

        public string FileName
        {
            get { return m_FileName; }
            // Both setters rebuild Text, so the label shows both values whichever is assigned
            // first.
            set { m_FileName = value; Text = m_FileName + Environment.NewLine + m_ErrorText; }
        }

        public string ErrorText
        {
            get { return m_ErrorText; }
            set { m_ErrorText = value; Text = m_FileName + Environment.NewLine + m_ErrorText; }
        }
    }
}
