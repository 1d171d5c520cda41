/*
 * Checks that PanelFactory turns panel files written to temporary folders into panels, and that
 * ReferencedFiles finds the files a panel file names. A panel takes its name from PanelName, or
 * else from the file name. A file that can't be read gives no panel and one error, while unknown
 * parts only give warnings and the rest still loads. Referenced paths come back absolute, resolved
 * against the folder of the panel file.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Vector.CANalyzer.Panels.Common;
using Vector.CANalyzer.Panels.Runtime;
using Xunit;

namespace Vector.CANalyzer.Panels.Runtime.Tests
{
    public class PanelFileTests
    {
        [Fact]
        public void LoadErrorPanelShowsFileAndError()
        {
            Control panel = PanelFactory.LoadErrorPanel("Engine.xvp", "File not found");

            // The error panel's text is expected to name both the file and the error.
            Assert.Contains("Engine.xvp", panel.Text);
            Assert.Contains("File not found", panel.Text);
        }

        [Fact]
        public void LoadPanelGivesNamedPanel()
        {
            string file = TestFiles.WritePanel("<Panel PanelName='Engine' Size='420, 300' />");

            IList<GeneralError> errors;
            IPanel panel = PanelFactory.LoadPanel(file, out errors);

            Assert.Empty(errors);
            Assert.IsType<RuntimePanel>(panel);
            Assert.Equal("Engine", ((IHostPanel)panel).PanelName);
            // The Size attribute "420, 300" is expected to set the panel's width to 420.
            Assert.Equal(420, ((Control)panel).Width);
        }

        [Fact]
        public void LoadPanelWithoutNameTakesFileName()
        {
            string file = TestFiles.WritePanel("<Panel />", "Gauges.xvp");

            IList<GeneralError> errors;
            IPanel panel = PanelFactory.LoadPanel(file, out errors);

            // Without PanelName the panel is named after its file, without the ".xvp" extension.
            Assert.Equal("Gauges", ((IHostPanel)panel).PanelName);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<Panel><Unclosed></Panel>")]
        [InlineData("<Window />")]
        public void UnreadablePanelFileGivesNoPanelAndAnError(string content)
        {
            // null stands for a path in a new, empty folder, so the file does not exist; the other
            // two are XML that is not well formed and a root element that is not Panel.
            string file = content == null ? Path.Combine(TestFiles.NewFolder(), "Missing.xvp") : TestFiles.WritePanel(content);

            IList<GeneralError> errors;
            IPanel panel = PanelFactory.LoadPanel(file, out errors);

            Assert.Null(panel);
            Assert.Equal(Severity.Error, Assert.Single(errors).Severity);
        }

        [Fact]
        public void UnknownPartsAreWarningsAndTheRestLoads()
        {
            // Gauge is an unknown element, Speed an unknown attribute of ClockControl, and a
            // Symbol is nested in a PictureBoxControl; the test expects one warning each and the
            // two known controls loaded in order.
            string file = TestFiles.WritePanel(
                "<Panel PanelName='Parts'><Gauge Name='g' /><ClockControl Name='c' Speed='3' />" +
                "<PictureBoxControl Name='p'><Symbol SymbolType='Signal' SymbolName='s' /></PictureBoxControl></Panel>");

            IList<GeneralError> errors;
            Control panel = (Control)PanelFactory.LoadPanel(file, out errors);

            Assert.Equal(3, errors.Count);
            Assert.All(errors, error => Assert.Equal(Severity.Warning, error.Severity));
            Assert.Equal(new[] { "c", "p" }, new[] { panel.Controls[0].Name, panel.Controls[1].Name });
        }

        [Fact]
        public void ReferencedFilesAreAbsolute()
        {
            string folder = TestFiles.NewFolder();
            // Relative paths are expected to resolve against the folder of the panel file, with
            // ".." going up to its parent; the absolute path of Seats.xvp is expected to stay as
            // it is.
            string file = TestFiles.WritePanel(
                "<Panel><Database File='../Databases/Engine.dbc' /><Database File='Body.dbc' />" +
                "<ReferencedPanel File='Gauges.xvp' /><ReferencedPanel File='../Panels/Doors.xvp' />" +
                "<ReferencedPanel File='" + Path.Combine(Path.GetTempPath(), "Seats.xvp") + "' /></Panel>", "Engine.xvp", folder);

            List<string> panels = new List<string>();
            // Database files are the return value, while panel files are added to the list passed
            // by ref, both in file order.
            List<string> databases = ReferencedFiles.GetReferencedFiles(file, ref panels);

            string parent = Path.GetDirectoryName(folder);
            Assert.Equal(new[] { Path.Combine(parent, "Databases", "Engine.dbc"), Path.Combine(folder, "Body.dbc") }, databases);
            Assert.Equal(new[] { Path.Combine(folder, "Gauges.xvp"), Path.Combine(parent, "Panels", "Doors.xvp"), Path.Combine(Path.GetTempPath(), "Seats.xvp") }, panels);
            Assert.Equal(panels, ReferencedFiles.GetReferencedPanelFiles(file));
        }

        [Fact]
        public void ReferencedPanelFilesOfMissingFileAreEmpty()
        {
            // A panel file that does not exist gives an empty list, and no exception escapes.
            Assert.Empty(ReferencedFiles.GetReferencedPanelFiles(Path.Combine(TestFiles.NewFolder(), "Missing.xvp")));
        }
    }
}
