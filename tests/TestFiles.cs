using System;
using System.Collections.Generic;
using System.IO;
using Stubs;
using Vector.CANalyzer.Panels.Common;
using Xunit;

namespace Vector.CANalyzer.Panels.Runtime.Tests
{
    /// <summary>
    /// The host of the tests, and their panel files, each in a folder of its own, loaded and changed as the host does.
    /// </summary>
    internal static class TestFiles
    {
        /// <summary>
        /// The host of all tests, as the measurement application is one for all panels.
        /// </summary>
        public static readonly MeasurementApplication Host = new MeasurementApplication();

        /// <summary>
        /// A panel name of its own, so that the panels of one test are not changed by another.
        /// </summary>
        public static string NewPanelName()
        {
            return "Panel" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Loads a panel file with these controls through PanelFactory, as the host does.
        /// </summary>
        public static RuntimePanel LoadPanel(string panelName, string controls)
        {
            IList<GeneralError> errors;
            // Errors must be empty, so a test works on a panel that loaded in full.
            IPanel panel = PanelFactory.LoadPanel(WritePanel("<Panel PanelName='" + panelName + "'>" + controls + "</Panel>"), out errors);
            Assert.Empty(errors);
            return (RuntimePanel)panel;
        }

        /// <summary>
        /// Changes controls by panel and control name, as the host does.
        /// </summary>
        public static void Update(string panel, string control, Action<ControlUpdateInfo> set)
        {
            ControlUpdateInfo updateInfo = new ControlUpdateInfo();
            set(updateInfo);
            PanelAccessService.Instance().UpdateControlProperties(panel, control, updateInfo);
        }

        public static string NewFolder()
        {
            // A Guid folder per call keeps files of the same name, such as the default Panel.xvp,
            // from meeting.
            string folder = Path.Combine(Path.GetTempPath(), "PanelTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Passing a folder puts several files side by side, so that relative references between
        /// them resolve.
        /// </summary>
        public static string WritePanel(string content, string fileName = "Panel.xvp", string folder = null)
        {
            string file = Path.Combine(folder ?? NewFolder(), fileName);
            File.WriteAllText(file, content);
            return file;
        }
    }
}
