/*
 * A text box bound to one symbol through its "Symbol" property. A received value replaces the text
 * with the physical value and the unit. Pressing Enter strips the unit, parses the text by the
 * symbol's data type into its physical value and sends it through the symbol service; when parsing
 * fails, it redraws the current value instead. Hovering shows the service's dynamic tooltip, and
 * generic properties get the panel serializer's conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
    /// <summary>
    /// Shows the physical value of its symbol with the unit, and sends a value typed into it on Enter.
    /// </summary>
    public class InputOutputBox : PanelTextBox, ISymbolControl, IGenericPropertiesControl
    {
        private SymbolBindings m_SymbolBindings = new SymbolBindings();
        private ToolTip m_ToolTip = new ToolTip();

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
            // Always asks for the unit, because OnRxValue shows it and OnKeyDown strips it again.
            return true;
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

        public void OnRxValue(Symbol symbol)
        {
            string unit = symbol.UnitData.Unit;
            // A null or empty unit adds nothing, so the text gets no trailing space.
            Text = symbol.PhysValue + (string.IsNullOrEmpty(unit) ? "" : " " + unit);
        }

        /// <summary>
        /// Sets the public property of that name, converted as the panel file's attributes are; an unknown name changes nothing.
        /// </summary>
        public void SetGenericProperty(string name, object value)
        {
            PanelSerializer.SetProperty(this, name, value);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            Symbol symbol = m_SymbolBindings.Symbol;
            // Only Enter sends, and only once the "Symbol" property has a runtime symbol; other
            // keys just edit the text.
            if (e.KeyCode != Keys.Enter || symbol == null)
                return;

            string text = Text.Trim();
            string unit = symbol.UnitData.Unit;
            // Strips the unit only when the text ends with it exactly as written: with unit "rpm",
            // "1800 rpm" becomes "1800", while "1800 RPM" stays as typed and then fails to parse
            // as a number.
            if (!string.IsNullOrEmpty(unit) && text.EndsWith(unit))
                text = text.Substring(0, text.Length - unit.Length).TrimEnd();
            // ParseValue writes into the symbol's own physical value, which is then sent; on
            // failure that value is untouched, so redrawing it replaces the rejected text.
            if (ParseValue(symbol.PhysValue, text))
                SymbolService.Instance().TxValueChanged(this, symbol, SymbolValueTypes.PhysValue);
            else
                OnRxValue(symbol);
        }

        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);
            Symbol symbol = SymbolService.Instance().GetSubscribedSymbol(this);
            // The tooltip appears below the control for five seconds, and only for a symbol that
            // the service reports as subscribed.
            if (symbol != null)
                m_ToolTip.Show(SymbolService.Instance().GetDynamicToolTip(symbol), this, 0, Height, 5000);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_ToolTip.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Writes the text into the value by its data type; false, and the value unchanged, when it does not parse.
        /// </summary>
        private static bool ParseValue(SymbolValueDatas value, string text)
        {
            SymbolCurrentValue current = value.SymbolCurrentValue;
            // Splitting on spaces with empty entries removed turns "1  2 3" into three items and
            // an empty text into none.
            string[] items = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            long[] longs;
            double[] doubles;
            byte[] bytes;
            int[] ints;
            switch (value.SymbolDataType)
            {
                case SymbolDataTypes.String:
                    // Strings take the whole trimmed text, spaces included, and always succeed.
                    current.StringValue = text;
                    return true;
                case SymbolDataTypes.Integer:
                case SymbolDataTypes.Enumerated:
                    // Scalars need exactly one item, so "12 34" and an empty text both fail.
                    if (items.Length != 1 || !ParseItems(items, out longs))
                        return false;
                    current.LongValue = longs[0];
                    return true;
                case SymbolDataTypes.Double:
                    if (items.Length != 1 || !ParseItems(items, out doubles))
                        return false;
                    current.DoubleValue = doubles[0];
                    return true;
                case SymbolDataTypes.ByteArray:
                    // Arrays take any number of items, so an empty text gives an empty array.
                    if (!ParseItems(items, out bytes))
                        return false;
                    current.ByteArray = bytes;
                    return true;
                case SymbolDataTypes.IntegerArray:
                    if (!ParseItems(items, out ints))
                        return false;
                    current.LongArray = ints;
                    return true;
                case SymbolDataTypes.DoubleArray:
                    if (!ParseItems(items, out doubles))
                        return false;
                    current.DoubleArray = doubles;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// All or nothing: the first item that the invariant culture can't convert, or that is out
        /// of range for T, makes the result false, and the caller then leaves the value alone.
        /// "2.5" is a valid double but not a valid long.
        /// </summary>
        private static bool ParseItems<T>(string[] items, out T[] values)
        {
            values = new T[items.Length];
            try
            {
                for (int i = 0; i < items.Length; i++)
                    values[i] = (T)Convert.ChangeType(items[i], typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
