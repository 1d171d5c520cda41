using System.Collections.Generic;
using System.Drawing;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
    /// <summary>
    /// The mBuffer holds the string and the color setting infos "defaultColors();"
    /// "foreColor(color);" and "bgColor(color);". 
    /// Handling the background and foreground color properly is relatively smoothly
    /// supported by the mBuffer.
    /// </summary>
    internal class ControlCAPLOutputBuffer
    {
        /// <summary>
        /// This is needed to set the control's CAPL properties
        /// </summary>
        ICAPLOutputViewControl mCAPLOutputCtrl;

        /// <summary>
        /// The CAPL output buffer which is common for all controls. The data of this buffer are
        /// added one by one to the control's buffer.
        /// </summary>
        List<PropertyUpdate> mBuffer;

        /// <summary>
        /// Attaches the control and sets its buffer size to the maximum CAPL output buffer size.
        /// </summary>
        internal ControlCAPLOutputBuffer(ICAPLOutputViewControl caplOutput)
        {
            mCAPLOutputCtrl = caplOutput;
            // Same maximum that CAPLOutputBuffer trims its shared text against.
            this.mCAPLOutputCtrl.SetBufferSize(PanelAccessService.cCAPLOutputBufferMaxSize);
        }

        /// <summary>
        /// Control's buffer is initialized with the actual refernence to the CAPL output buffer delegate
        /// and a reference to the common buffer
        /// </summary>
        internal void Init(CAPLOutputBufferDelegate delCAPLOutputBuffer, List<PropertyUpdate> buffer)
        {
            // A reference to the shared list, not a copy. Entries added or trimmed by
            // CAPLOutputBuffer are seen on the next replay, and this class never changes the list
            // itself.
            mBuffer = buffer;
            this.mCAPLOutputCtrl.SetCAPLOutputDelegates(delCAPLOutputBuffer);
        }

        /// <summary>
        /// This is called when a new control is selected which supports CAPL output.
        /// The text having been added by Write, WriteEx or foreColor settings are 
        /// resored and displayed.
        /// </summary>
        internal void SetToCurrentBuffer()
        {
            // Replays entries in recorded order. Each color entry is applied before the text
            // written after it, so the control ends in the same color state as the controls that
            // received the output live.
            foreach (PropertyUpdate action in this.mBuffer)
            {
                switch (action.Mode)
                {
                    case PropertyMode.AddText:
                        AddText(action.Text);
                        break;
                    case PropertyMode.DeleteText:
                        DeleteText();
                        break;
                    case PropertyMode.BackColor:
                        SetBackColor(action.Color);
                        break;
                    case PropertyMode.ForeColor:
                        SetForeColor(action.Color);
                        break;
                    case PropertyMode.DefaultColors:
                        SetDefaultColors();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Adds string to the output buffer
        /// </summary>
        internal void AddText(string text)
        {
            this.mCAPLOutputCtrl.AddText(text);
        }

        /// <summary>
        /// Adds the CAPL command cls; to the buffer. The buffer is cleared.
        /// </summary>
        internal void DeleteText()
        {
            this.mCAPLOutputCtrl.DeleteText();
        }

        internal void SetBackColor(Color color)
        {
            this.mCAPLOutputCtrl.ControlBackColor = color;
        }

        internal void SetForeColor(Color color)
        {
            this.mCAPLOutputCtrl.ControlForeColor = color;
        }

        internal void SetDefaultColors()
        {
            this.mCAPLOutputCtrl.SetDefaultColors();
        }
    } // class ControlCAPLOutputBuffer
} // namespace Vector.CANalyzer.Panels.Runtime
