/*
 * Describes what a control property is bound to and the values that symbol carries. A
 * SymbolConfiguration names a symbol by type and name and joins the two into one KeyName. A Symbol
 * copies that key, the type and the update type, and holds three separate SymbolValueDatas for its
 * raw, physical and implementation values, plus its unit. Each SymbolValueDatas stores its value
 * in the SymbolCurrentValue field that suits its data type, and ToString reads only that field,
 * formatting numbers with the invariant culture.
 */
using System;
using System.Globalization;

namespace Vector.CANalyzer.Panels.Common
{
    public enum SymbolTypes
    {
        Signal,
        SystemVariable,
        EnvironmentVariable,
        SystemVariableMember,
        BusPort,
        PSC,
        RemoteVar,
        EnvironmentArray
    }

    /// <summary>
    /// When a received value reaches the controls: when it changed, or on every reception.
    /// </summary>
    public enum UpdateType
    {
        OnChange,
        OnReceive
    }

    public enum SymbolDataTypes
    {
        Undefined,
        Integer,
        Enumerated,
        Double,
        String,
        ByteArray,
        IntegerArray,
        DoubleArray
    }

    /// <summary>
    /// Which of a symbol's values a control changed.
    /// </summary>
    public enum SymbolValueTypes
    {
        RawValue,
        PhysValue,
        ImplValue
    }

    /// <summary>
    /// What a control's property is bound to.
    /// </summary>
    public class SymbolConfiguration
    {
        private SymbolTypes m_SymbolType;
        private string m_SymbolName;
        private UpdateType m_UpdateType;

        /// <summary>
        /// Stores the arguments unchecked; a null or empty name goes straight into KeyName.
        /// </summary>
        public SymbolConfiguration(SymbolTypes symbolType, string symbolName, UpdateType updateType)
        {
            m_SymbolType = symbolType;
            m_SymbolName = symbolName;
            m_UpdateType = updateType;
        }

        public SymbolTypes SymbolType
        {
            get { return m_SymbolType; }
        }

        public string SymbolName
        {
            get { return m_SymbolName; }
        }

        /// <summary>
        /// One key per symbol type and name.
        /// </summary>
        public string KeyName
        {
            // The enum prints its member name, so SystemVariable with the name "Engine::Speed"
            // gives "SystemVariable:Engine::Speed". Two configurations with the same type and name
            // share one key, whatever their update type.
            get { return m_SymbolType + ":" + m_SymbolName; }
        }

        public UpdateType UpdateType
        {
            get { return m_UpdateType; }
        }
    }

    /// <summary>
    /// The current value of a symbol in the field of its data type.
    /// </summary>
    public class SymbolCurrentValue
    {
        /// <summary>
        /// Only the field that matches the data type is meaningful. The text starts as "", while
        /// the arrays start null and the numbers start at zero.
        /// </summary>
        private string m_StringValue = "";
        private long m_LongValue;
        private double m_DoubleValue;
        private byte[] m_ByteArray;
        /// <summary>
        /// Backs IntegerArray values, although the items are int, not long.
        /// </summary>
        private int[] m_LongArray;
        private double[] m_DoubleArray;

        public string StringValue
        {
            get { return m_StringValue; }
            set { m_StringValue = value; }
        }

        public long LongValue
        {
            get { return m_LongValue; }
            set { m_LongValue = value; }
        }

        public double DoubleValue
        {
            get { return m_DoubleValue; }
            set { m_DoubleValue = value; }
        }

        public byte[] ByteArray
        {
            get { return m_ByteArray; }
            set { m_ByteArray = value; }
        }

        public int[] LongArray
        {
            get { return m_LongArray; }
            set { m_LongArray = value; }
        }

        public double[] DoubleArray
        {
            get { return m_DoubleArray; }
            set { m_DoubleArray = value; }
        }
    }

    /// <summary>
    /// One of a symbol's values (raw, physical or implementation) with its data type.
    /// </summary>
    public class SymbolValueDatas
    {
        /// <summary>
        /// Undefined until the host sets a type, and ToString then returns "".
        /// </summary>
        private SymbolDataTypes m_SymbolDataType = SymbolDataTypes.Undefined;
        private SymbolCurrentValue m_SymbolCurrentValue = new SymbolCurrentValue();

        public SymbolDataTypes SymbolDataType
        {
            get { return m_SymbolDataType; }
            set { m_SymbolDataType = value; }
        }

        public SymbolCurrentValue SymbolCurrentValue
        {
            get { return m_SymbolCurrentValue; }
        }

        /// <summary>
        /// The value as text by its data type, invariant; the items of an array split by spaces.
        /// </summary>
        public override string ToString()
        {
            // Chooses the field by data type. For example, Double 1.5 gives "1.5" even under a
            // culture that writes decimals with a comma.
            switch (m_SymbolDataType)
            {
                case SymbolDataTypes.Integer:
                case SymbolDataTypes.Enumerated:
                    // Enumerated values share LongValue with Integer, so an enumerated value
                    // prints as its number, not as a name.
                    return m_SymbolCurrentValue.LongValue.ToString(CultureInfo.InvariantCulture);
                case SymbolDataTypes.Double:
                    return m_SymbolCurrentValue.DoubleValue.ToString(CultureInfo.InvariantCulture);
                case SymbolDataTypes.String:
                    return m_SymbolCurrentValue.StringValue;
                case SymbolDataTypes.ByteArray:
                    // A byte array {1, 2, 255} becomes "1 2 255".
                    return JoinItems(m_SymbolCurrentValue.ByteArray);
                case SymbolDataTypes.IntegerArray:
                    return JoinItems(m_SymbolCurrentValue.LongArray);
                case SymbolDataTypes.DoubleArray:
                    return JoinItems(m_SymbolCurrentValue.DoubleArray);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Gives "" for both a null array and an empty one, so ToString does not tell them apart.
        /// </summary>
        private static string JoinItems<T>(T[] items) where T : IConvertible
        {
            if (items == null)
                return "";
            // Each item is formatted invariantly; for example, {0.5, 2} becomes "0.5 2".
            return string.Join(" ", Array.ConvertAll(items, item => item.ToString(CultureInfo.InvariantCulture)));
        }
    }

    public class UnitData
    {
        private bool m_NeedsUnit;
        private string m_Unit = "";

        public bool NeedsUnit
        {
            get { return m_NeedsUnit; }
            set { m_NeedsUnit = value; }
        }

        /// <summary>
        /// The unit text that the host fills in.
        /// </summary>
        public string Unit
        {
            get { return m_Unit; }
            set { m_Unit = value; }
        }
    }

    /// <summary>
    /// A symbol subscribed at the host, with its values.
    /// </summary>
    public class Symbol
    {
        private SymbolTypes m_SymbolType;
        private string m_KeyName;
        private UpdateType m_UpdateType;
        /// <summary>
        /// Three independent holders, each with its own data type, so the raw value can be an
        /// Integer while the physical one is a Double.
        /// </summary>
        private SymbolValueDatas m_RawValue = new SymbolValueDatas();
        private SymbolValueDatas m_PhysValue = new SymbolValueDatas();
        private SymbolValueDatas m_ImplValue = new SymbolValueDatas();
        private UnitData m_UnitData = new UnitData();

        /// <summary>
        /// Keeps copies of the configuration's values, not the configuration itself. Changing
        /// UpdateType later on the symbol leaves its configuration as it was.
        /// </summary>
        public Symbol(SymbolConfiguration symbolConfiguration)
        {
            m_SymbolType = symbolConfiguration.SymbolType;
            m_KeyName = symbolConfiguration.KeyName;
            m_UpdateType = symbolConfiguration.UpdateType;
        }

        public SymbolTypes SymbolType
        {
            get { return m_SymbolType; }
        }

        public string KeyName
        {
            get { return m_KeyName; }
        }

        public UpdateType UpdateType
        {
            get { return m_UpdateType; }
            set { m_UpdateType = value; }
        }

        public SymbolValueDatas RawValue
        {
            get { return m_RawValue; }
        }

        public SymbolValueDatas PhysValue
        {
            get { return m_PhysValue; }
        }

        public SymbolValueDatas ImplValue
        {
            get { return m_ImplValue; }
        }

        public UnitData UnitData
        {
            get { return m_UnitData; }
        }
    }
}
