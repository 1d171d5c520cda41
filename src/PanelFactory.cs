using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using Vector.CANalyzer.Panels.Common;
using System;

namespace Vector.CANalyzer.Panels.Runtime
{
    /// <summary>
    /// Provides defaults for visibility and layout as well as capability informations as well as additional special behavior for some controls (ControlCAPLOutputBuffer).
    /// </summary>
    internal class ControlCapabilities
    {
        #region Fields
        private bool m_SupportsEnabled;
        private bool m_SupportsForeColor;
        private bool m_SupportsBackColor;
		private bool m_SupportsCAPLOutput;
        private bool m_DefaultVisibility;
        private Color m_DefaultForeColor = Color.Empty;
        private Color m_DefaultBackColor = Color.Empty;
        /// <summary>
        /// Stays null until InitCtrlCAPLOutputBuffer is called.
        /// </summary>
        internal ControlCAPLOutputBuffer m_CtrlCAPLOutputBuffer;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor, which initializes the <c>ControlCapabilities</c> instance.
        /// </summary>
        /// <param name="supportsEnabled">Some sort of default value, indicating whether objects invoked from this panel support enabling and disabling for their elements.</param>
        /// <param name="supportsForeColor">Some sort of default value, indicating whether objects can invoke setting the foreground color of their elements.</param>
        /// <param name="supportsBackColor">Some sort of default value, indicating whether objects can invoke setting the background color of their elements.</param>
        /// <param name="supportsCAPLOutput">If true an additional output buffer will be used.</param>
        /// <param name="defaultForeColor">Default foreground color for the element.</param>
        /// <param name="defaultBackColor">Default background color for the element.</param>
        /// <param name="defaultVisibility">Default visibility of a panel element.</param>
        public ControlCapabilities(bool supportsEnabled, bool supportsForeColor, bool supportsBackColor, bool supportsCAPLOutput,
                                   Color defaultForeColor, Color defaultBackColor, bool defaultVisibility)
        {
            m_SupportsEnabled = supportsEnabled;
            m_SupportsForeColor = supportsForeColor;
			m_SupportsBackColor = supportsBackColor;
			m_SupportsCAPLOutput = supportsCAPLOutput;
			m_DefaultForeColor = defaultForeColor;
			m_DefaultBackColor = defaultBackColor;
            m_DefaultVisibility = defaultVisibility;
        }
        #endregion

        #region Functions
        internal void InitCtrlCAPLOutputBuffer(ICAPLOutputViewControl caplOutput)
        {
            // Each call replaces any earlier buffer.
            m_CtrlCAPLOutputBuffer = new ControlCAPLOutputBuffer(caplOutput);
        }
        #endregion
        #region Properties
        public bool SupportsEnabled
        {
            get { return m_SupportsEnabled; }
        }
        public bool SupportsForeColor
        {
            get { return m_SupportsForeColor; }
        }
        public bool SupportsBackColor
        {
            get { return m_SupportsBackColor; }
        }
        public bool SupportsCAPLOutput
        {
            get { return m_SupportsCAPLOutput; }
        }
        public Color DefaultForeColor
        {
            get { return m_DefaultForeColor; }
        }
        public Color DefaultBackColor
        {
            get { return m_DefaultBackColor; }
        }
        public bool DefaultVisibility
        {
            get { return m_DefaultVisibility; }
        }
        #endregion
    }
    /// <summary>
    /// Factory class for panels.
    /// </summary>
    public class PanelFactory
    {
        /// <summary>
        /// Loads a panel from a file. If the panel could only partially be loaded the error list will be filled up with errors describing the problem.
        /// </summary>
        public static IPanel LoadPanel(string fileName, out IList<GeneralError> errors)
        {
            // Stays null when deserialization fails or throws before returning, so callers must
            // check for null as well as for errors.
            IPanel retVal = null;

            // The list is created before the try, so callers always get a non-null list, even when
            // loading throws. The 5 is only an initial capacity, not a limit.
            errors = new List<GeneralError>(5);

            // Deserialize
            try
            {
                // errors is passed by ref, so the serializer may replace the list; every later Add
                // goes to whatever list it leaves behind.
                retVal = PanelSerializer.Deserialize(fileName, ref errors);
                // A null result means no panel could be built, and errors should hold the reasons;
                // Initialize runs only on a real panel.
                if (retVal != null)
                {
                    retVal.Initialize(fileName, ref errors);
                }
            }
            catch (Exception ex)
            {
                // If Initialize throws after Deserialize succeeded, the deserialized panel is
                // still returned, with this error appended to the list.
                errors.Add(new PanelError(Severity.Error, string.Format("Panel Factory: An error occured while loading the panel ({0})!", ex.Message)));
            }

            return retVal;
        }

        /// <summary>
        /// Builds a placeholder control carrying the file name and error text; the file itself is
        /// not read.
        /// </summary>
        public static Control LoadErrorPanel(string fileName, string errorText)
        {
            ErrorPanel returnPanel = new ErrorPanel();
            returnPanel.FileName = fileName;
            returnPanel.ErrorText = errorText;

            return returnPanel;
        }
    }
}
