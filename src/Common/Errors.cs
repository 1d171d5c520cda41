namespace Vector.CANalyzer.Panels.Common
{
    /// <summary>
    /// How grave an error is: an error stops the loading of a panel, a warning only a part of it.
    /// </summary>
    public enum Severity
    {
        Error,
        Warning
    }

    /// <summary>
    /// An error with its severity and its message.
    /// </summary>
    public class GeneralError
    {
        private Severity m_Severity;
        private string m_Message;

        public GeneralError(Severity severity, string message)
        {
            m_Severity = severity;
            m_Message = message;
        }

        public Severity Severity
        {
            get { return m_Severity; }
        }

        public string Message
        {
            get { return m_Message; }
        }
    }

    /// <summary>
    /// An error that occurred while a panel was loaded.
    /// </summary>
    public class PanelError : GeneralError
    {
        public PanelError(Severity severity, string message)
            : base(severity, message)
        {
        }
    }
}
