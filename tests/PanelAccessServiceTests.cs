/*
 * Checks how PanelAccessService changes the controls of panels loaded from files when the host
 * sends it a ControlUpdateInfo through TestFiles.Update. The tests cover CAPL output views, clocks
 * and stopwatches, pictures and media, and enabling and visibility. Updates are addressed by panel
 * name and control name, and a panel loaded later under the same name is expected to be given the
 * state sent earlier. Measurement start and stop are raised through the ApplicationEventsService
 * to check what they reset, and the last test checks that a control dropped from the service is no
 * longer changed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Vector.CANalyzer.Panels.Common;
using Xunit;

namespace Vector.CANalyzer.Panels.Runtime.Tests
{
    public class PanelAccessServiceTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test addresses only its own panels and
        /// no update from another test reaches them.
        /// </summary>
        private readonly string m_PanelName = TestFiles.NewPanelName();

        /// <summary>
        /// Puts all the given updates, in order, into the history of one ControlUpdateInfo for the
        /// controls named "Out", so they arrive as a single update.
        /// </summary>
        private void Write(params PropertyUpdate[] updates)
        {
            TestFiles.Update(m_PanelName, "Out", updateInfo =>
            {
                foreach (PropertyUpdate update in updates)
                    updateInfo.UpdateHistory.Add(update);
            });
        }

        private static void RaiseMeasurementStarted()
        {
            ServiceContainer.Instance().ApplicationEventsService.RaiseMeasurementStarted();
        }

        [Fact]
        public void CaplOutputReachesEveryViewOfThatName()
        {
            // "Out" and "out" both get the output, so control names are expected to match without
            // regard to case; "Other" gets nothing.
            RuntimePanel panel = TestFiles.LoadPanel(m_PanelName,
                "<CAPLOutputView Name='Out' ForeColor='Blue' /><CAPLOutputView Name='out' /><CAPLOutputView Name='Other' />");
            CAPLOutputView first = (CAPLOutputView)panel.Controls[0];
            CAPLOutputView second = (CAPLOutputView)panel.Controls[1];

            TestFiles.Update(m_PanelName, "Out", updateInfo => updateInfo.BackColor = Color.Yellow);
            // The newline closes the paragraph "Hello", so "World" becomes a second line; the
            // colour update in between changes only the colour.
            Write(new PropertyUpdate("Hello\n"), new PropertyUpdate(PropertyMode.ForeColor, Color.Red), new PropertyUpdate("World"));

            Assert.Equal(new[] { "Hello", "World" }, first.Lines);
            Assert.Equal(first.Lines, second.Lines);
            Assert.Equal(Color.Red, second.ForeColor);
            Assert.Equal(Color.Yellow, second.BackColor);
            Assert.Equal("", panel.Controls[2].Text);

            // A view loaded after the output was written is expected to receive the text and
            // colour written so far.
            CAPLOutputView later = (CAPLOutputView)TestFiles.LoadPanel(m_PanelName, "<CAPLOutputView Name='Out' />").Controls[0];
            Assert.Equal(first.Lines, later.Lines);
            Assert.Equal(Color.Red, later.ForeColor);

            // DefaultColors brings back the ForeColor given in the panel file, Blue for the first
            // view.
            Write(new PropertyUpdate(PropertyMode.DefaultColors, Color.Empty));
            Assert.Equal(Color.Blue, first.ForeColor);

            Write(new PropertyUpdate(PropertyMode.DeleteText, Color.Empty));
            Assert.Equal("", first.Text + second.Text + later.Text);

            Write(new PropertyUpdate("Again"));
            // The view's first context menu item clears the text, and every view of that name is
            // expected to be cleared with it.
            first.ContextMenu.MenuItems[0].PerformClick();
            Assert.Equal("", first.Text + second.Text + later.Text);
        }

        [Fact]
        public void CaplOutputPastTheBufferLimitDropsOldestParagraphsAndKeepsLatestColours()
        {
            CAPLOutputView view = (CAPLOutputView)TestFiles.LoadPanel(m_PanelName, "<CAPLOutputView Name='Out' />").Controls[0];

            // Only the last of the two colours, Red, is expected to survive and be given to a
            // later view.
            Write(new PropertyUpdate("line 00\n"), new PropertyUpdate(PropertyMode.ForeColor, Color.Green), new PropertyUpdate(PropertyMode.ForeColor, Color.Red));
            for (int i = 1; i < 30; i++)
                Write(new PropertyUpdate(string.Format("line {0:00}", i).PadRight(49) + "\n"));

            // CAN.ini beside the tests gives 1 KB
            Assert.InRange(view.TextLength, 1000, 1024);
            // After the oldest paragraphs are dropped, the caret is expected to stay at the end of
            // the text.
            Assert.Equal(view.TextLength, view.SelectionStart);
            CAPLOutputView later = (CAPLOutputView)TestFiles.LoadPanel(m_PanelName, "<CAPLOutputView Name='Out' />").Controls[0];
            Assert.DoesNotContain("line 00", later.Text);
            Assert.Contains("line 29", later.Text);
            Assert.Equal(Color.Red, later.ForeColor);

            // one write of 30 paragraphs: the oldest 10 go, so that 1000 characters stay
            string paragraphs = "";
            for (int i = 0; i < 30; i++)
                paragraphs += string.Format("line {0:00}", i).PadRight(49) + "\n";
            Write(new PropertyUpdate(PropertyMode.DeleteText, Color.Empty), new PropertyUpdate(paragraphs), new PropertyUpdate("end\n"));
            later = (CAPLOutputView)TestFiles.LoadPanel(m_PanelName, "<CAPLOutputView Name='Out' />").Controls[0];
            Assert.StartsWith("line 10", later.Text);
        }

        [Fact]
        public void ClockShowsSetTimeWrappedPastADay()
        {
            ClockControl clock = (ClockControl)TestFiles.LoadPanel(m_PanelName, "<ClockControl Name='Clock' />").Controls[0];

            // 3723 seconds are 1 h 2 min 3 s; the day added in front is expected to be dropped.
            TestFiles.Update(m_PanelName, "Clock", updateInfo => updateInfo.ClockTime = Constants.ClockControl.SecondsOfaDay + 3723);

            Assert.Equal("01:02:03", clock.Text);
        }

        [Fact]
        public void StopwatchStartsStopsResetsAndIsReplayedToALaterClock()
        {
            ClockControl clock = (ClockControl)TestFiles.LoadPanel(m_PanelName, "<ClockControl Name='Clock' />").Controls[0];

            TestFiles.Update(m_PanelName, "Clock", updateInfo => updateInfo.ClockState = ControlUpdateInfo.ClockStates.STOPWATCH_START);
            Assert.Equal("00:00:00", clock.Text);
            // More than a second passes, so the stopwatch reads one second when it is stopped.
            Thread.Sleep(1100);
            TestFiles.Update(m_PanelName, "Clock", updateInfo => updateInfo.ClockState = ControlUpdateInfo.ClockStates.STOPWATCH_STOP);
            Assert.Equal("00:00:01", clock.Text);

            // A clock loaded after the stop is expected to show the stopped time.
            ClockControl later = (ClockControl)TestFiles.LoadPanel(m_PanelName, "<ClockControl Name='Clock' />").Controls[0];
            Assert.Equal("00:00:01", later.Text);

            TestFiles.Update(m_PanelName, "Clock", updateInfo => updateInfo.ClockState = ControlUpdateInfo.ClockStates.STOPWATCH_RESET);
            Assert.Equal("00:00:00", clock.Text);
            Assert.Equal("00:00:00", later.Text);
        }

        [Fact]
        public void MeasurementStopHaltsTheStopwatchAndStartResetsTheClock()
        {
            ClockControl clock = (ClockControl)TestFiles.LoadPanel(m_PanelName, "<ClockControl Name='Clock' />").Controls[0];
            TestFiles.Update(m_PanelName, "Clock", updateInfo => updateInfo.ClockState = ControlUpdateInfo.ClockStates.STOPWATCH_START);
            Thread.Sleep(1100);

            // Stopping the measurement freezes the running stopwatch at the time it has reached.
            ServiceContainer.Instance().ApplicationEventsService.RaiseMeasurementStopped();
            Assert.Equal("00:00:01", clock.Text);

            RaiseMeasurementStarted();
            Assert.Equal("00:00:00", clock.Text);
        }

        [Fact]
        public void ImageAndMediaReachTheirControls()
        {
            RuntimePanel panel = TestFiles.LoadPanel(m_PanelName, "<PictureBoxControl Name='Picture' /><MediaPlayerControl Name='Media' />");
            string image = Path.Combine(TestFiles.NewFolder(), "image.png");
            // A 3×2 PNG in a folder of its own; its size shows that the picture control loaded it.
            using (Bitmap bitmap = new Bitmap(3, 2))
                bitmap.Save(image, ImageFormat.Png);

            TestFiles.Update(m_PanelName, "Picture", updateInfo => updateInfo.ImageFile = image);
            Assert.Equal(new Size(3, 2), ((PictureBoxControl)panel.Controls[0]).Image.Size);

            TestFiles.Update(m_PanelName, "Media", updateInfo => updateInfo.MediaFile = "intro.mp4");
            Assert.Contains("intro.mp4", panel.Controls[1].Text);
            TestFiles.Update(m_PanelName, "Media", updateInfo => updateInfo.MediaStream = new MediaStream { Address = "Camera1" });
            Assert.Contains("Camera1", panel.Controls[1].Text);
        }

        [Fact]
        public void EnableAndVisibilityByControlByPanelAndForAllPanels()
        {
            RuntimePanel panel = TestFiles.LoadPanel(m_PanelName, "<ClockControl Name='A' /><ClockControl Name='B' Visible='False' />");
            RuntimePanel other = TestFiles.LoadPanel(TestFiles.NewPanelName(), "<ClockControl Name='A' />");

            // The lower-case "a" reaches control "A" of this panel only; the same name on the
            // other panel is not touched.
            TestFiles.Update(m_PanelName, "a", updateInfo => updateInfo.ControlEnabled = false);
            Assert.Equal(new[] { false, true, true }, new[] { panel.Controls[0].Enabled, panel.Controls[1].Enabled, other.Controls[0].Enabled });

            // An empty control name addresses every control of the panel, so the hidden B becomes
            // visible.
            TestFiles.Update(m_PanelName, "", updateInfo => updateInfo.Visible = true);
            Assert.True(panel.Controls[1].Visible);

            // An empty panel name addresses control "A" on every panel.
            TestFiles.Update("", "A", updateInfo => updateInfo.ControlEnabled = false);
            Assert.False(other.Controls[0].Enabled);

            // Measurement start is expected to give back the enabled and visible states from the
            // files: A enabled, B hidden, the other panel's A enabled.
            RaiseMeasurementStarted();
            Assert.Equal(new[] { true, false, true }, new[] { panel.Controls[0].Enabled, panel.Controls[1].Visible, other.Controls[0].Enabled });
        }

        /// <summary>
        /// Each case drops the clock from PanelAccessService in another way; if a time of 3600 s
        /// still arrived, the clock would read "01:00:00".
        /// </summary>
        [Theory]
        [InlineData("control")]
        [InlineData("panel")]
        [InlineData("disposed")]
        [InlineData("reset")]
        public void ControlNoLongerRegisteredIsNotChanged(string how)
        {
            RuntimePanel panel = TestFiles.LoadPanel(m_PanelName, "<ClockControl Name='Clock' />");
            ClockControl clock = (ClockControl)panel.Controls[0];

            if (how == "control")
                PanelAccessService.Instance().UnregisterControl(panel, clock);
            else if (how == "panel")
                PanelAccessService.Instance().UnregisterPanel(panel);
            else if (how == "disposed")
                panel.Dispose();
            else
                PanelAccessService.Instance().Reset();
            TestFiles.Update(m_PanelName, "Clock", updateInfo => updateInfo.ClockTime = 3600);

            Assert.Equal("00:00:00", clock.Text);
        }
    }
}
