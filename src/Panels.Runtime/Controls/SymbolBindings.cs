/*
 * Holds the two lookups that a symbol control delegates to. The first maps a property name to its
 * symbol configuration and is filled from the panel file's "Symbol" elements through
 * SymbolConfigurations. The second maps a configuration to the runtime symbol that the runtime
 * methods add and remove. Every lookup returns null when a key is missing, and a null
 * configuration is ignored, so Symbol stays null until the "Symbol" property is both configured
 * and given a runtime symbol.
 */
using System.Collections.Generic;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
    /// <summary>
    /// The symbol bookkeeping of a symbol control: its symbol configurations by property name, and the
    /// runtime symbols that the symbol service gave them.
    /// </summary>
    internal class SymbolBindings
    {
        private Dictionary<string, SymbolConfiguration> m_SymbolConfigurations = new Dictionary<string, SymbolConfiguration>();
        private Dictionary<SymbolConfiguration, Symbol> m_RuntimeSymbols = new Dictionary<SymbolConfiguration, Symbol>();

        public IDictionary<string, SymbolConfiguration> SymbolConfigurations
        {
            get { return m_SymbolConfigurations; }
        }

        /// <summary>
        /// The runtime symbol of the "Symbol" property.
        /// </summary>
        public Symbol Symbol
        {
            // "Symbol" is the property name the serializer uses when a Symbol element has no
            // Property attribute.
            get { return GetRuntimeSymbol(GetSymbolConfiguration("Symbol")); }
        }

        public SymbolConfiguration GetSymbolConfiguration(string propertyName)
        {
            SymbolConfiguration symbolConfiguration = null;
            m_SymbolConfigurations.TryGetValue(propertyName, out symbolConfiguration);
            return symbolConfiguration;
        }

        public Symbol GetRuntimeSymbol(SymbolConfiguration symbolConfiguration)
        {
            Symbol symbol = null;
            if (symbolConfiguration != null)
                m_RuntimeSymbols.TryGetValue(symbolConfiguration, out symbol);
            return symbol;
        }

        public void AddRuntimeSymbol(SymbolConfiguration symbolConfiguration, Symbol symbol)
        {
            // Adding again for the same configuration replaces the earlier symbol.
            if (symbolConfiguration != null)
                m_RuntimeSymbols[symbolConfiguration] = symbol;
        }

        public void RemoveRuntimeSymbol(SymbolConfiguration symbolConfiguration)
        {
            if (symbolConfiguration != null)
                m_RuntimeSymbols.Remove(symbolConfiguration);
        }
    }
}
