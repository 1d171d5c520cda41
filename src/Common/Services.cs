using System;
using System.Collections.Generic;

namespace Vector.CANalyzer.Panels.Common
{
    /// <summary>
    /// Changes the registered controls by panel and control name.
    /// </summary>
    public interface IPanelAccessService
    {
        void RegisterControl(IPanel panel, IPanelControl panelControl);
        void UnregisterControl(IPanel panel, IPanelControl panelControl);
        void UnregisterPanel(IPanel panel);
        void UpdateControlProperties(string panel, string control, ControlUpdateInfo updateInfo);
        void Reset();
    }

    /// <summary>
    /// Binds controls to the symbols of the host's symbol I/O.
    /// </summary>
    public interface ISymbolService
    {
        void RegisterControl(IPanel panel, ISymbolControl symbolControl, string propertyName, SymbolConfiguration symbolConfiguration);
        void UnregisterSymbolFromControl(IPanel panel, ISymbolControl symbolControl, SymbolConfiguration symbolConfiguration);
        void UnregisterPanel(IPanel panel);
        void RxValuesChanged(ICollection<Symbol> symbols);
        void Initialize(IApplicationSymbolIO symbIO);
        void TxValueChanged(ISymbolControl symbolControl, Symbol symbol, SymbolValueTypes valueType);
        Symbol GetSubscribedSymbol(ISymbolControl symbolControl);
        string GetDynamicToolTip(Symbol symbol);
        event EventHandler DatabaseDisconnect;
        event EventHandler DatabaseReconnect;
    }

    /// <summary>
    /// The host's Write window.
    /// </summary>
    public interface IApplicationService
    {
        void OutputToWriteWindow(int source, int severity, string text);
    }

    public delegate void SymbolsChangedEventHandler(ICollection<Symbol> symbols);

    /// <summary>
    /// The host's symbol I/O: it subscribes symbols, receives their values and sends what the controls changed.
    /// </summary>
    public interface IApplicationSymbolIO
    {
        Symbol SubscribeSymbol(SymbolConfiguration symbolConfiguration, bool needsUnit);
        void UnsubscribeSymbol(Symbol symbol);

        /// <summary>
        /// Fills in the unit of the symbol.
        /// </summary>
        void GetUnit(Symbol symbol);
        void TxValueChanged(Symbol symbol, SymbolValueTypes valueType);
        string GetDynamicToolTip(Symbol symbol);

        /// <summary>
        /// Raised with the symbols whose values were received.
        /// </summary>
        event SymbolsChangedEventHandler SymbolsChanged;
    }

    /// <summary>
    /// The events of the measurement application; the host raises them.
    /// </summary>
    public class ApplicationEventsService
    {
        public event EventHandler MeasurementStarted;
        public event EventHandler MeasurementStopped;
        public event EventHandler DatabaseChanged;

        public void RaiseMeasurementStarted()
        {
            if (MeasurementStarted != null)
                MeasurementStarted(this, EventArgs.Empty);
        }

        public void RaiseMeasurementStopped()
        {
            if (MeasurementStopped != null)
                MeasurementStopped(this, EventArgs.Empty);
        }

        public void RaiseDatabaseChanged()
        {
            if (DatabaseChanged != null)
                DatabaseChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The services of the host (added with AddService) and its application events.
    /// </summary>
    public class ServiceContainer : System.ComponentModel.Design.ServiceContainer
    {
        private static ServiceContainer m_ServiceContainer;
        private ApplicationEventsService m_ApplicationEventsService = new ApplicationEventsService();

        public static ServiceContainer Instance()
        {
            if (m_ServiceContainer == null)
            {
                m_ServiceContainer = new ServiceContainer();
            }
            return m_ServiceContainer;
        }

        public ApplicationEventsService ApplicationEventsService
        {
            get { return m_ApplicationEventsService; }
        }
    }
}
