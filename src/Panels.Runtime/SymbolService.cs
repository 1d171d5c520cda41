/*
 * Keeps one shared registry linking panels, their symbol controls and the symbols those controls
 * show, and routes value changes between them. RegisterControl and the unregister methods keep
 * four two-way maps in step, plus a cache of symbols by key name. GetSymbol reuses a cached symbol
 * or subscribes a new one through the symbol IO set by Initialize. Received values arrive in
 * RxValuesChanged and are pushed to each control of the symbol. A control's own edit enters
 * through TxValueChanged, goes to the IO first and is then copied to the symbol's other controls.
 * For PSC, remote, environment and system symbols during a measurement, edits are compared with
 * the last received value instead, so controls can be flagged as pending on their panel until a
 * differing value arrives or the measurement stops.
 */
using System;
using System.Collections.Generic;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
    public class SymbolService : ISymbolService
    {
        #region fields

        /// <summary>
        /// Snapshot of the value last seen for one symbol, with one slot per data type; only the
        /// slot matching the symbol's current data type is read or written, so the other slots keep
        /// their defaults (0, null, or "" for the string slot).
        /// </summary>
        protected class LastReceivedValue
        {

            public LastReceivedValue()
            {
            }

            private double mLastReceivedDoubleValue;
            private long mLastReceivedLongValue;
            private string mLastReceivedStringValue = "";
            private byte[] mLastReceivedByteArrayValue;
            private int[] mLastReceivedLongArrayValue;
            private double[] mLastReceivedDoubleArrayValue;

            public double LastReceivedDoubleValue
            {
                get
                {
                    return mLastReceivedDoubleValue;
                }
                set
                {
                    mLastReceivedDoubleValue = value;
                }
            }
            public long LastReceivedLongValue
            {
                get
                {
                    return mLastReceivedLongValue;
                }
                set
                {
                    mLastReceivedLongValue = value;
                }
            }
            public string LastReceivedStringValue
            {
                get
                {
                    return mLastReceivedStringValue;
                }
                set
                {
                    mLastReceivedStringValue = value;
                }
            }
            public byte[] LastReceivedByteArrayValue
            {
                get
                {
                    return mLastReceivedByteArrayValue;
                }
                set
                {
                    mLastReceivedByteArrayValue = value;
                }
            }
            public double[] LastReceivedDoubleArrayValue
            {
                get
                {
                    return mLastReceivedDoubleArrayValue;
                }
                set
                {
                    mLastReceivedDoubleArrayValue = value;
                }
            }
            public int[] LastReceivedLongArrayValue
            {
                get
                {
                    return mLastReceivedLongArrayValue;
                }
                set
                {
                    mLastReceivedLongArrayValue = value;
                }
            }
        }

        /// <summary>
        /// Per-symbol bookkeeping for the pending mechanism: the last received value plus the
        /// controls whose edits are waiting on the next received value and the controls currently
        /// shown as pending.
        /// </summary>
        protected class PendingStateInformation
        {
            public PendingStateInformation()
            {
                mLastValue = new LastReceivedValue();
            }

            private LastReceivedValue mLastValue;
            /// <summary>
            /// Filled by TxValueChanged during a measurement: true when the control sent a value
            /// that differs from the last received value, false when it sent the same value.
            /// RxValuesChanged reads and clears it.
            /// </summary>
            private Dictionary<ISymbolControl, bool> mControlsToSetMark = new Dictionary<ISymbolControl, bool>(100);
            /// <summary>
            /// Used as a set (key and value are the same control) of controls that RxValuesChanged
            /// has marked pending; they are unmarked when a differing value is received or the
            /// measurement stops.
            /// </summary>
            private Dictionary<ISymbolControl, ISymbolControl> mControlsToRemoveMark = new Dictionary<ISymbolControl, ISymbolControl>(100);

            public LastReceivedValue LastReceivedValue
            {
                get
                {
                    return this.mLastValue;
                }
            }

            public Dictionary<ISymbolControl, bool> ControlsToSetMark
            {
                get
                {
                    return this.mControlsToSetMark;
                }
            }

            public Dictionary<ISymbolControl, ISymbolControl> ControlsToRemoveMark
            {
                get
                {
                    return this.mControlsToRemoveMark;
                }
            }
        }

        /// <summary>
        /// Lazily created by Instance(); the constructor is private, so all callers share this one
        /// object.
        /// </summary>
        private static SymbolService m_SymbolService;

        /// <summary>
        /// Stays null until Initialize is called; while null, symbols are created locally and no
        /// subscribing, unsubscribing, unit fetching or sending happens.
        /// </summary>
        private IApplicationSymbolIO m_CANoeSymbIO;
        private Dictionary<IPanel, List<ISymbolControl>> m_PanelToControlsMap;
        private Dictionary<ISymbolControl, IPanel> m_ControlToPanelMap;
        private Dictionary<Symbol, List<ISymbolControl>> m_SymbolToControlsMap;
        private Dictionary<ISymbolControl, List<Symbol>> m_ControlToSymbolsMap;
        /// <summary>
        /// Symbol cache keyed by SymbolConfiguration.KeyName with ordinal comparison, so two
        /// configurations with the same key share one Symbol object and its control list.
        /// </summary>
        private Dictionary<string, Symbol> m_Symbols;
        private Dictionary<Symbol, PendingStateInformation> m_SymbolsToPendingStates;
        /// <summary>
        /// Set only while UpdateControls is pushing this symbol to controls, so that a control
        /// reacting to OnRxValue by calling TxValueChanged for the same symbol is ignored instead
        /// of echoing the value back.
        /// </summary>
        private Symbol m_RxUpdateSymbol;
        /// <summary>
        /// Toggled by the measurement start and stop events; decides in TxValueChanged whether
        /// edits of the pending-type symbols are tracked or copied straight to the other controls.
        /// </summary>
        private Boolean m_MeasurementStarted;


        #endregion

        #region public functions

        /// <summary>
        /// Links the control to its panel and, when a symbol can be resolved, to that symbol in
        /// both directions; each list only gets an entry once, so repeated calls with the same
        /// arguments change nothing.
        /// </summary>
        public void RegisterControl(IPanel panel, ISymbolControl symbolControl, string propertyName, SymbolConfiguration symbolConfiguration)
        {
            if (panel == null || symbolControl == null)
            {
                return;
            }
            List<ISymbolControl> controlsOfPanel = null;
            if (m_PanelToControlsMap.TryGetValue(panel, out controlsOfPanel) == false)
            {
                controlsOfPanel = new List<ISymbolControl>(50);
                m_PanelToControlsMap.Add(panel, controlsOfPanel);
            }

            if (controlsOfPanel.Contains(symbolControl) == false)
            {
                controlsOfPanel.Add(symbolControl);
            }

            if (m_ControlToPanelMap.ContainsKey(symbolControl) == false)
            {
                m_ControlToPanelMap.Add(symbolControl, panel);
            }

            // An empty or null property name falls back to "Symbol" before asking the control
            // whether it needs a unit for that property.
            if (string.IsNullOrEmpty(propertyName))
            {
                // default property name
                propertyName = "Symbol";
            }

            Symbol symbol = null;
            if (symbolConfiguration != null)
            {
                // Looks up or subscribes the symbol; a failed lookup yields null, and in that case
                // only the panel links are recorded.
                symbol = GetSymbol(symbolConfiguration, symbolControl.NeedsUnit(propertyName));
            }

            if (symbol != null)
            {
                List<ISymbolControl> controls = null;
                // ----------------------------- Registrierung Panel & Symbol ---------------
                if (m_SymbolToControlsMap.TryGetValue(symbol, out controls) == false)
                {
                    controls = new List<ISymbolControl>(50);
                    m_SymbolToControlsMap.Add(symbol, controls);
                }
                if (controls.Contains(symbolControl) == false)
                {
                    controls.Add(symbolControl);
                }
                // ----------------------------- Registrierung Panel & Symbol ENDE ---------------


                // ----------------------------- Registrierung Panel & Controls ---------------
                List<Symbol> symbolsOfControls = null;
                if (m_ControlToSymbolsMap.TryGetValue(symbolControl, out symbolsOfControls) == false)
                {
                    symbolsOfControls = new List<Symbol>(50);
                    m_ControlToSymbolsMap.Add(symbolControl, symbolsOfControls);
                }
                if (symbolsOfControls.Contains(symbol) == false)
                {
                    symbolsOfControls.Add(symbol);
                } // ----------------------------- Registierung Panel & Controls ENDE ---------------
            }

            // The control receives a runtime symbol for this configuration only once; if the
            // lookup failed, the stored runtime symbol is null.
            if (symbolControl.GetRuntimeSymbol(symbolConfiguration) == null)
            {
                symbolControl.AddRuntimeSymbol(symbolConfiguration, symbol);
            }

            // Only these symbol types take part in pending tracking; their state is created here
            // so RxValuesChanged and TxValueChanged have a baseline to compare against.
            if (symbol != null &&
                (symbol.SymbolType == SymbolTypes.PSC ||
                symbol.SymbolType == SymbolTypes.RemoteVar ||
                symbol.SymbolType == SymbolTypes.EnvironmentVariable ||
                symbol.SymbolType == SymbolTypes.SystemVariable ||
                symbol.SymbolType == SymbolTypes.EnvironmentArray))
            {
                // Create a new PendingStateInformation
                PendingStateInformation info = null;
                if (m_SymbolsToPendingStates.TryGetValue(symbol, out info) == false)
                {
                    info = new PendingStateInformation();
                    m_SymbolsToPendingStates.Add(symbol, info);
                }

                // Remote variables are compared on their physical value, all other tracked types
                // on their raw value; RxValuesChanged uses the same choice, so baseline and later
                // values stay comparable.
                if (symbol.SymbolType == SymbolTypes.RemoteVar)
                {
                    SetLastReceivedValue(info.LastReceivedValue, symbol.PhysValue);
                }
                else
                {
                    SetLastReceivedValue(info.LastReceivedValue, symbol.RawValue);
                }
            }
        }

        /// <summary>
        /// Removes one symbol from a control and undoes RegisterControl in stages. When the control
        /// has no symbols left, its panel links are dropped. When the symbol has no controls left,
        /// it leaves the cache and the pending state and is unsubscribed from the IO. The control's
        /// runtime symbol for the configuration is removed in every case past the null check.
        /// </summary>
        public void UnregisterSymbolFromControl(IPanel panel, ISymbolControl symbolControl, SymbolConfiguration symbolConfiguration)
        {
            if (panel == null || symbolControl == null)
            {
                return;
            }

            Symbol symbol = null;
            if (symbolConfiguration != null)
            {
                // Passing false for the unit flag means a cached symbol is returned unchanged,
                // apart from the update type adjustment for on-receive configurations.
                symbol = GetSymbol(symbolConfiguration, false);
            }

            if (symbol != null)
            {
                List<Symbol> symbolsOfControls = null;
                if (this.m_ControlToSymbolsMap.TryGetValue(symbolControl, out symbolsOfControls))
                {
                    if (symbolsOfControls.Contains(symbol))
                    {
                        symbolsOfControls.Remove(symbol);
                    }
                    // Checked even when the symbol was not in the list, so a control whose list
                    // was already empty is also detached from its panel here.
                    if (symbolsOfControls.Count == 0)
                    {
                        this.m_ControlToSymbolsMap.Remove(symbolControl);
                        UnregisterControl(panel, symbolControl, symbolConfiguration);
                    }
                }

                List<ISymbolControl> controls = null;
                if (this.m_SymbolToControlsMap.TryGetValue(symbol, out controls))
                {
                    if (controls != null)
                    {
                        controls.Remove(symbolControl);

                        // Last control gone: all references to the symbol are dropped, so a later
                        // RegisterControl with the same key name subscribes a fresh Symbol.
                        if (controls.Count == 0)
                        {
                            this.m_SymbolToControlsMap.Remove(symbol);
                            this.m_SymbolsToPendingStates.Remove(symbol);
                            this.m_Symbols.Remove(symbol.KeyName);
                            if (m_CANoeSymbIO != null)
                            {
                                m_CANoeSymbIO.UnsubscribeSymbol(symbol);
                            }
                        }
                    }
                }
            }

            symbolControl.RemoveRuntimeSymbol(symbolConfiguration);
        }

        /// <summary>
        /// Detaches the control from its panel in both maps and drops the panel entry once its last
        /// control is gone; its symbol links are left to the caller.
        /// </summary>
        private void UnregisterControl(IPanel panel, ISymbolControl symbolControl, SymbolConfiguration symbolConfiguration)
        {
            if (panel == null || symbolControl == null)
            {
                return;
            }

            List<ISymbolControl> controlsOfPanel = null;
            if (this.m_PanelToControlsMap.TryGetValue(panel, out controlsOfPanel))
            {
                controlsOfPanel.Remove(symbolControl);

                if (controlsOfPanel.Count == 0)
                {
                    this.m_PanelToControlsMap.Remove(panel);
                }
            }

            this.m_ControlToPanelMap.Remove(symbolControl);
        }

        /// <summary>
        /// Unregisters every symbol configuration of every control on the panel; once the last
        /// control loses its last symbol, the panel entry disappears through UnregisterControl.
        /// </summary>
        public void UnregisterPanel(IPanel panel)
        {
            if (panel == null)
            {
                return;
            }

            List<ISymbolControl> controls = null;
            if (m_PanelToControlsMap.TryGetValue(panel, out controls) == false)
            {
                return;
            }

            if (controls.Count == 0)
            {
                this.m_PanelToControlsMap.Remove(panel);
                return;
            }

            // Iterates over a copy because UnregisterSymbolFromControl removes controls from the
            // panel's list while the loop runs.
            List<ISymbolControl> controlsToRemove = new List<ISymbolControl>(controls);

            foreach (ISymbolControl symbolControl in controlsToRemove)
            {
                foreach (SymbolConfiguration symbolConfiguration in symbolControl.SymbolConfigurations.Values)
                {
                    UnregisterSymbolFromControl(panel, symbolControl, symbolConfiguration);
                }
            }

        }
        #endregion

        #region private functions

        /// <summary>
        /// Resolves a configuration to a Symbol: a cache hit is reused and possibly adjusted, a
        /// miss is subscribed through the IO (or built locally without one) and then cached. Any
        /// exception is swallowed and whatever was assigned so far is returned, which may be null
        /// or the cached symbol.
        /// </summary>
        private Symbol GetSymbol(SymbolConfiguration symbolConfiguration, bool needsUnit)
        {
            if (symbolConfiguration == null)
            {
                return null;
            }
            
            Symbol symbol = null;
            try
            {
                Symbol foundSymbol = null;
                if (this.m_Symbols.TryGetValue(symbolConfiguration.KeyName, out foundSymbol))
                {
                    symbol = foundSymbol;

                    // Only switches an existing symbol to on-receive updates, never back, and only
                    // when an IO is present.
                    if ((m_CANoeSymbIO != null) && symbolConfiguration.UpdateType == UpdateType.OnReceive)
                    {
                        // if this is handled by SubscribeSymbol sometimes events are missing, because a new object is created inside SubscribeSymbol
                        // but the old one will be returned instead...
                        if (symbol.UpdateType != symbolConfiguration.UpdateType)
                        {
                            symbol.UpdateType = symbolConfiguration.UpdateType;
                        }
                    }

                    // A unit request only turns NeedsUnit on; a caller passing false never clears
                    // a unit another control asked for.
                    if (needsUnit)
                    {
                        if (symbol.UnitData.NeedsUnit != needsUnit)
                        {
                            symbol.UnitData.NeedsUnit = needsUnit;

                            // if in simulation, the unit is already fetched, when the symbol was defined with "needsUnit=true". Otherwise no unit is fetched at all, because it is by default not needed in normal operation.
                            if (m_CANoeSymbIO != null)
                            {
                                m_CANoeSymbIO.GetUnit(symbol);
                            }
                        }
                    }
                }
                else
                {
                    if (m_CANoeSymbIO != null)
                    {
                        symbol = m_CANoeSymbIO.SubscribeSymbol(symbolConfiguration, needsUnit);
                    }
                    else
                    {
                        symbol = new Symbol(symbolConfiguration);
                    }
                    // A null result from SubscribeSymbol is not cached, so the next registration
                    // with the same key tries again.
                    if (symbol != null)
                    {
                        this.m_Symbols[symbolConfiguration.KeyName] = symbol;
                    }
                }
            }
            catch (Exception)
            {
            }

            return symbol;
        }

        /// <summary>
        /// Pushes the symbol's value to all its registered controls except symbolControl, which is
        /// the control that caused the change; passing null updates every control.
        /// </summary>
        private void UpdateControls(Symbol symbol, ISymbolControl symbolControl)
        {
            if (symbol == null)
            {
                return;
            }

            // Set before the loop so any TxValueChanged raised by a control's OnRxValue for this
            // symbol returns early.
            m_RxUpdateSymbol = symbol;
            List<ISymbolControl> controls;
            if (this.m_SymbolToControlsMap.TryGetValue(symbol, out controls) == false || controls == null)
            {
                return;
            }
            foreach (ISymbolControl control in controls)
            {
                // do not call back the same control
                if (control != symbolControl)
                {
                    UpdateControl(symbol, control);
                }
            }
            m_RxUpdateSymbol = null;
        }

        /// <summary>
        /// Skips the control unless the symbol has all three value representations, and swallows
        /// exceptions so one failing control does not stop the loop in UpdateControls.
        /// </summary>
        private void UpdateControl(Symbol symbol, ISymbolControl symbolControl)
        {
            if (symbolControl == null || symbol == null || symbol.ImplValue == null || symbol.RawValue == null || symbol.PhysValue == null)
            {
                return;
            }

            try
            {
                symbolControl.OnRxValue(symbol);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Compares the symbol's current value with the stored slot of the same data type; arrays
        /// use ArrayCompare, so two null arrays count as equal. Data types not listed here return
        /// false.
        /// </summary>
        private bool IsLastReceivedValueEqualToValue(LastReceivedValue lastReceivedValue, SymbolValueDatas symbolValueDatas)
        {
            bool result = false;
            switch (symbolValueDatas.SymbolDataType)
            {
                case SymbolDataTypes.String:
                    {
                        result = symbolValueDatas.SymbolCurrentValue.StringValue == lastReceivedValue.LastReceivedStringValue;
                    }
                    break;
                case SymbolDataTypes.Integer:
                case SymbolDataTypes.Enumerated:
                    {
                        result = symbolValueDatas.SymbolCurrentValue.LongValue == lastReceivedValue.LastReceivedLongValue;
                    }
                    break;
                case SymbolDataTypes.Double:
                    {
                        result = symbolValueDatas.SymbolCurrentValue.DoubleValue == lastReceivedValue.LastReceivedDoubleValue;
                    }
                    break;
                case SymbolDataTypes.ByteArray:
                    {
                        result = ArrayCompare(symbolValueDatas.SymbolCurrentValue.ByteArray, lastReceivedValue.LastReceivedByteArrayValue) == 0;
                    }
                    break;
                case SymbolDataTypes.IntegerArray:
                    {
                        result = ArrayCompare(symbolValueDatas.SymbolCurrentValue.LongArray, lastReceivedValue.LastReceivedLongArrayValue) == 0;
                    }
                    break;
                case SymbolDataTypes.DoubleArray:
                    {
                        result = ArrayCompare(symbolValueDatas.SymbolCurrentValue.DoubleArray, lastReceivedValue.LastReceivedDoubleArrayValue) == 0;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Stores a snapshot of the current value in the slot for its data type; data types not
        /// listed leave the snapshot unchanged.
        /// </summary>
        private void SetLastReceivedValue(LastReceivedValue lastReceivedValue, SymbolValueDatas symbolValueDatas)
        {
            switch (symbolValueDatas.SymbolDataType)
            {
                case SymbolDataTypes.String:
                    {
                        // One trailing null character is stripped before storing, e.g. "ABC\0" is
                        // stored as "ABC"; strings without it, and null, are stored as they are.
                        if (symbolValueDatas.SymbolCurrentValue.StringValue != null &&
                            symbolValueDatas.SymbolCurrentValue.StringValue.Length > 0 &&
                            symbolValueDatas.SymbolCurrentValue.StringValue[symbolValueDatas.SymbolCurrentValue.StringValue.Length - 1] == '\0')
                        {
                            lastReceivedValue.LastReceivedStringValue = symbolValueDatas.SymbolCurrentValue.StringValue.Substring(0, symbolValueDatas.SymbolCurrentValue.StringValue.Length - 1);
                        }
                        else
                        {
                            lastReceivedValue.LastReceivedStringValue = symbolValueDatas.SymbolCurrentValue.StringValue;
                        }
                    }
                    break;
                case SymbolDataTypes.Integer:
                case SymbolDataTypes.Enumerated:
                    {
                        lastReceivedValue.LastReceivedLongValue = symbolValueDatas.SymbolCurrentValue.LongValue;
                    }
                    break;
                case SymbolDataTypes.Double:
                    {
                        lastReceivedValue.LastReceivedDoubleValue = symbolValueDatas.SymbolCurrentValue.DoubleValue;
                    }
                    break;
                case SymbolDataTypes.ByteArray:
                    {
                        // Arrays are cloned so the snapshot no longer changes when the symbol's
                        // own array is modified later.
                        lastReceivedValue.LastReceivedByteArrayValue = symbolValueDatas.SymbolCurrentValue.ByteArray.Clone() as Byte[];
                    }
                    break;
                case SymbolDataTypes.IntegerArray:
                    {
                        lastReceivedValue.LastReceivedLongArrayValue = symbolValueDatas.SymbolCurrentValue.LongArray.Clone() as Int32[];
                    }
                    break;
                case SymbolDataTypes.DoubleArray:
                    {
                        lastReceivedValue.LastReceivedDoubleArrayValue = symbolValueDatas.SymbolCurrentValue.DoubleArray.Clone() as Double[];
                    }
                    break;
            }
        }

        #endregion

        #region public functions

        /// <summary>
        /// Handler for the IO's SymbolsChanged event; decides per symbol whether to refresh its
        /// controls or to keep an edited control's value and flag it as pending.
        /// </summary>
        public void RxValuesChanged(ICollection<Symbol> symbols)
        {
            if (symbols == null)
            {
                return;
            }

            bool doUpdate;
            foreach (Symbol symbol in symbols)
            {
                if (symbol != null)
                {
                    doUpdate = true;
                    // Other symbol types skip the pending logic and always refresh all their
                    // controls.
                    if ((symbol.SymbolType == SymbolTypes.PSC ||
                        symbol.SymbolType == SymbolTypes.RemoteVar ||
                        symbol.SymbolType == SymbolTypes.EnvironmentVariable ||
                        symbol.SymbolType == SymbolTypes.EnvironmentArray ||
                        symbol.SymbolType == SymbolTypes.SystemVariable))
                    {
                        PendingStateInformation info = null;
                        if (this.m_SymbolsToPendingStates.TryGetValue(symbol, out info) == false)
                        {
                            info = new PendingStateInformation();
                            this.m_SymbolsToPendingStates.Add(symbol, info);
                        }

                        SymbolValueDatas symbolValueDatas = symbol.SymbolType == SymbolTypes.RemoteVar ? symbol.PhysValue : symbol.RawValue;

                        // The received value still equals the stored one. Each control that sent a
                        // differing value (entry true) is flagged pending and moved into the
                        // remove set. Any entry, true or false, suppresses the refresh, so the
                        // edited value stays on screen. For example, stored 5, a control sends 7,
                        // the next receive is 5 again: the control is marked and nothing is
                        // refreshed.
                        if (IsLastReceivedValueEqualToValue(info.LastReceivedValue, symbolValueDatas))
                        {
                            foreach (KeyValuePair<ISymbolControl, bool> pair in info.ControlsToSetMark)
                            {
                                if (pair.Value == true)
                                {
                                    MarkControlForPending(pair.Key, true);
                                    info.ControlsToRemoveMark[pair.Key] = pair.Key;
                                }
                                doUpdate = false;
                            }
                            info.ControlsToSetMark.Clear();

                            SetLastReceivedValue(info.LastReceivedValue, symbolValueDatas);
                        }
                        else
                        {
                            // A new value arrived: every pending flag is cleared, the new value
                            // becomes the baseline, both sets are emptied and the controls are
                            // refreshed below.
                            foreach (KeyValuePair<ISymbolControl, ISymbolControl> pair in info.ControlsToRemoveMark)
                            {
                                MarkControlForPending(pair.Key, false);
                            }
                            SetLastReceivedValue(info.LastReceivedValue, symbolValueDatas);
                            info.ControlsToSetMark.Clear();
                            info.ControlsToRemoveMark.Clear();
                        }
                    }

                    if (doUpdate)
                    {
                        // Null as the source control means no control is skipped.
                        UpdateControls(symbol, null);
                    }
                }
            }
        }
        #endregion

        #region constructor
        /// <summary>
        /// Creates the maps and hooks measurement and database events from the service container;
        /// the handlers stay attached for the lifetime of the single instance.
        /// </summary>
        private SymbolService()
        {
            this.m_Symbols = new Dictionary<string, Symbol>(200, StringComparer.Ordinal);
            this.m_PanelToControlsMap = new Dictionary<IPanel, List<ISymbolControl>>(100);
            this.m_ControlToPanelMap = new Dictionary<ISymbolControl, IPanel>(100);
            this.m_ControlToSymbolsMap = new Dictionary<ISymbolControl, List<Symbol>>(100);
            this.m_SymbolToControlsMap = new Dictionary<Symbol, List<ISymbolControl>>(100);
            this.m_SymbolsToPendingStates = new Dictionary<Symbol, PendingStateInformation>(100);

            ServiceContainer.Instance().ApplicationEventsService.MeasurementStarted += new EventHandler(ApplicationService_MeasurementStarted);
            ServiceContainer.Instance().ApplicationEventsService.MeasurementStopped += new EventHandler(ApplicationService_MeasurementStopped);
            ServiceContainer.Instance().ApplicationEventsService.DatabaseChanged += new EventHandler(ApplicationService_DatabaseChanged);
        }

        void ApplicationService_MeasurementStarted(object sender, EventArgs e)
        {
            m_MeasurementStarted = true;
        }

        /// <summary>
        /// On stop, every pending control is unmarked and given OnRxValue for each of its runtime
        /// symbols, so it shows the current symbol values again instead of the unconfirmed edit;
        /// then all pending sets are emptied.
        /// </summary>
        void ApplicationService_MeasurementStopped(object sender, EventArgs e)
        {
            m_MeasurementStarted = false;

            foreach (KeyValuePair<Symbol, PendingStateInformation> pair in this.m_SymbolsToPendingStates)
            {
                foreach (KeyValuePair<ISymbolControl, ISymbolControl> symbolControl in pair.Value.ControlsToRemoveMark)
                {
                    MarkControlForPending(symbolControl.Value, false);

                    // reset to old value (OnRxEvent)
                    // call OnRxValue for all used symbols in this control
                    if (symbolControl.Value != null && symbolControl.Value.SymbolConfigurations != null)
                    {
                        foreach (SymbolConfiguration symbolConfiguration in symbolControl.Value.SymbolConfigurations.Values)
                        {
                            Symbol symbol = symbolControl.Value.GetRuntimeSymbol(symbolConfiguration);
                            if (symbol != null)
                            {
                                symbolControl.Value.OnRxValue(symbol);
                            }
                        }
                    }
                }

                pair.Value.ControlsToRemoveMark.Clear();
                pair.Value.ControlsToSetMark.Clear();
            }
        }

        /// <summary>
        /// Re-raised as a disconnect followed by a reconnect, and only when both events have
        /// subscribers; with only one of them subscribed, nothing is raised.
        /// </summary>
        void ApplicationService_DatabaseChanged(object sender, EventArgs e)
        {
            if (DatabaseReconnect != null && DatabaseDisconnect != null)
            {
                DatabaseDisconnect(this, e);
                DatabaseReconnect(this, e);
            }
        }


        public static SymbolService Instance()
        {
            if (m_SymbolService == null)
            {
                m_SymbolService = new SymbolService();
            }
            return m_SymbolService;
        }

        #endregion

        /// <summary>
        /// Must be called before registering controls for symbols to be subscribed through the IO;
        /// symbols cached before this call keep the locally created objects.
        /// </summary>
        public void Initialize(IApplicationSymbolIO symbIO)
        {
            this.m_CANoeSymbIO = symbIO;

            if (this.m_CANoeSymbIO != null)
            {
                // From here on, the IO's change notifications flow into RxValuesChanged.
                this.m_CANoeSymbIO.SymbolsChanged += this.RxValuesChanged;
            }
        }

        public event EventHandler DatabaseDisconnect;

        public event EventHandler DatabaseReconnect;

        #region IsSimulation void MarkControlForPending(ISymbolControl symbolControl, Boolean mark)


        /// <summary>
        /// mark or unmark control as modified control, which needs to be updated back during measurement
        /// </summary>
        /// <param name="symbolControl">control</param>
        /// <param name="mark">mark</param>
        private void MarkControlForPending(ISymbolControl symbolControl, Boolean mark)
        {
            IPanel panel;
            // Controls not registered with a panel are silently ignored.
            if (m_ControlToPanelMap.TryGetValue(symbolControl, out panel))
            {
                panel.SetPendingState(symbolControl, mark);
            }
        }
        #endregion

        /// <summary>
        /// Entry point for a value edited in a control. The value goes to the IO first; then it is
        /// either copied to the symbol's other controls or, for tracked symbol types while
        /// measuring, recorded against the last received value for RxValuesChanged to resolve.
        /// Exceptions are swallowed.
        /// </summary>
        public void TxValueChanged(ISymbolControl symbolControl, Symbol symbol, SymbolValueTypes valueType)
        {
            if (symbolControl == null || symbol == null)
            {
                return;
            }

            SymbolValueDatas symbolValueData = symbol.RawValue;
            // Remote variables, and environment or system variables whose raw data type is
            // undefined, are compared on their physical value; everything else on the raw value.
            if (symbol.SymbolType == SymbolTypes.RemoteVar ||
                (symbol.SymbolType == SymbolTypes.EnvironmentVariable && symbol.RawValue.SymbolDataType == SymbolDataTypes.Undefined) ||
                (symbol.SymbolType == SymbolTypes.SystemVariable && symbol.RawValue.SymbolDataType == SymbolDataTypes.Undefined))
            {
                symbolValueData = symbol.PhysValue;
            }

            // The second test drops edits raised while UpdateControls is distributing this same
            // symbol, which would otherwise bounce back to the IO.
            if (symbolValueData == null || symbol == m_RxUpdateSymbol)
            {
                return;
            }

            try
            {
                if (m_CANoeSymbIO != null)
                {
                    // do this first before anything else, because otherwise symbol changes from another configuration get lost
                    m_CANoeSymbIO.TxValueChanged(symbol, valueType);
                }

                if (symbol.SymbolType == SymbolTypes.PSC ||
                    symbol.SymbolType == SymbolTypes.RemoteVar ||
                    symbol.SymbolType == SymbolTypes.EnvironmentVariable ||
                    symbol.SymbolType == SymbolTypes.EnvironmentArray ||
                    symbol.SymbolType == SymbolTypes.SystemVariable)
                {
                    if (m_MeasurementStarted)
                    {
                        if (symbolControl != null)
                        {
                            PendingStateInformation info = null;
                            if (m_SymbolsToPendingStates.TryGetValue(symbol, out info) == false)
                            {
                                info = new PendingStateInformation();
                                m_SymbolsToPendingStates.Add(symbol, info);
                            }

                            // Starts as true, so data types not handled below count as unchanged,
                            // and the control is unmarked rather than queued.
                            Boolean equalsLastReceivedValue = true;
                            if (symbolValueData.SymbolDataType == SymbolDataTypes.String)
                            {
                                equalsLastReceivedValue = symbolValueData.SymbolCurrentValue.StringValue == info.LastReceivedValue.LastReceivedStringValue;
                            }
                            else if (symbolValueData.SymbolDataType == SymbolDataTypes.ByteArray)
                            {
                                equalsLastReceivedValue = (ArrayCompare(symbolValueData.SymbolCurrentValue.ByteArray, info.LastReceivedValue.LastReceivedByteArrayValue) == 0);
                            }
                            else if (symbolValueData.SymbolDataType == SymbolDataTypes.Double)
                            {
                                equalsLastReceivedValue = symbolValueData.SymbolCurrentValue.DoubleValue == info.LastReceivedValue.LastReceivedDoubleValue;
                            }
                            else if (symbolValueData.SymbolDataType == SymbolDataTypes.Integer ||
                                     symbolValueData.SymbolDataType == SymbolDataTypes.Enumerated)
                            {
                                equalsLastReceivedValue = symbolValueData.SymbolCurrentValue.LongValue == info.LastReceivedValue.LastReceivedLongValue;
                            }
                            else if (symbolValueData.SymbolDataType == SymbolDataTypes.DoubleArray)
                            {
                                equalsLastReceivedValue = (ArrayCompare(symbolValueData.SymbolCurrentValue.DoubleArray, info.LastReceivedValue.LastReceivedDoubleArrayValue) == 0);
                            }
                            else if (symbolValueData.SymbolDataType == SymbolDataTypes.IntegerArray)
                            {
                                equalsLastReceivedValue = (ArrayCompare(symbolValueData.SymbolCurrentValue.LongArray, info.LastReceivedValue.LastReceivedLongArrayValue) == 0);
                            }

                            // A differing value queues the control for marking on the next
                            // receive. The same value as last received needs no confirmation, so
                            // the control's pending flag and remove entry are cleared at once,
                            // while its false entry still suppresses the next refresh.
                            if (equalsLastReceivedValue == false)
                            {
                                info.ControlsToSetMark[symbolControl] = true;
                            }
                            else
                            {
                                info.ControlsToSetMark[symbolControl] = false;
                                info.ControlsToRemoveMark.Remove(symbolControl);
                                MarkControlForPending(symbolControl, false);
                            }
                        }
                    }
                    else
                    {
                        // Outside a measurement there is nothing to wait for, so the edit is
                        // copied directly to the symbol's other controls.
                        UpdateControls(symbol, symbolControl);
                    }
                }
                else
                {
                    // Normal symbols
                    UpdateControls(symbol, symbolControl);
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Orders arrays as follows: null sorts before non-null, then the shorter array sorts
        /// first, then elements are compared pairwise. For example, [1,2] against [1,3] gives -1,
        /// and [1,2,3] against [9] gives 1 because length is checked before content.
        /// </summary>
        int ArrayCompare<T>(T[] ba1, T[] ba2) where T : struct, IComparable
        {
            if (ba1 == null)
            {
                return (ba2 == null) ? 0 : -1;
            }
            if (ba2 == null)
            {
                return 1;
            }

            if (ba1.Length < ba2.Length)
            {
                return -1;
            }
            else if (ba2.Length < ba1.Length)
            {
                return 1;
            }

            for (int i = 0; i < ba1.Length; ++i)
            {
                int compare = ba1[i].CompareTo(ba2[i]);
                if (compare < 0)
                {
                    return -1;
                }
                else if (compare > 0)
                {
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the first symbol still linked to the control, which is the earliest registered
        /// one that has not been unregistered, or null when none remain.
        /// </summary>
        public Symbol GetSubscribedSymbol(ISymbolControl symbolControl)
        {
            if (symbolControl == null)
            {
                return null;
            }
            Symbol symbol = null;
            List<Symbol> symbols;
            if (this.m_ControlToSymbolsMap.TryGetValue(symbolControl, out symbols) && symbols != null && symbols.Count > 0)
            {
                symbol = symbols[0];
            }
            return symbol;
        }

        /// <summary>
        /// Retrieves current symbol details.
        /// </summary>
        public String GetDynamicToolTip(Symbol symbol)
        {
            // Without an IO the tooltip is an empty string rather than null.
            String result = "";
            if (m_CANoeSymbIO != null)
            {
                result = m_CANoeSymbIO.GetDynamicToolTip(symbol);
            }
            return result;
        }
    }
}
