using System;
using System.Collections.Generic;
using System.Linq;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
    internal class CAPLOutputBuffer
    {
        Dictionary<IPanelControl, ControlCapabilities> m_Controls;

        /// <summary>
        /// CAPL Output Property Updates are saved in this CAPL output buffer.
        /// </summary>
        List<PropertyUpdate> mBuffer = new List<PropertyUpdate>();
        /// <summary>
        /// A BufferDescr contains the descritperion of the block's description. Blocks that have
        /// a common direction can be removed if necesaary.
        /// </summary>
        List<BufferDescription> mBufferDescr = new List<BufferDescription>();
        /// <summary>
        /// Length of the displayed CAPL output
        /// </summary>
        int mTextLength;

        /// <summary>
        /// The constructor attaches this common CAPL output buffer to all the existing controls 
        /// supproting CAPL output (with a control related CAPL output buffer). The CAPL output can 
        /// differ in the control, because the buffer size could be different.
        /// </summary>
        internal CAPLOutputBuffer(Dictionary<IPanelControl, ControlCapabilities> controls)
        {
            m_Controls = controls;
            foreach (ControlCapabilities caps in m_Controls.Values)
            {
                if (caps.SupportsCAPLOutput)
                {
                    // Every control gets the same list instance, not a copy, along with this
                    // buffer's DeleteText as its delegate.
                    caps.m_CtrlCAPLOutputBuffer.Init(DeleteText, mBuffer);
                }
            }
        }

        /// <summary>
        /// Attaches the CAPL output buffer to a new control. This causes to restore the CAPLOutput buffer. 
        /// When another control without a CAPLOutput buffer is selected, the former CAPLoutput buffer
        /// is detached and GC'ed.
        /// </summary>
        internal void InitTextCtrlCapabilities(ControlCapabilities ctrlCap)
        {
            if (ctrlCap != null && ctrlCap.m_CtrlCAPLOutputBuffer != null)
            {
                ctrlCap.m_CtrlCAPLOutputBuffer.Init(DeleteText, mBuffer);
                // Replays the whole shared buffer so the newly attached control shows the same
                // text and colors as the other controls.
                ctrlCap.m_CtrlCAPLOutputBuffer.SetToCurrentBuffer();
            }
        }

        /// <summary>
        /// When a new measurement beginns, the CAPL Output buffer is cleared.
        /// </summary>
        internal void InitMeasurementStarted()
        {
            mTextLength = 0;
            // Cleared in place because the controls hold this same list; assigning a new list
            // would leave them replaying stale entries.
            mBuffer.Clear();
            mBufferDescr.Clear();
        }

        /// <summary>
        /// This is called when a XCP is loaded and some propert updates are moved in the CAPL output buffer.
        /// </summary>
        internal void AddHistory(List<PropertyUpdate> outputHistory)
        {
            // Entries are applied in recorded order through the same paths as live output, so the
            // size limit and color bookkeeping also apply. Unknown modes are dropped.
            foreach (PropertyUpdate action in outputHistory)
            {
                switch (action.Mode)
                {
                    case PropertyMode.AddText:
                        AddText(action);
                        break;
                    case PropertyMode.DeleteText:
                        DeleteText();
                        break;
                    case PropertyMode.BackColor:
                        BackColor(action);
                        break;
                    case PropertyMode.ForeColor:
                        ForeColor(action);
                        break;
                    case PropertyMode.DefaultColors:
                        DefaultColors(action);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// "foreColor(color);" is added to the buffer. A new BufferDescription is added.
        /// </summary>
        /// <param name="update"></param>
        private void ForeColor(PropertyUpdate update)
        {
            mBuffer.Add(update);
            // Color blocks get an empty description (length 0, no paragraphs) only to keep
            // mBufferDescr index-aligned with mBuffer.
            mBufferDescr.Add(new BufferDescription());
            foreach (ControlCapabilities capabilities in m_Controls.Values)
            {
                if (capabilities.SupportsCAPLOutput)
                {
                    capabilities.m_CtrlCAPLOutputBuffer.SetForeColor(update.Color);
                }
            }
        }

        /// <summary>
        /// "defaultColors();" is added to the buffer. A new BufferDescription is added.
        /// </summary>
        /// <param name="update"></param>
        private void DefaultColors(PropertyUpdate update)
        {
            mBuffer.Add(update);
            mBufferDescr.Add(new BufferDescription());
            foreach (ControlCapabilities capabilities in m_Controls.Values)
            {
                if (capabilities.SupportsCAPLOutput)
                {
                    capabilities.m_CtrlCAPLOutputBuffer.SetDefaultColors();
                }
            }
        }

        /// <summary>
        /// "backColor(color);" is added to the buffer. A new BufferDescription is added.
        /// </summary>
        /// <param name="update"></param>
        private void BackColor(PropertyUpdate update)
        {
            mBuffer.Add(update);
            mBufferDescr.Add(new BufferDescription());
            foreach (ControlCapabilities capabilities in m_Controls.Values)
            {
                if (capabilities.SupportsCAPLOutput)
                {
                    capabilities.m_CtrlCAPLOutputBuffer.SetBackColor(update.Color);
                }
            }
        }

        /// <summary>
        /// "cls;": all existing blocks and BufferDescriptions are erased (the latest color
        /// changes are kept) and the text in the controls is deleted.
        /// </summary>
        void DeleteText()
        {
            // delete all blocks and BufferDescription:
            ClearBuffers(this.mBuffer.Count);
            // ClearBuffers above keeps the latest color entries, so a control attached after cls
            // still gets the current colors. Those entries carry no text, so the count is zero.
            mTextLength = 0;
            foreach (ControlCapabilities capabilities in m_Controls.Values)
            {
                if (capabilities.SupportsCAPLOutput)
                {
                    capabilities.m_CtrlCAPLOutputBuffer.DeleteText();
                }
            }
        }

        /// <summary>
        /// "write(string);" or "writeEx..." is added to the buffer. The max overall displayed text is checked.
        /// After adding the text in the buffer, a new BufferDescription is added.
        /// </summary>
        /// <param name="update"></param>
        void AddText(PropertyUpdate update)
        {
            // The limit is checked against the text held before this write, so the new text only
            // counts from the next write on.
            LimitBufferSize();
            this.mBuffer.Add(update);
            // update.Text must not be null. Its length is counted here and subtracted again only
            // when LimitBufferSize trims it.
            mTextLength += update.Text.Length;
            BufferDescription bufferDescr = GenerateBuffDescr(update.Text);
            this.mBufferDescr.Add(bufferDescr);
            foreach (ControlCapabilities capabilities in m_Controls.Values)
            {
                if (capabilities.SupportsCAPLOutput)
                {
                    capabilities.m_CtrlCAPLOutputBuffer.AddText(update.Text);
                }
            }
        }

        /// <summary>
        /// The max output text which is displayed is determined by the mBuffer.
        /// </summary>
        private void LimitBufferSize()
        {
            // Below the limit nothing is trimmed. At or above it, text is dropped from the oldest
            // end.
            if (this.mTextLength < PanelAccessService.cCAPLOutputBufferMaxSize)
            {
                return;
            }
            // erase the elements which exceed the mBufferSize
            int newLength = this.mTextLength;
            // Walks the blocks oldest first, subtracting each block's length until the rest fits.
            // Blocks without paragraphs (color blocks, text without a newline) are only ever
            // dropped whole.
            for (int i = 0; i < this.mBufferDescr.Count; i++)
            {
                newLength -= this.mBufferDescr[i].mLength;
                if (newLength < PanelAccessService.cCAPLOutputBufferMaxSize && this.mBufferDescr[i].mParagraphs.Count > 0)
                {
                    // keep at least some paragraphs of this buffer
                    newLength += this.mBufferDescr[i].mLength;
                    // The block that brings the total under the limit is added back and trimmed
                    // one paragraph at a time. Example: limit 10, total 14, oldest block
                    // "ab\ncd\n": dropping "ab\n" leaves 11, and dropping "cd\n" leaves 8.
                    List<int> paragraphs = this.mBufferDescr[i].mParagraphs;
                    for (int j = 0; j < paragraphs.Count; j++)
                    {
                        // paragraphs[j] minus the previous offset is the length of paragraph j;
                        // the first paragraph starts at offset 0.
                        newLength -= paragraphs[j] - (j > 0 ? paragraphs[j - 1] : 0);
                        if (newLength < PanelAccessService.cCAPLOutputBufferMaxSize)
                        {
                            this.mTextLength = newLength;
                            // When the text ended with a newline the cut falls at the block's end,
                            // so the whole block is removed instead of keeping an empty string.
                            if (paragraphs[j] == this.mBufferDescr[i].mLength)
                            {
                                // remove the complete buffer
                                ClearBuffers(i + 1);
                                return;
                            }
                            // update the mBuffer entry
                            this.mBuffer[i] = new PropertyUpdate(this.mBuffer[i].Text.Substring(paragraphs[j]));
                            int removedStringLength = paragraphs[j];
                            // remove all paragraphs up to j
                            paragraphs.RemoveRange(0, j);
                            for (int pIdx = 0; pIdx < paragraphs.Count; pIdx++)
                            {
                                // Offsets are rebased so they stay relative to the shortened text.
                                paragraphs[pIdx] -= removedStringLength;
                            }
                            // update the buffer size
                            this.mBufferDescr[i].mLength -= removedStringLength;
                            // remove the buffers 0..i-1
                            ClearBuffers(i);
                            return;
                        }
                    }
                }
            }
            // the complete mBuffer must be removed
            ClearBuffers(this.mBuffer.Count);
            // Reached when no block or paragraph cut brings the total under the limit. The color
            // entries ClearBuffers keeps carry no text.
            this.mTextLength = 0;
        }

        /// <summary>
        /// Describes one written string: its length and the offset after each '\n'. Text after the
        /// last newline gets no entry. "ab\ncd" gives length 5 and paragraphs [3]; an empty string
        /// gives length 0 and no paragraphs.
        /// </summary>
        private BufferDescription GenerateBuffDescr(string text)
        {
            BufferDescription bufferDescr = new BufferDescription();
            int newLineIdx = 0;
            int startSearchIdx = 0;
            bufferDescr.mLength = text.Length;
            while (startSearchIdx < text.Length && newLineIdx > -1)
            {
                // search the next \n in the text
                newLineIdx = text.IndexOf('\n', startSearchIdx);
                if (newLineIdx == -1)
                {
                    // no newline found
                    break;
                }
                // Searching resumes after the newline, and that offset is recorded as the start of
                // the next paragraph.
                startSearchIdx = newLineIdx + 1;
                bufferDescr.mParagraphs.Add(startSearchIdx);
            }
            return bufferDescr;
        }

        /// <summary>
        /// The first newStartBlock in the mBuffer are erased (erased bytes don't count to 
        /// the mBuffer size). The blocks for which there is a newer background or foreground
        /// color are kept for more safety when color changes are documentet in earlier
        /// block which are erased. Such blocks are kept solely to remember the color changes.
        /// </summary>
        /// <param name="newStartBlock">Index of the first new block</param>
        private void ClearBuffers(int newStartBlock)
        {
            // the blocks which must be erased in any way to keep the color changes registered
            List<PropertyUpdate> actions = new List<PropertyUpdate>();
            // Kept entries get empty descriptions so both lists stay index-aligned.
            List<BufferDescription> bufferDescriptions = new List<BufferDescription>();

            bool doDropCol = false;
            bool doDropBgCol = false;
            // search "color();", "bgColor();" or "defaultColors()" in all erased blocks and keep
            // the newest blocks at the current index (newStartBlock)
            for (int i = newStartBlock - 1; i >= 0 && (!doDropCol || !doDropBgCol); i--)
            {
                // Scans newest to oldest and stops once both colors are settled. A DefaultColors
                // entry settles both, so older color entries no longer matter.
                switch (this.mBuffer[i].Mode)
                {
                    case PropertyMode.BackColor:
                        if (!doDropBgCol)
                        {
                            // this so far is the newest change of the background color
                            doDropBgCol = true;
                            // Inserting at 0 keeps the kept entries in their original order. For
                            // example, DefaultColors followed by a newer ForeColor replays to the
                            // same final colors.
                            actions.Insert(0, this.mBuffer[i]);
                            bufferDescriptions.Insert(0, new BufferDescription());
                        }
                        break;
                    case PropertyMode.ForeColor:
                        if (!doDropCol)
                        {
                            // this so far is the newest change of the color
                            doDropCol = true;
                            actions.Insert(0, this.mBuffer[i]);
                            bufferDescriptions.Insert(0, new BufferDescription());
                        }
                        break;
                    case PropertyMode.DefaultColors:
                        // both colors are dropped when this state is reached
                        doDropBgCol = true;
                        doDropCol = true;
                        actions.Insert(0, this.mBuffer[i]);
                        bufferDescriptions.Insert(0, new BufferDescription());
                        break;
                    default:
                        break;
                }
            }
            // the old blocket must be removed first
            this.mBuffer.RemoveRange(0, newStartBlock);
            this.mBufferDescr.RemoveRange(0, newStartBlock);
            // and then the blocks which must be kept are added again at the beginning
            if (actions.Count > 0)
            {
                // Inserted only after the removal, because the kept entries came from the removed
                // range and inserting first would shift which blocks RemoveRange drops.
                this.mBuffer.InsertRange(0, actions);
                this.mBufferDescr.InsertRange(0, bufferDescriptions);
            }
        }

    } // class CAPLOutputBuffer
} //namespace Vector.CANalyzer.Panels.Runtime
