/*
 * Keeps a runtime registry of panel controls and pushes property updates to them, remembering each
 * update so that controls registered later receive the same state. A lazily created service
 * receives register, unregister and update calls and forwards them to a tree of nested classes.
 * Panels are grouped by lower-cased panel name, and within a panel, controls are grouped by
 * lower-cased control name (or a symbol-derived name) into one shared state record per name. Each
 * state record remembers which properties have been set, applies them at once to its registered
 * controls and replays them when a new control joins. Measurement start and stop events from the
 * application reset or freeze this state, including stopwatch timing and the text output buffer,
 * and a static constructor reads a buffer size limit from INI files through Win32 profile
 * functions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
    /// <summary>
    /// Lazily created single instance (see Instance) that checks arguments and hands everything to
    /// the current PanelInfos tree. The measurement flag it keeps is passed into each new
    /// registration, so a control registered while a measurement runs learns that it has started.
    /// </summary>
    public class PanelAccessService : IPanelAccessService
    {
        /// <summary>
        /// Holds the instance returned by Instance; stays null until the first call.
        /// </summary>
        private static PanelAccessService m_PanelAccessService = null;
        /// <summary>
        /// Follows the application's measurement events and is read by RegisterControl, so a clock
        /// control registered mid-measurement is started immediately.
        /// </summary>
        private bool m_MeasurementIsRunning = false;
        /// <summary>
        /// Maximum size in bytes for the text output buffer. The initializer value (16 * 1024 =
        /// 16384) is replaced by the static constructor, which runs after static field
        /// initializers, with the value read from CAN.ini.
        /// </summary>
        internal static readonly int cCAPLOutputBufferMaxSize = 16 * 1024;

        /// <summary>
        /// Win32 profile API: copies the value of a key in an INI section into the supplied buffer,
        /// or lpDefault when the key or file is absent.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetPrivateProfileString(string lpAppName,
            string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize,
            string lpFileName);

        /// <summary>
        /// Win32 profile API: returns the integer value of an INI key, or nDefault when the key is
        /// not found.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetPrivateProfileInt(string lpAppName,
            string lpKeyName, int nDefault, string lpFileName);

        /// <summary>
        /// Root of the registry. Reset swaps in a new empty instance, and the event handlers and
        /// public methods reach whichever instance the field holds at the time of the call.
        /// </summary>
        private PanelInfos m_PanelInfos = new PanelInfos();

        #region Constructor, Finalizer, private methods

        /// <summary>
        /// Runs once per AppDomain before the type is first used, so the buffer limit is fixed for
        /// the life of the process and later edits to CAN.ini are not picked up.
        /// </summary>
        static PanelAccessService()
        {
            cCAPLOutputBufferMaxSize = InitFromCANini();
        }

        /// <summary>
        /// Subscribes to the application's measurement start and stop events. The handlers keep
        /// m_MeasurementIsRunning and the stored ControlInfo records in step with the measurement.
        /// </summary>
        private PanelAccessService()
        {
            // Get messages of the application service
            ServiceContainer.Instance().ApplicationEventsService.MeasurementStarted +=
                new EventHandler(ApplicationService_MeasurementStarted);
            // Initialize when measurement is stopped
            ServiceContainer.Instance().ApplicationEventsService.MeasurementStopped +=
                new EventHandler(ApplicationEventsService_MeasurementStopped);
        }

        // Handles the MeasurementStarted event which is raised by the Application service.
        private void ApplicationService_MeasurementStarted(object sender, EventArgs e)
        {
            // The flag is set before the registry is notified; InitMeasurementStarted then drops
            // the remembered properties, clock state and output buffers of each stored control
            // name.
            m_MeasurementIsRunning = true;
            m_PanelInfos.InitMeasurementStarted();
        }

        private void ApplicationEventsService_MeasurementStopped(object sender, EventArgs e)
        {
            // The flag is cleared first, then each stored control name folds any running stopwatch
            // time into its total and informs its clock controls.
            m_MeasurementIsRunning = false;
            m_PanelInfos.MeasurementStopped();
        }

        /// <summary>
        /// Reads a string through GetPrivateProfileString into a 500-character buffer, so longer
        /// values come back truncated. Any exception from the native call, such as a missing entry
        /// point, is swallowed and defaultValue is returned.
        /// </summary>
        internal static string GetSafePrivateProfileString(string sectionName, string keyName, string defaultValue, string fileName)
        {
            string retVal = defaultValue;
            try
            {
                StringBuilder sb = new StringBuilder(500);
                // The return value (the number of characters copied) is ignored. The builder's
                // content is the result, and the API fills it with defaultValue when the key is
                // missing.
                GetPrivateProfileString(sectionName, keyName, defaultValue, sb, (uint)sb.Capacity, fileName);

                retVal = sb.ToString();
            }
            catch (Exception)
            {
            }
            return retVal;
        }

        /// <summary>
        /// Integer counterpart of GetSafePrivateProfileString: the native uint result is cast to
        /// int, and on an exception defaultValue is returned unchanged.
        /// </summary>
        internal static int GetSafePrivateProfileInt(string sectionName, string keyName, int defaultValue, string fileName)
        {
            int retVal = defaultValue;
            try
            {
                retVal = (int)GetPrivateProfileInt(sectionName, keyName, defaultValue, fileName);
            }
            catch (Exception)
            {
            }
            return retVal;
        }

        /// <summary>
        /// Finds vcustom.ini one directory above the application base directory and reads its
        /// SettingsFolder entry. It then reads PANELS/CAPLOutputBufferMaxSize from CAN.ini in that
        /// folder; the value is in kilobytes, defaults to 16 and is capped at 1024, and the result
        /// is in bytes.
        /// </summary>
        private static int InitFromCANini()
        {
            // Example: a base directory of X:\A\Bin\ has an empty file name because of the
            // trailing separator, so the first GetDirectoryName yields X:\A\Bin and the second
            // yields X:\A. The INI path then becomes X:\A\vcustom.ini.
            string vCustomIniFileName = AppDomain.CurrentDomain.BaseDirectory;
            if (Path.GetFileName(vCustomIniFileName) == "")
                vCustomIniFileName = Path.GetDirectoryName(vCustomIniFileName);
            vCustomIniFileName = Path.GetDirectoryName(vCustomIniFileName);
            vCustomIniFileName = Path.Combine(vCustomIniFileName, "vcustom.ini");
            // When the key or vcustom.ini is missing, the base directory itself serves as the
            // settings folder.
            string settingsFolder = GetSafePrivateProfileString("UserSelection", "SettingsFolder", AppDomain.CurrentDomain.BaseDirectory, vCustomIniFileName);
            if (settingsFolder != "" && Path.GetFileName(settingsFolder) == "") // is it really a directory? if not assume the user only gave the directory and we need to add the filename.
                settingsFolder = Path.GetDirectoryName(settingsFolder);
            // If settingsFolder is empty, Path.Combine yields just CAN.ini with no folder.
            string CAN_iniFileName = Path.Combine(settingsFolder, "CAN.ini");

            // Worked example: a missing key gives 16, which is returned as 16 * 1024 = 16384
            // bytes. A stored 2048 is capped to 1024 and returned as 1048576 bytes.
            int readCAPLOutputBufferMaxSize = GetSafePrivateProfileInt("PANELS", "CAPLOutputBufferMaxSize", 16, CAN_iniFileName);
            if (readCAPLOutputBufferMaxSize > 1024) // The value shoud not be bigger than 1024 KByte
                readCAPLOutputBufferMaxSize = 1024;
            readCAPLOutputBufferMaxSize = readCAPLOutputBufferMaxSize * 1024; // Length in byte ist returned as needed
            return readCAPLOutputBufferMaxSize;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Gets the single instance of this service. 
        /// </summary>
        public static PanelAccessService Instance()
        {
            // Creation is lazy, so the constructor's event subscriptions happen on the first call,
            // and every later call returns the same object.
            if (m_PanelAccessService == null)
            {
                m_PanelAccessService = new PanelAccessService();
            }
            return m_PanelAccessService;
        }

        /// <summary>
        /// A null panel or control is ignored silently. The current measurement state is forwarded
        /// so that a clock control added during a measurement is started immediately.
        /// </summary>
        public void RegisterControl(IPanel panel, IPanelControl panelControl)
        {
            if (panel == null || panelControl == null)
                return;
            m_PanelInfos.AddPanelControl(panel, panelControl, m_MeasurementIsRunning);
        }
        /// <summary>
        /// Removes the control from its panel's list and from its name's ControlInfo. The
        /// remembered properties for that name stay, so a control registered later under the same
        /// name receives them again.
        /// </summary>
        public void UnregisterControl(IPanel panel, IPanelControl panelControl)
        {
            if (panel == null || panelControl == null)
                return;
            m_PanelInfos.RemovePanelControl(panel, panelControl);
        }

        /// <summary>
        /// Unregisters every control recorded for this panel object. Other panel objects with the
        /// same panel name keep their controls.
        /// </summary>
        public void UnregisterPanel(IPanel panel)
        {
            if (panel == null) return;
            m_PanelInfos.RemovePanel(panel);
        }

        /// <summary>
        /// Routes an update by panel and control name. An empty string for either name acts as a
        /// wildcard that reaches every stored panel or control. A name not yet registered gets an
        /// entry created, so the update waits for controls that register later.
        /// </summary>
        public void UpdateControlProperties(string panel, string control, ControlUpdateInfo updateInfo)
        {
            if (m_PanelInfos == null) return;
            if (panel == null || control == null) return;
            m_PanelInfos.UpdateControlProperties(panel, control, updateInfo);
        }

        /// <summary>
        /// Reset the panel service.
        /// </summary>
        public void Reset()
        {
            // Release memory for panel information without caring for order
            m_PanelInfos = new PanelInfos();
        }
        #endregion

        #region Classes for panel and controls information

        /// <summary>
        /// Maps lower-cased panel names to PanelInfo. Lower-casing before an ordinal lookup makes
        /// matching case-insensitive: panels named Main and MAIN share one entry, and so share
        /// remembered control state.
        /// </summary>
        private class PanelInfos
        {
            private Dictionary<string, PanelInfo> m_Panels = new Dictionary<string, PanelInfo>(10, StringComparer.Ordinal);
            public PanelInfos()
            {
            }

            /// <summary>
            /// Returns the entry for the name, creating it when the name is absent or its stored
            /// value is null, so callers never receive null. panelName must not be null, since
            /// ToLowerInvariant is called on it.
            /// </summary>
            private PanelInfo GetOrAddPanelInfo(string panelName)
            {
                PanelInfo panelInfo = null;
                string name = panelName.ToLowerInvariant();
                if (!m_Panels.TryGetValue(name, out panelInfo))
                {
                    panelInfo = new PanelInfo();
                    m_Panels.Add(name, panelInfo);
                }
                else if (panelInfo == null)
                {
                    panelInfo = new PanelInfo();
                    m_Panels[name] = panelInfo;
                }
                return panelInfo;
            }

            public void AddPanelControl(IPanel panel, IPanelControl panelControl, bool measurementIsRunning)
            {
                if (panel == null || panelControl == null)
                    return;

                // The panel must also implement IHostPanel; otherwise the cast throws
                // InvalidCastException.
                PanelInfo panelInfo = GetOrAddPanelInfo(((IHostPanel)panel).PanelName);
                panelInfo.AddPanelControl(panel, panelControl, measurementIsRunning);
            }

            public void RemovePanelControl(IPanel panel, IPanelControl panelControl)
            {
                if (panel == null || panelControl == null)
                    return;
                // Lookup only, with no creation: removing a control from an unknown panel name
                // does nothing.
                string name = ((IHostPanel)panel).PanelName.ToLowerInvariant();

                PanelInfo panelInfo = null;
                // A null entry in the map is treated the same as a missing one.
                if (m_Panels.TryGetValue(name, out panelInfo) && panelInfo != null)
                    panelInfo.RemovePanelControl(panel, panelControl);
            }

            public void RemovePanel(IPanel panel)
            {
                if (panel == null)
                    return;

                string name = ((IHostPanel)panel).PanelName.ToLowerInvariant();

                PanelInfo panelInfo = null;
                if (m_Panels.TryGetValue(name, out panelInfo) && panelInfo != null)
                    panelInfo.RemovePanel(panel);

            }

            /// <summary>
            /// An empty panel name broadcasts to every panel. Any other name goes through
            /// GetOrAddPanelInfo, so an update for a panel with no registered controls is stored
            /// and replayed once controls register.
            /// </summary>
            public void UpdateControlProperties(string panel, string control, ControlUpdateInfo updateInfo)
            {
                if (panel == "")
                {
                    foreach (KeyValuePair<string, PanelInfo> pair in m_Panels)
                    {
                        if (pair.Value != null)
                            pair.Value.UpdateControlProperties(control, updateInfo);
                    }
                }
                else
                {
                    PanelInfo panelInfo = GetOrAddPanelInfo(panel);
                    if (panelInfo != null)
                        panelInfo.UpdateControlProperties(control, updateInfo);
                }
            }

            /// <summary>
            /// Forwards measurement start to each stored panel and skips null entries.
            /// </summary>
            internal void InitMeasurementStarted()
            {
                foreach (KeyValuePair<string, PanelInfo> pair in m_Panels)
                {
                    if (pair.Value != null)
                        pair.Value.InitMeasurementStarted();
                }
            }

            /// <summary>
            /// Forwards measurement stop to each stored panel and skips null entries.
            /// </summary>
            internal void MeasurementStopped()
            {
                foreach (KeyValuePair<string, PanelInfo> pair in m_Panels)
                {
                    if (pair.Value != null)
                        pair.Value.MeasurementStopped();
                }
            }
        }

        /// <summary>
        /// Holds the controls of all panel objects that share one panel name. m_Panels records
        /// which controls each panel object registered, for removal. m_ControlNameToInfos holds one
        /// ControlInfo per lower-cased control name, shared by the controls with that name across
        /// those panel objects.
        /// </summary>
        private class PanelInfo
        {
            private Dictionary<IPanel, List<IPanelControl>> m_Panels = new Dictionary<IPanel, List<IPanelControl>>(10);
            private Dictionary<string, ControlInfo> m_ControlNameToInfos = new Dictionary<string, ControlInfo>(10, StringComparer.Ordinal);

            public PanelInfo()
            {
            }
            /// <summary>
            /// Finds or creates the ControlInfo for the name and, when control is non-null,
            /// registers the control there. MeasurementIsRunning is assigned before AddControl
            /// because AddControl reads it to decide whether to start a clock control.
            /// </summary>
            private ControlInfo GetOrAddControlInfo(string controlName, IPanelControl control, bool measurementIsRunning)
            {
                ControlInfo controlInfo = null;
                string name = controlName.ToLowerInvariant();
                if (!m_ControlNameToInfos.TryGetValue(name, out controlInfo))
                {
                    controlInfo = new ControlInfo();
                    m_ControlNameToInfos.Add(name, controlInfo);
                }
                else if (controlInfo == null)
                {
                    controlInfo = new ControlInfo();
                    m_ControlNameToInfos[name] = controlInfo;
                }
                controlInfo.MeasurementIsRunning = measurementIsRunning;

                if (control != null)
                    controlInfo.AddControl(control);

                return controlInfo;

            }

            /// <summary>
            /// Builds a fallback name from the Symbol configuration for a control with no
            /// ControlName: the symbol type prefix plus the symbol name. For example, a signal
            /// symbol named Speed gives Signal:Speed, stored lower-cased as signal:speed. Returns
            /// an empty string for non-symbol controls, a missing configuration or other symbol
            /// types.
            /// </summary>
            private string GetSymbolControlName(IPanelControl control)
            {
                ISymbolControl sControl = control as ISymbolControl;
                if (sControl != null)
                {
                    SymbolConfiguration sConfig = sControl.GetSymbolConfiguration("Symbol");
                    if (sConfig != null)
                    {
                        switch (sConfig.SymbolType)
                        {
                            case SymbolTypes.Signal:
                                return "Signal:" + sConfig.SymbolName;
                            case SymbolTypes.SystemVariable:
                                return "SysVar:" + sConfig.SymbolName;
                            case SymbolTypes.EnvironmentVariable:
                                return "EnvVar:" + sConfig.SymbolName;
                            case SymbolTypes.SystemVariableMember:
                                return "SysVarMember:" + sConfig.SymbolName;
                            case SymbolTypes.BusPort:
                                return "FunctionBusPort:" + sConfig.SymbolName;
                            default:
                                break;
                        }
                    }
                }
                return "";
            }

            /// <summary>
            /// Adds the control to its panel object's list and to the ControlInfo for its name.
            /// Registering the same control again for the same panel does nothing, so its
            /// properties are not replayed twice.
            /// </summary>
            public void AddPanelControl(IPanel panel, IPanelControl panelControl, bool measurementIsRunning)
            {
                if (panel == null || panelControl == null)
                    return;

                List<IPanelControl> panelControlList = null;
                if (!m_Panels.TryGetValue(panel, out panelControlList))
                {
                    panelControlList = new List<IPanelControl>(10);
                    m_Panels.Add(panel, panelControlList);
                }
                if (panelControlList != null && !panelControlList.Contains(panelControl))
                {
                    panelControlList.Add(panelControl);

                    string controlName = panelControl.ControlName;
                    // A control without its own name falls back to the symbol name. If that is
                    // also empty, the control shares the entry under the empty key.
                    if (controlName == "")
                        controlName = GetSymbolControlName(panelControl);

                    GetOrAddControlInfo(controlName, panelControl, measurementIsRunning);
                }
            }

            /// <summary>
            /// Resolves the name the same way as AddPanelControl, so the control is removed from
            /// the same ControlInfo it was added to. The ControlInfo itself stays in the map with
            /// its remembered state.
            /// </summary>
            public void RemovePanelControl(IPanel panel, IPanelControl panelControl)
            {
                if (panel == null || panelControl == null)
                    return;


                ControlInfo controlInfo = null;
                // ControlName must not be null here, because ToLowerInvariant is called on it.
                string name = panelControl.ControlName.ToLowerInvariant();
                if (name == "")
                    name = GetSymbolControlName(panelControl).ToLowerInvariant();

                if (m_ControlNameToInfos.TryGetValue(name, out controlInfo) && controlInfo != null)
                    controlInfo.RemoveControl(panelControl);

                List<IPanelControl> panelControlList = null;
                if (m_Panels.TryGetValue(panel, out panelControlList) && panelControlList != null)
                {
                    panelControlList.Remove(panelControl);
                    // The panel object's entry is dropped once its last control goes, so a later
                    // RemovePanel for it returns early.
                    if (panelControlList.Count == 0)
                        m_Panels.Remove(panel);
                }
            }

            public void RemovePanel(IPanel panel)
            {
                if (panel == null)
                    return;

                List<IPanelControl> panelControls = null;
                if (!m_Panels.TryGetValue(panel, out panelControls) || panelControls == null)
                    return;

                // Iterates a copy because RemovePanelControl removes items from panelControls.
                // Enumerating the live list while it changes would throw
                // InvalidOperationException.
                List<IPanelControl> panelControlsCopy =
                    new List<IPanelControl>(panelControls);

                foreach (IPanelControl panelControl in panelControlsCopy)
                {
                    RemovePanelControl(panel, panelControl);
                }
            }

            /// <summary>
            /// An empty control name updates every ControlInfo of this panel name. Otherwise the
            /// named entry is created if needed, so an update sent before the control registers is
            /// stored and later replayed by AddControl.
            /// </summary>
            public void UpdateControlProperties(string control, ControlUpdateInfo updateInfo)
            {
                if (control == "")
                {
                    foreach (KeyValuePair<string, ControlInfo> pair in m_ControlNameToInfos)
                    {
                        if (pair.Value != null)
                            pair.Value.Update(updateInfo);
                    }
                }
                else
                {
                    ControlInfo controlInfo = GetOrAddControlInfo(control, null, true);
                    if (controlInfo != null)
                        controlInfo.Update(updateInfo);
                }
            }
            /// <summary>
            /// Forwards measurement start to each stored ControlInfo, including names whose
            /// controls have all been unregistered.
            /// </summary>
            internal void InitMeasurementStarted()
            {
                foreach (KeyValuePair<string, ControlInfo> pair in m_ControlNameToInfos)
                {
                    if (pair.Value != null)
                        pair.Value.InitMeasurementStarted();
                }
            }
            /// <summary>
            /// Forwards measurement stop to each stored ControlInfo, skipping null entries.
            /// </summary>
            internal void MeasurementStopped()
            {
                foreach (KeyValuePair<string, ControlInfo> pair in m_ControlNameToInfos)
                {
                    if (pair.Value != null)
                        pair.Value.MeasurementStopped();
                }
            }
        }

        /// <summary>
        /// State record for one control name. It stores each property last set through Update
        /// together with an Is...Set flag, pushes the value to the registered controls and replays
        /// only the flagged properties to controls added later. It also owns optional stopwatch
        /// state (ClockInfos) and an optional text output buffer, both created on demand.
        /// </summary>
        private class ControlInfo
        {
            private bool m_IsBackColorSet = false;
            private bool m_IsForeColorSet = false;
            private bool m_IsEnableSet = false;
            private bool m_Enable = false;
            private bool m_IsVisibilitySet = false;
            private bool m_Visible = false;
            private bool m_IsMediaFileSet = false;
            private bool m_IsMediaStreamSet = false;
            private bool m_IsImageFileSet = false;
            private bool m_IsGenericPropertySet = false;
            private bool m_IsMinMaxSet = false;
            /// <summary>
            /// Set by PanelInfo before each AddControl; when it is true, a newly added clock
            /// control is told that the measurement has started.
            /// </summary>
            private bool m_MeasurementIsRunning = false;
            /// <summary>
            /// Null until a clock time or clock state update arrives, and cleared again at
            /// measurement start.
            /// </summary>
            private ClockInfos m_ClockInfos = null;
            /// <summary>
            /// Created only when an update history contains an AddText entry, and discarded at
            /// measurement start.
            /// </summary>
            private CAPLOutputBuffer m_CAPLOutputBuffer = null;

            /// <summary>
            /// The registered controls and their capabilities, computed once when each control is
            /// added. The broadcasts iterate this map, and RemoveControl deletes a control's entry.
            /// </summary>
            private Dictionary<IPanelControl, ControlCapabilities> m_ControlToCapabilities = new Dictionary<IPanelControl, ControlCapabilities>(10);
            private Color m_BackColor = Color.Empty;
            private Color m_ForeColor = Color.Empty;
            private string m_MediaFile = "";
            private MediaStream m_MediaStream = new MediaStream();
            private string m_ImageFile = "";
            /// <summary>
            /// Generic property names in the order they were last set, used to replay values in
            /// that order. The dictionary below holds the latest value for each name.
            /// </summary>
            private List<string> m_GenericPropertyList = new List<string>();
            private Dictionary<string, Tuple<string, object>> m_GenericPropertiesDict =
                new Dictionary<string, Tuple<string, object>>();
            private Tuple<double, double> m_MinMax = new Tuple<double, double>(0.0, 0.0);

            public ControlInfo()
            {
            }

            internal bool MeasurementIsRunning
            {
                get { return m_MeasurementIsRunning; }
                set { m_MeasurementIsRunning = value; }
            }

            /// <summary>
            /// Probes a control once for what it supports. Enabling needs a WinForms Control that
            /// Utility.CanControlBeEnabled accepts. Fore and back color need both the flag from
            /// Utility and the ISupportsDefaultProperties interface, and in that case the control's
            /// current colors are captured.
            /// </summary>
            private ControlCapabilities GetControlCapabilities(IPanelControl control)
            {
                if (control == null)
                    return null;
                bool enableSupported = false;
                bool forecolorSupported = false;
                bool backcolorSupported = false;
                Color controlForeColor = Color.Empty;
                Color controlBackColor = Color.Empty;

                Control winControl = control as Control;
                if (winControl != null && Utility.CanControlBeEnabled(winControl))
                    enableSupported = true;

                // props can be non-None while the colors stay unsupported, when the control does
                // not implement ISupportsDefaultProperties.
                SupportedDefaultProperties props = Utility.SupportedDefaultProperties(control as Control);
                if (props != SupportedDefaultProperties.None)
                {
                    ISupportsDefaultProperties supports = control as ISupportsDefaultProperties;
                    if (supports != null)
                    {
                        if ((props & SupportedDefaultProperties.BackColor) != 0)
                        {
                            backcolorSupported = true;
                            controlBackColor = supports.ControlBackColor;
                        }

                        if ((props & SupportedDefaultProperties.ForeColor) != 0)
                        {
                            forecolorSupported = true;
                            controlForeColor = supports.ControlForeColor;
                        }
                    }
                }

                // Output view controls differ from other controls only in the fourth constructor
                // argument, which is true here, and in the buffer initialization on the result.
                ICAPLOutputViewControl capl = control as ICAPLOutputViewControl;
                if (capl != null)
                {
                    ControlCapabilities retVal = new ControlCapabilities(enableSupported, forecolorSupported, backcolorSupported,
                        true, controlForeColor, controlBackColor, control.IsVisibleByLoad);
                    retVal.InitCtrlCAPLOutputBuffer(capl);
                    return retVal;
                }
                else
                {
                    return new ControlCapabilities(enableSupported, forecolorSupported, backcolorSupported,
                        false, controlForeColor, controlBackColor, control.IsVisibleByLoad);
                }
            }

            /// <summary>
            /// Sets the back color on one control only when the color is non-empty, the control
            /// supports back color and it is not an output view control. For output controls,
            /// SetCAPLOutputHistory puts the remembered colors into the output history.
            /// </summary>
            private void SetBackgroundColor(IPanelControl panelControl, Color color, ControlCapabilities capabilites)
            {
                if (capabilites == null)
                    return;
                if (color == Color.Empty)
                    return;
                if (!capabilites.SupportsBackColor)
                    return;

                if (capabilites.SupportsCAPLOutput)
                    return;

                ISupportsDefaultProperties supports = panelControl as ISupportsDefaultProperties;
                if (supports != null)
                {
                    supports.ControlBackColor = color;
                }
            }

            /// <summary>
            /// Same rules as SetBackgroundColor, applied to the fore color.
            /// </summary>
            private void SetForegroundColor(IPanelControl panelControl, Color color, ControlCapabilities capabilites)
            {
                if (capabilites == null)
                    return;
                if (color == Color.Empty)
                    return;
                if (!capabilites.SupportsForeColor)
                    return;

                if (capabilites.SupportsCAPLOutput)
                    return;

                ISupportsDefaultProperties supports = panelControl as ISupportsDefaultProperties;
                if (supports != null)
                {
                    supports.ControlForeColor = color;
                }
            }

            /// <summary>
            /// Restores each supported color to the control's own default value. The Empty and
            /// output-control checks used by the setters do not apply here.
            /// </summary>
            private void SetDefaultColors(IPanelControl panelControl, ControlCapabilities capabilites)
            {
                if (capabilites == null)
                    return;

                ISupportsDefaultProperties supports = panelControl as ISupportsDefaultProperties;
                if (supports != null)
                {
                    if (capabilites.SupportsForeColor)
                        supports.ControlForeColor = supports.DefaultControlForeColor;

                    if (capabilites.SupportsBackColor)
                        supports.ControlBackColor = supports.DefaultControlBackColor;
                }
            }

            /// <summary>
            /// Applies only to controls whose capabilities allow enabling, and a TabPage is left
            /// unchanged.
            /// </summary>
            private void EnableControl(IPanelControl panelControl, bool enable, ControlCapabilities capabilites)
            {
                if (capabilites == null)
                    return;
                if (!capabilites.SupportsEnabled)
                    return;

                Control control = panelControl as Control;
                if (control != null && !(control is TabPage))
                    control.Enabled = enable;
            }

            /// <summary>
            /// Unlike the color and enable setters, this makes no capability check: any WinForms
            /// Control except a TabPage is shown or hidden.
            /// </summary>
            private void SetVisibility(IPanelControl panelControl, bool visible)
            {
                Control control = panelControl as Control;
                if (control != null)
                {
                    if (!(control is TabPage))
                        control.Visible = visible;
                }
            }

            private void SetMediaFile(IPanelControl panelControl, string mediaFile)
            {
                IMediaControl mediaControl = panelControl as IMediaControl;
                if (mediaControl != null)
                {
                    mediaControl.SetMediaFile(mediaFile);
                }
            }

            private void SetMediaStream(IPanelControl panelControl, MediaStream mediaStream)
            {
                IMediaStreamControl mediaControl = panelControl as IMediaStreamControl;
                if (mediaControl != null)
                {
                    mediaControl.SetMediaStream(mediaStream);
                }
            }

            private void SetImageFile(IPanelControl panelControl, string imageFile)
            {
                IImageControl imageControl = panelControl as IImageControl;
                if (imageControl != null)
                {
                    imageControl.ImageFile = imageFile;
                }
            }

            private void SetGenericProperty(IPanelControl panelControl, Tuple<string, object> tuple)
            {
                if (tuple == null)
                    return;

                IGenericPropertiesControl genericControl = panelControl as IGenericPropertiesControl;
                if (genericControl == null)
                    return;

                genericControl.SetGenericProperty(tuple.Item1, tuple.Item2);
            }

            #region Clock Control Methods
            /// <summary>
            /// Starts a newly added clock control at the stored clock time, or at 0 when no clock
            /// record exists yet.
            /// </summary>
            private void SetMeasurement(IPanelControl panelControl)
            {
                IClockControl clockControl = panelControl as IClockControl;
                if (clockControl != null)
                {
                    if (m_ClockInfos != null)
                        clockControl.MeasurementStarted(m_ClockInfos.ClockTime);
                    else
                        clockControl.MeasurementStarted(0);
                }
            }

            /// <summary>
            /// Wraps the time by Constants.ClockControl.SecondsOfaDay before passing it on. If that
            /// constant is D, a time of D + 10 becomes 10, while a negative time keeps its sign
            /// because C# % follows the dividend. Only the value passed on is wrapped, not the
            /// stored ClockTime.
            /// </summary>
            private void SetClockTime(IPanelControl panelControl, int time, bool toSend)
            {
                IClockControl clockControl = panelControl as IClockControl;
                if (clockControl != null)
                {
                    time %= Constants.ClockControl.SecondsOfaDay;
                    clockControl.SetClockTime(time, toSend);
                }
            }

            /// <summary>
            /// Replays a stored stopwatch state to one control during AddControl, passing false for
            /// toSend where the broadcasts pass true. Start replays the stored start time and
            /// accumulated time, so a control added while the stopwatch runs continues from the
            /// same point.
            /// </summary>
            private void SetClockState(IPanelControl panelControl, ControlUpdateInfo.ClockStates state)
            {
                if (m_ClockInfos == null)
                    return;

                IClockControl clockControl = panelControl as IClockControl;

                if (clockControl != null)
                {
                    m_ClockInfos.ClockState = state;

                    switch (state)
                    {
                        case ControlUpdateInfo.ClockStates.STOPWATCH_START:
                            ClockControlStart(panelControl, m_ClockInfos.ClockStartTime, m_ClockInfos.ClockAddTime, false);
                            break;
                        case ControlUpdateInfo.ClockStates.STOPWATCH_STOP:
                            ClockControlStop(panelControl, m_ClockInfos.ClockAddTime, false);
                            break;
                        case ControlUpdateInfo.ClockStates.STOPWATCH_RESET:
                            ClockControlReset(panelControl);
                            break;
                        default:
                            break;
                    }
                }
            }

            /// <summary>
            /// The per-control helpers also write the state into m_ClockInfos, so they need it to
            /// be non-null; their callers check this first.
            /// </summary>
            private void ClockControlStart(IPanelControl panelControl, DateTime startTime, TimeSpan addTime, bool toSend)
            {
                IClockControl clockControl = panelControl as IClockControl;
                if (clockControl != null)
                {
                    m_ClockInfos.ClockState = ControlUpdateInfo.ClockStates.STOPWATCH_START;
                    clockControl.StartStopWatch(startTime, addTime, toSend);
                }
            }

            private void ClockControlStop(IPanelControl panelControl, TimeSpan addTime, bool toSend)
            {
                IClockControl clockControl = panelControl as IClockControl;
                if (clockControl != null)
                {
                    m_ClockInfos.ClockState = ControlUpdateInfo.ClockStates.STOPWATCH_STOP;
                    clockControl.StopStopWatch(addTime, toSend);
                }
            }

            private void ClockControlReset(IPanelControl panelControl)
            {
                IClockControl clockControl = panelControl as IClockControl;
                if (clockControl != null)
                {
                    m_ClockInfos.ClockState = ControlUpdateInfo.ClockStates.STOPWATCH_RESET;
                    clockControl.ResetStopWatch();
                }
            }

            /// <summary>
            /// minMax must be non-null; Update passes updateInfo.MinMax on as given.
            /// </summary>
            private void SetMinMax(IPanelControl panelControl, Tuple<double, double> minMax)
            {
                IMinMaxControl minMaxControl = panelControl as IMinMaxControl;
                if (minMaxControl != null)
                {
                    minMaxControl.SetMinMax(minMax.Item1, minMax.Item2);
                }
            }
            #endregion
            /// <summary>
            /// Registers a control and caches its capabilities, recomputing them if a null entry is
            /// found. It then replays stored state in a fixed order: measurement start, colors,
            /// enable, visibility, media file, media stream, image, generic properties in last-set
            /// order, clock time, clock state and min/max. Finally the output buffer, if one
            /// exists, is told the new control's capabilities.
            /// </summary>
            public void AddControl(IPanelControl control)
            {
                if (control == null)
                    return;

                ControlCapabilities capabilities = null;
                if (!m_ControlToCapabilities.TryGetValue(control, out capabilities))
                {
                    capabilities = GetControlCapabilities(control);
                    m_ControlToCapabilities.Add(control, capabilities);
                }
                else if (capabilities == null)
                {
                    capabilities = GetControlCapabilities(control);
                    m_ControlToCapabilities[control] = capabilities;
                }
                if (capabilities != null)
                {
                    if (m_MeasurementIsRunning)
                    {
                        SetMeasurement(control);
                    }

                    if (m_IsBackColorSet)
                        SetBackgroundColor(control, m_BackColor, capabilities);

                    if (m_IsForeColorSet)
                        SetForegroundColor(control, m_ForeColor, capabilities);

                    if (m_IsEnableSet)
                        EnableControl(control, m_Enable, capabilities);

                    if (m_IsVisibilitySet)
                        SetVisibility(control, m_Visible);

                    if (m_IsMediaFileSet)
                        SetMediaFile(control, m_MediaFile);

                    if (m_IsMediaStreamSet)
                        SetMediaStream(control, m_MediaStream);

                    if (m_IsImageFileSet)
                        SetImageFile(control, m_ImageFile);

                    if (m_IsGenericPropertySet)
                    {
                        foreach (string name in m_GenericPropertyList)
                        {
                            Tuple<string, object> tuple = null;
                            if (m_GenericPropertiesDict.TryGetValue(name, out tuple))
                            {
                                SetGenericProperty(control, tuple);
                            }
                        }
                    }

                    if (m_ClockInfos != null)
                    {
                        if (m_ClockInfos.IsClockTimeSet)
                        {
                            SetClockTime(control, m_ClockInfos.ClockTime, false);
                        }

                        if (m_ClockInfos.IsClockStateSet)
                        {
                            SetClockState(control, m_ClockInfos.ClockState);
                        }
                    }

                    if (m_IsMinMaxSet)
                    {
                        SetMinMax(control, m_MinMax);
                    }

                    if (m_CAPLOutputBuffer != null)
                        m_CAPLOutputBuffer.InitTextCtrlCapabilities(capabilities);
                }
            }

            /// <summary>
            /// Only forgets the control; the stored property values remain for controls added later
            /// under this name.
            /// </summary>
            public void RemoveControl(IPanelControl control)
            {
                if (control == null)
                    return;

                m_ControlToCapabilities.Remove(control);
            }

            /// <summary>
            /// For each tuple, marks generic properties as set, applies the value to each
            /// registered IGenericPropertiesControl and moves the name to the end of
            /// m_GenericPropertyList. Example: setting A, then B, then A again leaves the list as
            /// B, A, so replay applies A's latest value last.
            /// </summary>
            private void SetGenericProperties(List<Tuple<string, object>> genericProperties)
            {
                if (genericProperties == null)
                    return;
                foreach (Tuple<string, object> tuple in genericProperties)
                {
                    m_IsGenericPropertySet = true;
                    string foundName = m_GenericPropertyList.Find(x => (x == tuple.Item1));
                    if (foundName != null)
                    {
                        m_GenericPropertyList.Remove(foundName);
                    }
                    foreach (KeyValuePair<IPanelControl, ControlCapabilities> pair in m_ControlToCapabilities)
                    {
                        if (pair.Key is IGenericPropertiesControl)
                        {
                            (pair.Key as IGenericPropertiesControl).SetGenericProperty(tuple.Item1, tuple.Item2);
                        }
                    }
                    m_GenericPropertyList.Add(tuple.Item1);
                    m_GenericPropertiesDict[tuple.Item1] = tuple;
                }
            }

            #region Set control update into the m_variables and into the registered controls
            /// <summary>
            /// Each setter in this region records the value with its flag, so AddControl can replay
            /// it, and then pushes it to the registered controls. The per-control overloads apply
            /// the capability rules.
            /// </summary>
            private void SetBackgroundColor(Color color)
            {
                m_IsBackColorSet = true;
                m_BackColor = color;
                foreach (KeyValuePair<IPanelControl, ControlCapabilities> pair in m_ControlToCapabilities)
                {
                    SetBackgroundColor(pair.Key, color, pair.Value);
                }
            }

            private void SetForegroundColor(Color color)
            {
                m_IsForeColorSet = true;
                m_ForeColor = color;
                foreach (KeyValuePair<IPanelControl, ControlCapabilities> pair in m_ControlToCapabilities)
                {
                    SetForegroundColor(pair.Key, color, pair.Value);
                }
            }

            private void EnableControl(bool enable)
            {
                m_IsEnableSet = true;
                m_Enable = enable;
                foreach (KeyValuePair<IPanelControl, ControlCapabilities> pair in m_ControlToCapabilities)
                {
                    EnableControl(pair.Key, enable, pair.Value);
                }
            }

            private void SetVisibility(bool visible)
            {
                m_IsVisibilitySet = true;
                m_Visible = visible;
                foreach (KeyValuePair<IPanelControl, ControlCapabilities> pair in m_ControlToCapabilities)
                {
                    SetVisibility(pair.Key, visible);
                }
            }

            /// <summary>
            /// Clears the color flags so controls added later keep their own colors, then restores
            /// the default colors on the registered controls. The stored color values are kept but
            /// ignored while the flags are false.
            /// </summary>
            private void SetDefaultColors()
            {
                m_IsForeColorSet = false;
                m_IsBackColorSet = false;
                foreach (KeyValuePair<IPanelControl, ControlCapabilities> pair in m_ControlToCapabilities)
                {
                    SetDefaultColors(pair.Key, pair.Value);
                }
            }

            /// <summary>
            /// Clears the remembered colors, enable, visibility, image, media file, min/max and
            /// generic properties. It then returns the registered controls to default colors, to
            /// enabled, and to the visibility held in their capabilities' DefaultVisibility.
            /// </summary>
            private void ResetControl()
            {
                m_IsForeColorSet = false;
                m_ForeColor = Color.Empty;
                m_IsBackColorSet = false;
                m_BackColor = Color.Empty;
                m_IsEnableSet = false;
                m_Enable = true;
                m_IsVisibilitySet = false;
                m_Visible = true;
                m_IsImageFileSet = false;
                m_ImageFile = "";
                m_IsMediaFileSet = false;
                m_MediaFile = "";
                m_IsMinMaxSet = false;

                m_IsGenericPropertySet = false;
                m_GenericPropertyList.Clear();
                m_GenericPropertiesDict.Clear();
                foreach (KeyValuePair<IPanelControl, ControlCapabilities> pair in m_ControlToCapabilities)
                {
                    SetDefaultColors(pair.Key, pair.Value);
                    EnableControl(pair.Key, true, pair.Value);
                    if (pair.Value != null)
                        SetVisibility(pair.Key, pair.Value.DefaultVisibility);
                }
            }

            private void SetMediaFile(string mediaFile)
            {
                m_IsMediaFileSet = true;
                m_MediaFile = mediaFile;
                foreach (KeyValuePair<IPanelControl, ControlCapabilities> pair in m_ControlToCapabilities)
                {
                    SetMediaFile(pair.Key, mediaFile);
                }
            }

            private void SetMediaStream(MediaStream mediaStream)
            {
                m_IsMediaStreamSet = true;
                m_MediaStream = mediaStream;
                foreach (KeyValuePair<IPanelControl, ControlCapabilities> pair in m_ControlToCapabilities)
                {
                    SetMediaStream(pair.Key, m_MediaStream);
                }
            }

            private void SetImageFile(string imageFile)
            {
                m_IsImageFileSet = true;
                m_ImageFile = imageFile;
                foreach (KeyValuePair<IPanelControl, ControlCapabilities> pair in m_ControlToCapabilities)
                {
                    SetImageFile(pair.Key, imageFile);
                }
            }

            /// <summary>
            /// Creates the clock record on first use and stores the unwrapped time. Each registered
            /// clock control receives it wrapped to a day, with toSend true.
            /// </summary>
            private void SetClockTime(int time)
            {
                if (m_ClockInfos == null)
                    m_ClockInfos = new ClockInfos();
                m_ClockInfos.IsClockTimeSet = true;
                m_ClockInfos.ClockTime = time;
                foreach (KeyValuePair<IPanelControl, ControlCapabilities> pair in m_ControlToCapabilities)
                {
                    SetClockTime(pair.Key, time, true);
                }
            }

            private void SetClockState(ControlUpdateInfo.ClockStates state)
            {
                // The clock record is created on demand before the requested state is recorded.
                if (m_ClockInfos == null)
                    m_ClockInfos = new ClockInfos();

                m_ClockInfos.IsClockStateSet = true;
                m_ClockInfos.ClockState = state;
                switch (state)
                {

                    case ControlUpdateInfo.ClockStates.STOPWATCH_START:
                        ClockControlStart();
                        break;

                    case ControlUpdateInfo.ClockStates.STOPWATCH_STOP:
                        ClockControlStop();
                        break;

                    case ControlUpdateInfo.ClockStates.STOPWATCH_RESET:
                        ClockControlReset();
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Starts the stopwatch unless it is already running. It stamps DateTime.Now as the
            /// start and passes the time accumulated from earlier runs to each control, so a start
            /// after a stop resumes rather than restarts.
            /// </summary>
            private void ClockControlStart()
            {
                if (m_ClockInfos == null)
                    return;
                if (m_ClockInfos.ClockState == ControlUpdateInfo.ClockStates.STOPWATCH_START)
                    return;

                m_ClockInfos.IsClockStateSet = true;
                m_ClockInfos.ClockState = ControlUpdateInfo.ClockStates.STOPWATCH_START;
                m_ClockInfos.ClockStartTime = DateTime.Now;
                foreach (KeyValuePair<IPanelControl, ControlCapabilities> pair in m_ControlToCapabilities)
                {
                    ClockControlStart(pair.Key, m_ClockInfos.ClockStartTime, m_ClockInfos.ClockAddTime, true);
                }
            }

            /// <summary>
            /// Stops only a running stopwatch and folds this run into ClockAddTime. Example: with 3
            /// s already accumulated, a start at time t and a stop at t + 5 s leave ClockAddTime at
            /// 8 s, which each control then receives.
            /// </summary>
            private void ClockControlStop()
            {
                if (m_ClockInfos == null)
                    return;
                if (m_ClockInfos.ClockState != ControlUpdateInfo.ClockStates.STOPWATCH_START)
                    return;


                m_ClockInfos.IsClockStateSet = true;
                m_ClockInfos.ClockState = ControlUpdateInfo.ClockStates.STOPWATCH_STOP;
                m_ClockInfos.ClockStopTime = DateTime.Now;
                m_ClockInfos.ClockAddTime = m_ClockInfos.ClockStopTime - m_ClockInfos.ClockStartTime + m_ClockInfos.ClockAddTime;
                foreach (KeyValuePair<IPanelControl, ControlCapabilities> pair in m_ControlToCapabilities)
                {
                    ClockControlStop(pair.Key, m_ClockInfos.ClockAddTime, true);
                }
            }

            /// <summary>
            /// Reset is accepted only from the stopped state, so a running stopwatch has to be
            /// stopped first. It zeroes the accumulated time.
            /// </summary>
            private void ClockControlReset()
            {
                if (m_ClockInfos == null)
                    return;
                if (m_ClockInfos.ClockState != ControlUpdateInfo.ClockStates.STOPWATCH_STOP)
                    return;

                m_ClockInfos.IsClockStateSet = true;
                m_ClockInfos.ClockState = ControlUpdateInfo.ClockStates.STOPWATCH_RESET;
                m_ClockInfos.ClockAddTime = new TimeSpan(0);
                foreach (KeyValuePair<IPanelControl, ControlCapabilities> pair in m_ControlToCapabilities)
                {
                    ClockControlReset(pair.Key);
                }
            }

            private void SetMinMax(Tuple<double, double> minMax)
            {
                m_IsMinMaxSet = true;
                m_MinMax = minMax;
                foreach (KeyValuePair<IPanelControl, ControlCapabilities> pair in m_ControlToCapabilities)
                {
                    SetMinMax(pair.Key, minMax);
                }
            }
            /// <summary>
            /// Reports the invalid property name to the application's write window, but only when
            /// at least one control is registered under this name; updates for names with no
            /// controls produce no output.
            /// </summary>
            private void InvalidPropertyUsed(string invalidProperty)
            {
                if (m_ControlToCapabilities.Count > 0)
                {
                    IApplicationService appService = ServiceContainer.Instance().GetService(
                        typeof(IApplicationService)) as IApplicationService;
                    if (appService != null)
                    {
                        appService.OutputToWriteWindow(19,
                            1,
                            invalidProperty);
                    }
                }
            }

            /// <summary>
            /// Creates the output buffer lazily: with no buffer yet, a history without any AddText
            /// entry is dropped. A new buffer is first seeded with the remembered back and fore
            /// colors, so those entries come before the new history. After that, each history is
            /// appended.
            /// </summary>
            private void SetCAPLOutputHistory(List<PropertyUpdate> outputHistory)
            {
                if (m_CAPLOutputBuffer == null)
                {
                    bool needBuffer = false;
                    foreach (PropertyUpdate update in outputHistory)
                    {
                        if (update.Mode == PropertyMode.AddText)
                        {
                            needBuffer = true;
                            break;
                        }
                    }

                    if (!needBuffer)
                        return;

                    // The buffer is given the capabilities map, and AddControl later tells it
                    // about each new control through InitTextCtrlCapabilities.
                    m_CAPLOutputBuffer = new CAPLOutputBuffer(m_ControlToCapabilities);
                    {
                        List<PropertyUpdate> initialList = new List<PropertyUpdate>();

                        if (m_IsBackColorSet)
                        {
                            initialList.Add(new PropertyUpdate(PropertyMode.BackColor, m_BackColor));
                        }
                        if (m_IsForeColorSet)
                        {
                            initialList.Add(new PropertyUpdate(PropertyMode.ForeColor, m_ForeColor));
                        }
                        m_CAPLOutputBuffer.AddHistory(initialList);

                    }
                }
                m_CAPLOutputBuffer.AddHistory(outputHistory);

            }
            #endregion
            /// <summary>
            /// Applies one update in a fixed order: invalid-property report, output history, image,
            /// media file, media stream, clock time, clock state, enable, visibility, fore color,
            /// back color, default colors, generic properties and min/max. Because default colors
            /// come after the explicit colors, an update carrying both ends with default colors and
            /// cleared color flags. A non-empty ForeColor or BackColor counts as set.
            /// </summary>
            public void Update(ControlUpdateInfo updateInfo)
            {
                // UpdateHistory, and GenericProperties below, must actually be List instances, or
                // the casts throw InvalidCastException.
                List<PropertyUpdate> outputHistory = (List<PropertyUpdate>)updateInfo.UpdateHistory;

                if (updateInfo.IsInvalidProperty)
                {
                    InvalidPropertyUsed(updateInfo.InvalidProperty);
                }
                if (outputHistory.Count != 0)
                {
                    SetCAPLOutputHistory(outputHistory);
                }
                if (updateInfo.IsImageFileSet)
                {
                    SetImageFile(updateInfo.ImageFile);
                }
                if (updateInfo.IsMediaFileSet)
                {
                    SetMediaFile(updateInfo.MediaFile);
                }
                if (updateInfo.IsMediaStreamSet)
                {
                    SetMediaStream(updateInfo.MediaStream);
                }
                if (updateInfo.IsClockTimeSet)
                {
                    SetClockTime(updateInfo.ClockTime);
                }
                // Clock state requests go through guarded transitions: start from any state except
                // running, stop only from running, and reset only from stopped. Example: a
                // STOPWATCH_STOP request on a fresh record in STOPWATCH_NONE changes nothing
                // except IsClockStateSet.
                if (updateInfo.IsClockStateSet)
                {
                    if (m_ClockInfos == null)
                    {
                        m_ClockInfos = new ClockInfos();
                        m_ClockInfos.ClockState = ControlUpdateInfo.ClockStates.STOPWATCH_NONE;
                    }

                    m_ClockInfos.IsClockStateSet = true;
                    switch (updateInfo.ClockState)
                    {

                        case ControlUpdateInfo.ClockStates.STOPWATCH_START:
                            ClockControlStart();
                            break;

                        case ControlUpdateInfo.ClockStates.STOPWATCH_STOP:
                            ClockControlStop();
                            break;

                        case ControlUpdateInfo.ClockStates.STOPWATCH_RESET:
                            ClockControlReset();
                            break;
                        default:
                            break;
                    }
                }
                if (updateInfo.IsEnabledSet)
                {
                    EnableControl(updateInfo.ControlEnabled);
                }
                if (updateInfo.IsVisibilitySet)
                {
                    SetVisibility(updateInfo.Visible);
                }
                if (updateInfo.ForeColor != Color.Empty)
                {
                    SetForegroundColor(updateInfo.ForeColor);
                }
                if (updateInfo.BackColor != Color.Empty)
                {
                    SetBackgroundColor(updateInfo.BackColor);
                }
                if (updateInfo.DefaultColors)
                {
                    SetDefaultColors();
                }
                if (updateInfo.GenericProperties.Count > 0)
                {
                    SetGenericProperties((List<Tuple<string, object>>)updateInfo.GenericProperties);
                }

                if (updateInfo.IsMinMaxSet)
                {
                    SetMinMax(updateInfo.MinMax);
                }
            }

            /// <summary>
            /// On measurement start, discards the output buffer together with the colors it was
            /// seeded from, sets the clock controls back to zero and drops the clock record.
            /// ResetControl then clears the remembered display properties, so a new measurement
            /// begins from control defaults.
            /// </summary>
            internal void InitMeasurementStarted()
            {
                if (m_CAPLOutputBuffer != null)
                {
                    // Colors are cleared here only when a buffer existed; when there is none,
                    // ResetControl below clears them anyway.
                    m_BackColor = Color.Empty;
                    m_IsBackColorSet = false;
                    m_ForeColor = Color.Empty;
                    m_IsForeColorSet = false;
                    m_CAPLOutputBuffer.InitMeasurementStarted();
                    m_CAPLOutputBuffer = null;
                }
                if (m_ClockInfos != null)
                {
                    m_ClockInfos.MeasurementStarted(m_ControlToCapabilities);

                    m_ClockInfos = null;
                }
                ResetControl();
            }
            internal void MeasurementStopped()
            {
                // If the stopwatch is running, its elapsed time is folded into ClockAddTime as in
                // ClockControlStop, so the controls are told the total at the moment of stopping.
                // The record is kept, unlike at measurement start.
                if (m_ClockInfos != null)
                {
                    if (m_ClockInfos.ClockState == ControlUpdateInfo.ClockStates.STOPWATCH_START)
                    {
                        m_ClockInfos.ClockStopTime = DateTime.Now;
                        m_ClockInfos.ClockAddTime = m_ClockInfos.ClockStopTime - m_ClockInfos.ClockStartTime + m_ClockInfos.ClockAddTime;
                    }
                    m_ClockInfos.MeasurementStopped(m_ControlToCapabilities);
                }
            }
        }

        /// <summary>
        /// Stopwatch and clock-time record for one ControlInfo. ClockAddTime accumulates the
        /// duration of completed runs, and ClockStartTime and ClockStopTime bracket the current or
        /// last run.
        /// </summary>
        private class ClockInfos
        {
            private bool m_IsClockTimeSet = false;
            private int m_ClockTime = 0;
            private bool m_IsClockStateSet = false;
            private ControlUpdateInfo.ClockStates m_ClockState = ControlUpdateInfo.ClockStates.STOPWATCH_NONE;
            private DateTime m_ClockStartTime = new DateTime();
            private DateTime m_ClockStopTime = new DateTime();
            private TimeSpan m_ClockAddTime = new TimeSpan();

            public bool IsClockTimeSet
            {
                get { return m_IsClockTimeSet; }
                set { m_IsClockTimeSet = value; }
            }

            public int ClockTime
            {
                get { return m_ClockTime; }
                set { m_ClockTime = value; }
            }

            public bool IsClockStateSet
            {
                get { return m_IsClockStateSet; }
                set { m_IsClockStateSet = value; }
            }

            public ControlUpdateInfo.ClockStates ClockState
            {
                get { return m_ClockState; }
                set { m_ClockState = value; }
            }

            public DateTime ClockStartTime
            {
                get { return m_ClockStartTime; }
                set { m_ClockStartTime = value; }
            }

            public DateTime ClockStopTime
            {
                get { return m_ClockStopTime; }
                set { m_ClockStopTime = value; }
            }

            public TimeSpan ClockAddTime
            {
                get { return m_ClockAddTime; }
                set { m_ClockAddTime = value; }
            }

            /// <summary>
            /// Zeroes all the clock values, then starts each clock control among the given controls
            /// at time 0.
            /// </summary>
            internal void MeasurementStarted(Dictionary<IPanelControl, ControlCapabilities> controls)
            {
                ClockState = ControlUpdateInfo.ClockStates.STOPWATCH_NONE;
                ClockTime = 0;
                ClockStartTime = new DateTime(0);
                ClockStopTime = new DateTime(0);
                ClockAddTime = new TimeSpan(0);

                foreach (IPanelControl panelControl in controls.Keys)
                {
                    IClockControl clockControl = panelControl as IClockControl;
                    if (clockControl != null)
                    {
                        clockControl.MeasurementStarted(ClockTime);
                    }
                }
            }

            /// <summary>
            /// Passes the clock time, state and accumulated time to each clock control. It then
            /// turns a running state into stopped, so a later start resumes from ClockAddTime,
            /// which the caller has already brought up to date.
            /// </summary>
            internal void MeasurementStopped(Dictionary<IPanelControl, ControlCapabilities> controls)
            {
                foreach (IPanelControl panelControl in controls.Keys)
                {
                    IClockControl clockControl = panelControl as IClockControl;
                    if (clockControl != null)
                    {
                        clockControl.MeasurementStopped(ClockTime, ClockState, ClockAddTime);
                    }
                }
                // Only the displayed time will be needed as new start point.
                if (ClockState == ControlUpdateInfo.ClockStates.STOPWATCH_START)
                {
                    ClockState = ControlUpdateInfo.ClockStates.STOPWATCH_STOP;
                }
            }
        }

        #endregion
    }
}
