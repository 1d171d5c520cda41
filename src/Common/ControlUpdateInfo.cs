/*
 * Holds what one host call asks of a panel control, as a set of optional values. Each value with
 * an Is...Set flag starts unset, and its setter stores the value and raises the flag, so a reader
 * applies only what was asked. The colours and DefaultColors carry no flag: an empty colour or
 * false counts as not asked. CAPL output commands go into UpdateHistory as PropertyUpdate entries,
 * in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Vector.CANalyzer.Panels.Common
{
    /// <summary>
    /// What a CAPL output property update does.
    /// </summary>
    public enum PropertyMode
    {
        AddText,
        DeleteText,
        BackColor,
        ForeColor,
        DefaultColors
    }

    /// <summary>
    /// One CAPL output command: write (text), cls, bgColor, foreColor or defaultColors.
    /// </summary>
    public class PropertyUpdate
    {
        private PropertyMode m_Mode;
        private string m_Text = "";
        /// <summary>
        /// Stays Color.Empty for a text update, because the text constructor never sets it.
        /// </summary>
        private Color m_Color = Color.Empty;

        /// <summary>
        /// A text-only update: the mode is always AddText and the colour stays Color.Empty.
        /// </summary>
        public PropertyUpdate(string text)
        {
            m_Mode = PropertyMode.AddText;
            m_Text = text;
        }

        /// <summary>
        /// The caller picks the mode, so any PropertyMode can come with a colour, and the text
        /// stays "".
        /// </summary>
        public PropertyUpdate(PropertyMode mode, Color color)
        {
            m_Mode = mode;
            m_Color = color;
        }

        public PropertyMode Mode
        {
            get { return m_Mode; }
        }

        public string Text
        {
            get { return m_Text; }
        }

        public Color Color
        {
            get { return m_Color; }
        }
    }

    /// <summary>
    /// What one call of the host asks of a control. Setting a value sets its Is...Set flag.
    /// </summary>
    public class ControlUpdateInfo
    {
        /// <summary>
        /// STOPWATCH_NONE is the enum's zero value, so ClockState reads STOPWATCH_NONE until a
        /// state is set.
        /// </summary>
        public enum ClockStates
        {
            STOPWATCH_NONE,
            STOPWATCH_START,
            STOPWATCH_STOP,
            STOPWATCH_RESET
        }

        /// <summary>
        /// Callers add entries through UpdateHistory. A list keeps their order, so a cls written
        /// between two writes still falls between them.
        /// </summary>
        private List<PropertyUpdate> m_UpdateHistory = new List<PropertyUpdate>();
        /// <summary>
        /// A list and not a dictionary, so one name can appear twice, and both entries stay in the
        /// order they were added.
        /// </summary>
        private List<Tuple<string, object>> m_GenericProperties = new List<Tuple<string, object>>();
        /// <summary>
        /// Every Is...Set flag starts false and has no setter of its own. Only the matching value's
        /// setter raises it, and nothing here lowers it again.
        /// </summary>
        private bool m_IsInvalidProperty;
        private string m_InvalidProperty = "";
        private bool m_IsImageFileSet;
        private string m_ImageFile = "";
        private bool m_IsMediaFileSet;
        private string m_MediaFile = "";
        private bool m_IsMediaStreamSet;
        private MediaStream m_MediaStream;
        private bool m_IsClockTimeSet;
        private int m_ClockTime;
        private bool m_IsClockStateSet;
        private ClockStates m_ClockState;
        private bool m_IsEnabledSet;
        private bool m_ControlEnabled;
        private bool m_IsVisibilitySet;
        private bool m_Visible;
        /// <summary>
        /// Color.Empty marks "not asked" here in place of a flag, so Color.Empty itself can never
        /// be asked for as a colour.
        /// </summary>
        private Color m_ForeColor = Color.Empty;
        private Color m_BackColor = Color.Empty;
        private bool m_DefaultColors;
        private bool m_IsMinMaxSet;
        /// <summary>
        /// Null until set; IsMinMaxSet tells a set value from this default.
        /// </summary>
        private Tuple<double, double> m_MinMax;

        /// <summary>
        /// The CAPL output commands, in their order.
        /// </summary>
        public IList<PropertyUpdate> UpdateHistory
        {
            get { return m_UpdateHistory; }
        }

        /// <summary>
        /// Property names with their values.
        /// </summary>
        public IList<Tuple<string, object>> GenericProperties
        {
            get { return m_GenericProperties; }
        }

        public bool IsInvalidProperty
        {
            get { return m_IsInvalidProperty; }
        }

        public string InvalidProperty
        {
            get { return m_InvalidProperty; }
            // Raises the flag whatever the value is, so even an empty name counts as set.
            set { m_InvalidProperty = value; m_IsInvalidProperty = true; }
        }

        public bool IsImageFileSet
        {
            get { return m_IsImageFileSet; }
        }

        public string ImageFile
        {
            get { return m_ImageFile; }
            set { m_ImageFile = value; m_IsImageFileSet = true; }
        }

        public bool IsMediaFileSet
        {
            get { return m_IsMediaFileSet; }
        }

        public string MediaFile
        {
            get { return m_MediaFile; }
            set { m_MediaFile = value; m_IsMediaFileSet = true; }
        }

        public bool IsMediaStreamSet
        {
            get { return m_IsMediaStreamSet; }
        }

        public MediaStream MediaStream
        {
            get { return m_MediaStream; }
            set { m_MediaStream = value; m_IsMediaStreamSet = true; }
        }

        public bool IsClockTimeSet
        {
            get { return m_IsClockTimeSet; }
        }

        /// <summary>
        /// The time to show, in seconds.
        /// </summary>
        public int ClockTime
        {
            get { return m_ClockTime; }
            // Plain seconds, stored without a range check; for example, 90 stands for one minute
            // and thirty seconds.
            set { m_ClockTime = value; m_IsClockTimeSet = true; }
        }

        public bool IsClockStateSet
        {
            get { return m_IsClockStateSet; }
        }

        public ClockStates ClockState
        {
            get { return m_ClockState; }
            set { m_ClockState = value; m_IsClockStateSet = true; }
        }

        public bool IsEnabledSet
        {
            get { return m_IsEnabledSet; }
        }

        public bool ControlEnabled
        {
            get { return m_ControlEnabled; }
            set { m_ControlEnabled = value; m_IsEnabledSet = true; }
        }

        public bool IsVisibilitySet
        {
            get { return m_IsVisibilitySet; }
        }

        public bool Visible
        {
            get { return m_Visible; }
            set { m_Visible = value; m_IsVisibilitySet = true; }
        }

        /// <summary>
        /// Color.Empty unless set.
        /// </summary>
        public Color ForeColor
        {
            get { return m_ForeColor; }
            // Unlike the flagged setters, this one raises no flag. Setting Color.Empty leaves the
            // colour reading as not asked.
            set { m_ForeColor = value; }
        }

        /// <summary>
        /// Color.Empty unless set.
        /// </summary>
        public Color BackColor
        {
            get { return m_BackColor; }
            set { m_BackColor = value; }
        }

        public bool DefaultColors
        {
            get { return m_DefaultColors; }
            set { m_DefaultColors = value; }
        }

        public bool IsMinMaxSet
        {
            get { return m_IsMinMaxSet; }
        }

        public Tuple<double, double> MinMax
        {
            get { return m_MinMax; }
            // The flag rises even when the tuple is null, so a reader of IsMinMaxSet must not
            // assume a non-null value.
            set { m_MinMax = value; m_IsMinMaxSet = true; }
        }
    }
}
