using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using Vector.CANalyzer.Panels.Common;

namespace Vector.CANalyzer.Panels.Runtime
{
    /// <summary>
    /// Reads panel files (.xvp): XML whose root element "Panel" holds the panel's properties as attributes,
    /// "Database" and "ReferencedPanel" elements with a File attribute, and one element per control, named
    /// by the control's class, with its properties as attributes and "Symbol" elements for its symbols.
    /// </summary>
    public static class PanelSerializer
    {
        private const string cPanelElement = "Panel";
        private const string cDatabaseElement = "Database";
        private const string cReferencedPanelElement = "ReferencedPanel";
        private const string cSymbolElement = "Symbol";
        private const string cFileAttribute = "File";

        /// <summary>
        /// Creates the panel with its controls. A part that can't be loaded is a warning in the list;
        /// a file that can't be read is an error, and no panel is returned.
        /// </summary>
        public static IPanel Deserialize(string fileName, ref IList<GeneralError> errors)
        {
            XmlElement root = LoadPanelElement(fileName, errors);
            if (root == null)
                return null;

            RuntimePanel panel = new RuntimePanel();
            SetProperties(panel, root, errors);
            foreach (XmlElement element in root.SelectNodes("*"))
            {
                if (element.Name == cDatabaseElement || element.Name == cReferencedPanelElement)
                    continue;
                Control control = CreateControl(element, errors);
                if (control != null)
                    panel.Controls.Add(control);
            }
            return panel;
        }

        /// <summary>
        /// Adds the database and panel files that the panel file references, as they are written there.
        /// </summary>
        public static void GetReferencedFiles(string panelFile, ref IList<GeneralError> errors, ref List<string> databaseFiles, ref List<string> referencedPanels)
        {
            XmlElement root = LoadPanelElement(panelFile, errors);
            if (root == null)
                return;
            AddFiles(root, cDatabaseElement, databaseFiles);
            AddFiles(root, cReferencedPanelElement, referencedPanels);
        }

        /// <summary>
        /// Adds the panel files that the panel file references, as they are written there.
        /// </summary>
        public static void GetReferencedPanelFiles(string panelFile, ref IList<GeneralError> errors, ref List<string> referencedPanels)
        {
            XmlElement root = LoadPanelElement(panelFile, errors);
            if (root == null)
                return;
            AddFiles(root, cReferencedPanelElement, referencedPanels);
        }

        /// <summary>
        /// Sets the public property of that name; a value of another type is converted by the property's
        /// TypeConverter with the invariant culture. False when there is no such property or the value does not fit.
        /// </summary>
        internal static bool SetProperty(object target, string name, object value)
        {
            PropertyDescriptor property = TypeDescriptor.GetProperties(target)[name];
            if (property == null || property.IsReadOnly)
                return false;
            try
            {
                if (value != null && !property.PropertyType.IsInstanceOfType(value))
                    value = property.Converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
                property.SetValue(target, value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static XmlElement LoadPanelElement(string fileName, IList<GeneralError> errors)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(fileName);
                if (document.DocumentElement.Name == cPanelElement)
                    return document.DocumentElement;
                errors.Add(new PanelError(Severity.Error, string.Format("Panel Serializer: '{0}' is no panel file!", fileName)));
            }
            catch (Exception ex)
            {
                errors.Add(new PanelError(Severity.Error, string.Format("Panel Serializer: The panel file '{0}' could not be read ({1})!", fileName, ex.Message)));
            }
            return null;
        }

        private static void AddFiles(XmlElement root, string elementName, List<string> files)
        {
            foreach (XmlElement element in root.SelectNodes(elementName))
            {
                files.Add(element.GetAttribute(cFileAttribute));
            }
        }

        private static Control CreateControl(XmlElement element, IList<GeneralError> errors)
        {
            Type type = typeof(PanelSerializer).Assembly.GetType(typeof(PanelSerializer).Namespace + "." + element.Name);
            if (type == null || type.IsAbstract || !typeof(Control).IsAssignableFrom(type) || !typeof(IPanelControl).IsAssignableFrom(type))
            {
                errors.Add(new PanelError(Severity.Warning, string.Format("Panel Serializer: Unknown control '{0}'!", element.Name)));
                return null;
            }

            Control control = (Control)Activator.CreateInstance(type);
            SetProperties(control, element, errors);
            // What the panel file gave is what measurement start and the default colours restore.
            SetProperty(control, "IsVisibleByLoad", control.Visible);
            SetProperty(control, "DefaultControlForeColor", control.ForeColor);
            SetProperty(control, "DefaultControlBackColor", control.BackColor);

            foreach (XmlElement child in element.SelectNodes("*"))
            {
                ISymbolControl symbolControl = control as ISymbolControl;
                SymbolTypes symbolType;
                UpdateType updateType = UpdateType.OnChange;
                if (child.Name != cSymbolElement || symbolControl == null ||
                    !Enum.TryParse(child.GetAttribute("SymbolType"), out symbolType) ||
                    (child.HasAttribute("UpdateType") && !Enum.TryParse(child.GetAttribute("UpdateType"), out updateType)))
                {
                    errors.Add(new PanelError(Severity.Warning, string.Format("Panel Serializer: '{0}' of control '{1}' could not be loaded!", child.OuterXml, control.Name)));
                    continue;
                }
                string property = child.HasAttribute("Property") ? child.GetAttribute("Property") : "Symbol";
                symbolControl.SymbolConfigurations[property] = new SymbolConfiguration(symbolType, child.GetAttribute("SymbolName"), updateType);
            }
            return control;
        }

        private static void SetProperties(object target, XmlElement element, IList<GeneralError> errors)
        {
            foreach (XmlAttribute attribute in element.Attributes)
            {
                if (!SetProperty(target, attribute.Name, attribute.Value))
                {
                    errors.Add(new PanelError(Severity.Warning, string.Format("Panel Serializer: The property '{0}' of '{1}' could not be set to '{2}'!", attribute.Name, element.Name, attribute.Value)));
                }
            }
        }
    }
}
