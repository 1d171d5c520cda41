using System;
using System.IO;

namespace Vector.CANalyzer.Panels.Runtime.Tests
{
    /// <summary>
    /// Writes the panel files of the tests into folders of their own.
    /// </summary>
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "PanelTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string WritePanel(string content, string fileName = "Panel.xvp", string folder = null)
        {
            string file = Path.Combine(folder ?? NewFolder(), fileName);
            File.WriteAllText(file, content);
            return file;
        }
    }
}
