/*
 * Plays the host's part for one panel file: it registers two symbols, prints the files the panel
 * references and the load errors, and shows the loaded panel, or an error panel, in a form. It
 * then raises measurement start and sets the Media and Clock controls once. After that, a
 * one-second UI timer changes both symbol values, appends a line to the Output control, recolours
 * and marks the Speed control at fixed seconds, and prints what the panel sent. Closing the form
 * stops the timer and raises measurement stop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Stubs;
using Vector.CANalyzer.Panels.Common;
using Vector.CANalyzer.Panels.Runtime;

namespace Example
{
    /// <summary>
    /// Does the host's part: shows a panel and changes it as a running measurement would.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // A relative path, whether given or the default, is made absolute against the current
            // directory, so the form title and the loaders see the same full path.
            string panelFile = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("example", "Engine.xvp"));
            MeasurementApplication host = new MeasurementApplication();
            host.AddSymbol(SymbolTypes.Signal, "EngineSpeed", "rpm");
            host.AddSymbol(SymbolTypes.SystemVariable, "Engine::Temperature", "degC");

            List<string> referencedPanels = new List<string>();
            foreach (string database in ReferencedFiles.GetReferencedFiles(panelFile, ref referencedPanels))
                Console.WriteLine("Database: " + database);
            foreach (string referencedPanel in referencedPanels)
                Console.WriteLine("Referenced panel: " + referencedPanel);

            IList<GeneralError> errors;
            IPanel panel = PanelFactory.LoadPanel(panelFile, out errors);
            foreach (GeneralError error in errors)
                Console.WriteLine(error.Severity + ": " + error.Message);
            // The as-cast gives null both when loading returned no panel and when the panel is not
            // a Control; either way an error panel takes its place, showing the first error
            // message or an empty one.
            Control panelControl = panel as Control;
            if (panelControl == null)
                panelControl = PanelFactory.LoadErrorPanel(panelFile, errors.Count > 0 ? errors[0].Message : "");
            // Update passes this name to the access service to address the panel's controls; with
            // no panel it stays empty.
            string panelName = panel != null ? ((IHostPanel)panel).PanelName : "";

            Form form = new Form();
            form.Text = panelFile;
            form.AutoSize = true;
            form.Controls.Add(panelControl);

            ApplicationEventsService events = ServiceContainer.Instance().ApplicationEventsService;
            events.RaiseMeasurementStarted();
            Update(panelName, "Media", updateInfo => updateInfo.MediaFile = "EngineSound.wav");
            Update(panelName, "Clock", updateInfo => updateInfo.ClockState = ControlUpdateInfo.ClockStates.STOPWATCH_START);

            int tick = 0;
            int sentPrinted = 0;
            Timer timer = new Timer();
            timer.Interval = 1000;
            timer.Tick += delegate
            {
                tick++;
                // Speed is 800 plus (tick*250) % 4000: tick 1 gives 1050, tick 15 gives 4550, and
                // tick 16 wraps back to 800.
                host.SetValue(SymbolTypes.Signal, "EngineSpeed", 800L + tick * 250 % 4000);
                host.SetValue(SymbolTypes.SystemVariable, "Engine::Temperature", 20.0 + tick * 0.5);
                Update(panelName, "Output", updateInfo => updateInfo.UpdateHistory.Add(new PropertyUpdate("Measurement second " + tick + "\n")));
                if (tick == 3)
                    Update(panelName, "Speed", updateInfo => updateInfo.BackColor = Color.LightGreen);
                if (tick == 5)
                    Update(panelName, "Speed", updateInfo => updateInfo.InvalidProperty = "Speed.Blink");
                // sentPrinted survives between ticks, so each sent value is printed once, in
                // order.
                for (; sentPrinted < host.SentValues.Count; sentPrinted++)
                    Console.WriteLine("Sent: " + host.SentValues[sentPrinted]);
            };
            form.FormClosed += delegate
            {
                timer.Stop();
                events.RaiseMeasurementStopped();
            };
            timer.Start();
            Application.Run(form);
        }

        private static void Update(string panelName, string controlName, Action<ControlUpdateInfo> set)
        {
            ControlUpdateInfo updateInfo = new ControlUpdateInfo();
            set(updateInfo);
            PanelAccessService.Instance().UpdateControlProperties(panelName, controlName, updateInfo);
        }
    }
}
