/*
 * A track bar bound to the symbol of its "Symbol" property, for Double, Integer and Enumerated
 * values only; other data types are neither shown nor sent. A received value moves the slider. A
 * move by the user writes the slider value into the symbol's physical value and sends it through
 * the symbol service. The range comes from SetMinMax as whole numbers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
    /// <summary>
    /// Shows the value of its symbol within its range, and sends the value that it is moved to by hand.
    /// </summary>
    public class TrackBarControl : TrackBar, IPanelControl, ISymbolControl, IMinMaxControl
    {
        private bool m_IsVisibleByLoad = true;
        private SymbolBindings m_SymbolBindings = new SymbolBindings();

        public string ControlName
        {
            get { return Name; }
        }

        public bool IsVisibleByLoad
        {
            get { return m_IsVisibleByLoad; }
            set { m_IsVisibleByLoad = value; }
        }

        public IDictionary<string, SymbolConfiguration> SymbolConfigurations
        {
            get { return m_SymbolBindings.SymbolConfigurations; }
        }

        public SymbolConfiguration GetSymbolConfiguration(string propertyName)
        {
            return m_SymbolBindings.GetSymbolConfiguration(propertyName);
        }

        public bool NeedsUnit(string propertyName)
        {
            // Needs no unit, because the position shows only the number.
            return false;
        }

        public Symbol GetRuntimeSymbol(SymbolConfiguration symbolConfiguration)
        {
            return m_SymbolBindings.GetRuntimeSymbol(symbolConfiguration);
        }

        public void AddRuntimeSymbol(SymbolConfiguration symbolConfiguration, Symbol symbol)
        {
            m_SymbolBindings.AddRuntimeSymbol(symbolConfiguration, symbol);
        }

        public void RemoveRuntimeSymbol(SymbolConfiguration symbolConfiguration)
        {
            m_SymbolBindings.RemoveRuntimeSymbol(symbolConfiguration);
        }

        /// <summary>
        /// Moves to the symbol's physical value, kept within the range.
        /// </summary>
        public void OnRxValue(Symbol symbol)
        {
            SymbolValueDatas value = symbol.PhysValue;
            double number;
            if (value.SymbolDataType == SymbolDataTypes.Double)
                number = value.SymbolCurrentValue.DoubleValue;
            else if (value.SymbolDataType == SymbolDataTypes.Integer || value.SymbolDataType == SymbolDataTypes.Enumerated)
                number = value.SymbolCurrentValue.LongValue;
            else
                return;
            // Rounds, then clamps to the range: 57.6 in 0..50 rounds to 58 and clamps to 50;
            // Math.Round rounds halves to even, so 12.5 becomes 12.
            Value = (int)Math.Max(Minimum, Math.Min(Maximum, Math.Round(number)));
        }

        public void SetMinMax(double min, double max)
        {
            // Casting truncates toward zero: 2.9 becomes 2 and -1.5 becomes -1.
            SetRange((int)min, (int)max);
        }

        /// <summary>
        /// Scroll is raised by user moves, not by setting Value, so OnRxValue does not send the
        /// received value back.
        /// </summary>
        protected override void OnScroll(EventArgs e)
        {
            base.OnScroll(e);
            Symbol symbol = m_SymbolBindings.Symbol;
            if (symbol == null)
                return;

            SymbolValueDatas value = symbol.PhysValue;
            // The integer slider value is written into the symbol's own physical value before it
            // is sent.
            if (value.SymbolDataType == SymbolDataTypes.Double)
                value.SymbolCurrentValue.DoubleValue = Value;
            else if (value.SymbolDataType == SymbolDataTypes.Integer || value.SymbolDataType == SymbolDataTypes.Enumerated)
                value.SymbolCurrentValue.LongValue = Value;
            else
                return;
            SymbolService.Instance().TxValueChanged(this, symbol, SymbolValueTypes.PhysValue);
        }
    }
}
