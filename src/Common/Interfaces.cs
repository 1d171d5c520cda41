using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Vector.CANalyzer.Panels.Common
{
    /// <summary>
    /// A panel loaded from a panel file.
    /// </summary>
    public interface IPanel
    {
        /// <summary>
        /// Registers the panel's controls at the panel and symbol services after the panel was loaded from fileName.
        /// </summary>
        void Initialize(string fileName, ref IList<GeneralError> errors);

        /// <summary>
        /// Marks or unmarks a control whose sent value is not yet confirmed by a received one.
        /// </summary>
        void SetPendingState(ISymbolControl symbolControl, bool pending);
    }

    /// <summary>
    /// The name under which the host addresses a panel.
    /// </summary>
    public interface IHostPanel
    {
        string PanelName { get; }
    }

    /// <summary>
    /// A control of a panel, addressed by its name.
    /// </summary>
    public interface IPanelControl
    {
        string ControlName { get; }

        /// <summary>
        /// The visibility that the panel file gave the control.
        /// </summary>
        bool IsVisibleByLoad { get; }
    }

    /// <summary>
    /// A control whose properties are bound to symbols.
    /// </summary>
    public interface ISymbolControl
    {
        /// <summary>
        /// The symbol configurations by property name.
        /// </summary>
        IDictionary<string, SymbolConfiguration> SymbolConfigurations { get; }
        SymbolConfiguration GetSymbolConfiguration(string propertyName);
        bool NeedsUnit(string propertyName);
        Symbol GetRuntimeSymbol(SymbolConfiguration symbolConfiguration);
        void AddRuntimeSymbol(SymbolConfiguration symbolConfiguration, Symbol symbol);
        void RemoveRuntimeSymbol(SymbolConfiguration symbolConfiguration);

        /// <summary>
        /// Shows a received value of the symbol.
        /// </summary>
        void OnRxValue(Symbol symbol);
    }

    /// <summary>
    /// A control whose colours can be changed and set back to its defaults.
    /// </summary>
    public interface ISupportsDefaultProperties
    {
        Color ControlForeColor { get; set; }
        Color ControlBackColor { get; set; }
        Color DefaultControlForeColor { get; }
        Color DefaultControlBackColor { get; }
    }

    [Flags]
    public enum SupportedDefaultProperties
    {
        None = 0,
        BackColor = 1,
        ForeColor = 2
    }

    /// <summary>
    /// Called by a CAPL output view when the user clears it.
    /// </summary>
    public delegate void CAPLOutputBufferDelegate();

    /// <summary>
    /// A control that shows the CAPL output (write, cls, foreColor, bgColor, defaultColors).
    /// </summary>
    public interface ICAPLOutputViewControl : ISupportsDefaultProperties
    {
        void SetBufferSize(int size);
        void SetCAPLOutputDelegates(CAPLOutputBufferDelegate deleteText);
        void AddText(string text);
        void DeleteText();
        void SetDefaultColors();
    }

    /// <summary>
    /// A clock that shows a time or runs as a stopwatch.
    /// </summary>
    public interface IClockControl
    {
        void MeasurementStarted(int time);
        void MeasurementStopped(int time, ControlUpdateInfo.ClockStates state, TimeSpan addTime);
        void SetClockTime(int time, bool toSend);
        void StartStopWatch(DateTime startTime, TimeSpan addTime, bool toSend);
        void StopStopWatch(TimeSpan addTime, bool toSend);
        void ResetStopWatch();
    }

    public interface IImageControl
    {
        string ImageFile { set; }
    }

    public interface IMediaControl
    {
        void SetMediaFile(string mediaFile);
    }

    public interface IMediaStreamControl
    {
        void SetMediaStream(MediaStream mediaStream);
    }

    public interface IGenericPropertiesControl
    {
        void SetGenericProperty(string name, object value);
    }

    public interface IMinMaxControl
    {
        void SetMinMax(double min, double max);
    }

    /// <summary>
    /// What a media control is to play: the name or address of a stream.
    /// </summary>
    public class MediaStream
    {
        private string m_Address = "";

        public string Address
        {
            get { return m_Address; }
            set { m_Address = value; }
        }
    }

    public static class Constants
    {
        public static class ClockControl
        {
            public const int SecondsOfaDay = 86400;
        }
    }

    public static class Utility
    {
        /// <summary>
        /// Whether the host may enable and disable the control.
        /// </summary>
        public static bool CanControlBeEnabled(Control control)
        {
            return control != null;
        }

        /// <summary>
        /// The colours of the control that the host may change and set back to their defaults.
        /// </summary>
        public static SupportedDefaultProperties SupportedDefaultProperties(Control control)
        {
            if (control is ISupportsDefaultProperties)
                return Common.SupportedDefaultProperties.BackColor | Common.SupportedDefaultProperties.ForeColor;
            return Common.SupportedDefaultProperties.None;
        }
    }
}
