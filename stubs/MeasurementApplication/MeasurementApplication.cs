using System;
using System.Collections.Generic;
using Vector.CANalyzer.Panels.Common;
using Vector.CANalyzer.Panels.Runtime;

namespace Stubs
{
    /// <summary>
    /// Stand-in for the measurement application (CANoe/CANalyzer), the host of the panel runtime. It knows
    /// the symbols of its databases with their units, subscribes them for the panels, sets their values as a
    /// running measurement does, keeps what the panels send and the lines of its Write window.
    /// </summary>
    public class MeasurementApplication : IApplicationSymbolIO, IApplicationService
    {
        private Dictionary<string, string> m_Units = new Dictionary<string, string>();
        private Dictionary<string, Symbol> m_SubscribedSymbols = new Dictionary<string, Symbol>();
        private List<string> m_SentValues = new List<string>();
        private List<string> m_WriteWindowLines = new List<string>();

        public event SymbolsChangedEventHandler SymbolsChanged;

        /// <summary>
        /// Adds itself to the ServiceContainer as IApplicationService and hands itself to the SymbolService.
        /// </summary>
        public MeasurementApplication()
        {
            ServiceContainer.Instance().RemoveService(typeof(IApplicationService));
            ServiceContainer.Instance().AddService(typeof(IApplicationService), this);
            SymbolService.Instance().Initialize(this);
        }

        /// <summary>
        /// The keys of the subscribed symbols.
        /// </summary>
        public ICollection<string> SubscribedKeys
        {
            get { return m_SubscribedSymbols.Keys; }
        }

        /// <summary>
        /// What the panels sent, in order: "key = value".
        /// </summary>
        public IList<string> SentValues
        {
            get { return m_SentValues; }
        }

        public IList<string> WriteWindowLines
        {
            get { return m_WriteWindowLines; }
        }

        /// <summary>
        /// Makes a symbol known with its unit, as a database of the measurement does.
        /// </summary>
        public void AddSymbol(SymbolTypes symbolType, string symbolName, string unit)
        {
            m_Units[new SymbolConfiguration(symbolType, symbolName, UpdateType.OnChange).KeyName] = unit;
        }

        /// <summary>
        /// Sets the raw and physical value of a subscribed symbol (long, double, string, byte[], int[] or double[]),
        /// as a running measurement does, and tells the panels when it changed or the symbol is updated on every reception.
        /// </summary>
        public void SetValue(SymbolTypes symbolType, string symbolName, object value)
        {
            Symbol symbol;
            if (!m_SubscribedSymbols.TryGetValue(new SymbolConfiguration(symbolType, symbolName, UpdateType.OnChange).KeyName, out symbol))
                return;

            string oldValue = symbol.RawValue.SymbolDataType + ":" + symbol.RawValue;
            SetValue(symbol.RawValue, value);
            SetValue(symbol.PhysValue, value);
            bool changed = oldValue != symbol.RawValue.SymbolDataType + ":" + symbol.RawValue;
            if ((changed || symbol.UpdateType == UpdateType.OnReceive) && SymbolsChanged != null)
                SymbolsChanged(new List<Symbol> { symbol });
        }

        public Symbol SubscribeSymbol(SymbolConfiguration symbolConfiguration, bool needsUnit)
        {
            if (!m_Units.ContainsKey(symbolConfiguration.KeyName))
                return null;

            Symbol symbol;
            if (!m_SubscribedSymbols.TryGetValue(symbolConfiguration.KeyName, out symbol))
            {
                symbol = new Symbol(symbolConfiguration);
                m_SubscribedSymbols.Add(symbolConfiguration.KeyName, symbol);
            }
            if (needsUnit)
            {
                symbol.UnitData.NeedsUnit = true;
                GetUnit(symbol);
            }
            return symbol;
        }

        public void UnsubscribeSymbol(Symbol symbol)
        {
            m_SubscribedSymbols.Remove(symbol.KeyName);
        }

        public void GetUnit(Symbol symbol)
        {
            string unit;
            if (m_Units.TryGetValue(symbol.KeyName, out unit))
                symbol.UnitData.Unit = unit;
        }

        /// <summary>
        /// Takes the value that a panel changed; the symbol's other values follow it.
        /// </summary>
        public void TxValueChanged(Symbol symbol, SymbolValueTypes valueType)
        {
            SymbolValueDatas changed = valueType == SymbolValueTypes.RawValue ? symbol.RawValue :
                valueType == SymbolValueTypes.ImplValue ? symbol.ImplValue : symbol.PhysValue;
            Copy(changed, symbol.RawValue);
            Copy(changed, symbol.PhysValue);
            m_SentValues.Add(symbol.KeyName + " = " + changed);
        }

        public string GetDynamicToolTip(Symbol symbol)
        {
            string unit;
            m_Units.TryGetValue(symbol.KeyName, out unit);
            return (symbol.KeyName + " = " + symbol.PhysValue + " " + unit).Trim();
        }

        public void OutputToWriteWindow(int source, int severity, string text)
        {
            m_WriteWindowLines.Add(text);
            Console.WriteLine("Write window: " + text);
        }

        private static void SetValue(SymbolValueDatas data, object value)
        {
            SymbolCurrentValue current = data.SymbolCurrentValue;
            if (value is long || value is int)
            {
                data.SymbolDataType = SymbolDataTypes.Integer;
                current.LongValue = Convert.ToInt64(value);
            }
            else if (value is double)
            {
                data.SymbolDataType = SymbolDataTypes.Double;
                current.DoubleValue = (double)value;
            }
            else if (value is string)
            {
                data.SymbolDataType = SymbolDataTypes.String;
                current.StringValue = (string)value;
            }
            else if (value is byte[])
            {
                data.SymbolDataType = SymbolDataTypes.ByteArray;
                current.ByteArray = (byte[])value;
            }
            else if (value is int[])
            {
                data.SymbolDataType = SymbolDataTypes.IntegerArray;
                current.LongArray = (int[])value;
            }
            else if (value is double[])
            {
                data.SymbolDataType = SymbolDataTypes.DoubleArray;
                current.DoubleArray = (double[])value;
            }
        }

        private static void Copy(SymbolValueDatas from, SymbolValueDatas to)
        {
            to.SymbolDataType = from.SymbolDataType;
            to.SymbolCurrentValue.StringValue = from.SymbolCurrentValue.StringValue;
            to.SymbolCurrentValue.LongValue = from.SymbolCurrentValue.LongValue;
            to.SymbolCurrentValue.DoubleValue = from.SymbolCurrentValue.DoubleValue;
            to.SymbolCurrentValue.ByteArray = from.SymbolCurrentValue.ByteArray;
            to.SymbolCurrentValue.LongArray = from.SymbolCurrentValue.LongArray;
            to.SymbolCurrentValue.DoubleArray = from.SymbolCurrentValue.DoubleArray;
        }
    }
}
