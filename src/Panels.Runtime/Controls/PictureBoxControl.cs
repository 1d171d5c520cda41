/*
 * A picture box whose ImageFile setter loads a new image and replaces the shown one; if loading
 * fails for any reason, the control shows nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
    /// <summary>
    /// Shows an image file; a file that can't be read leaves it empty.
    /// </summary>
    public class PictureBoxControl : PictureBox, IPanelControl, IImageControl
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

        public string ImageFile
        {
            set
            {
                Image image = null;
                try
                {
                    image = Image.FromFile(value);
                }
                catch (Exception)
                {
                }
                // The old image is disposed only after it has been replaced, so the control never
                // paints a disposed image.
                Image oldImage = Image;
                Image = image;
                if (oldImage != null)
                    oldImage.Dispose();
            }
        }
    }
}
