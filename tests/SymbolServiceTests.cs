/*
 * Checks how SymbolService binds panel controls to symbols of the one MeasurementApplication host.
 * The tests cover values the host sets reaching every bound control with their unit, values
 * entered in an InputOutputBox going back to the host, marks on sent values that are not yet
 * confirmed, unsubscription when the last panel goes, and new subscription after a database
 * change. They also check colours addressed by symbol name and generic properties. The host is
 * static and keeps every symbol it was given, so each test instance registers a signal name of its
 * own, with unit "rpm".
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Stubs;
using Vector.CANalyzer.Panels.Common;
using Xunit;

namespace Vector.CANalyzer.Panels.Runtime.Tests
{
    public class SymbolServiceTests
    {
        private readonly MeasurementApplication m_Host = TestFiles.Host;
        private readonly string m_PanelName = TestFiles.NewPanelName();
        /// <summary>
        /// The GUID keeps this signal apart from the signals of every other test on the shared
        /// host.
        /// </summary>
        private readonly string m_Signal = "EngineSpeed" + Guid.NewGuid().ToString("N");

        public SymbolServiceTests()
        {
            m_Host.AddSymbol(SymbolTypes.Signal, m_Signal, "rpm");
        }

        /// <summary>
        /// Builds a control element with a nested Symbol element that binds the control to that
        /// symbol.
        /// </summary>
        private string Bound(string control, string attributes, string symbolType, string symbolName)
        {
            return string.Format("<{0} {1}><Symbol SymbolType='{2}' SymbolName='{3}' /></{0}>", control, attributes, symbolType, symbolName);
        }

        /// <summary>
        /// Sets the text and calls the non-public OnKeyDown through reflection with Enter, so the
        /// box handles it as a typed Enter.
        /// </summary>
        private static void PressEnter(InputOutputBox box, string text)
        {
            box.Text = text;
            typeof(InputOutputBox).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
        }

        [Fact]
        public void ReceivedValueReachesEveryControlOfItsSymbolWithUnit()
        {
            string other = "Other" + m_Signal;
            m_Host.AddSymbol(SymbolTypes.Signal, other, "km/h");
            RuntimePanel panel = TestFiles.LoadPanel(m_PanelName, Bound("InputOutputBox", "", "Signal", m_Signal) +
                Bound("TrackBarControl", "Maximum='5000'", "Signal", m_Signal) + Bound("InputOutputBox", "", "Signal", other));
            RuntimePanel second = TestFiles.LoadPanel(TestFiles.NewPanelName(), Bound("InputOutputBox", "", "Signal", m_Signal));

            // A long sets the symbol as an integer; boxes show value and unit, the trackbar takes
            // the number, the box bound to the other signal stays empty, and the second panel gets
            // the value too.
            m_Host.SetValue(SymbolTypes.Signal, m_Signal, 1200L);

            Assert.Equal("1200 rpm", panel.Controls[0].Text);
            Assert.Equal(1200, ((TrackBar)panel.Controls[1]).Value);
            Assert.Equal("", panel.Controls[2].Text);
            Assert.Equal("1200 rpm", second.Controls[0].Text);
        }

        [Fact]
        public void EnterSendsTheValueAndUpdatesTheOtherControls()
        {
            RuntimePanel panel = TestFiles.LoadPanel(m_PanelName, Bound("InputOutputBox", "", "Signal", m_Signal) +
                Bound("InputOutputBox", "", "Signal", m_Signal) + Bound("TrackBarControl", "Maximum='5000'", "Signal", m_Signal));
            InputOutputBox box = (InputOutputBox)panel.Controls[0];
            m_Host.SetValue(SymbolTypes.Signal, m_Signal, 1200L);

            // The unit in the typed text is accepted; the host records "key = 1300", and the other
            // box and the trackbar follow.
            PressEnter(box, "1300 rpm");
            Assert.EndsWith(m_Signal + " = 1300", m_Host.SentValues.Last());
            Assert.Equal(new object[] { "1300 rpm", "1300 rpm", 1300 }, new object[] { box.Text, panel.Controls[1].Text, ((TrackBar)panel.Controls[2]).Value });

            // "13OO" holds letters O and is no number: nothing new is sent, and the box goes back
            // to 1300 rpm.
            PressEnter(box, "13OO");
            Assert.EndsWith(m_Signal + " = 1300", m_Host.SentValues.Last());
            Assert.Equal("1300 rpm", box.Text);
        }

        [Fact]
        public void UnconfirmedSentValueMarksTheControlUntilANewValueOrMeasurementStop()
        {
            string variable = "Engine::Mode" + Guid.NewGuid().ToString("N");
            m_Host.AddSymbol(SymbolTypes.SystemVariable, variable, "");
            RuntimePanel panel = TestFiles.LoadPanel(m_PanelName, Bound("InputOutputBox", "Location='10, 10'", "SystemVariable", variable));
            InputOutputBox box = (InputOutputBox)panel.Controls[0];
            Func<bool> isMarked = () =>
            {
                using (Bitmap bitmap = new Bitmap(panel.Width, panel.Height))
                {
                    panel.DrawToBitmap(bitmap, new Rectangle(Point.Empty, panel.Size));
                    // The pixel at (8, 12) lies just left of the box at (10, 10), where the red
                    // mark is expected.
                    return bitmap.GetPixel(8, 12).ToArgb() == Color.Red.ToArgb();
                }
            };
            ServiceContainer.Instance().ApplicationEventsService.RaiseMeasurementStarted();
            m_Host.SetValue(SymbolTypes.SystemVariable, variable, 5L);

            PressEnter(box, "7");
            // The host answering with the old value 5 is not taken as a confirmation, so 7 stays
            // shown and marked.
            m_Host.SetValue(SymbolTypes.SystemVariable, variable, 5L);
            Assert.True(isMarked());
            Assert.Equal("7", box.Text);

            // A value different from the old one, 9, clears the mark and is shown.
            m_Host.SetValue(SymbolTypes.SystemVariable, variable, 9L);
            Assert.False(isMarked());
            Assert.Equal("9", box.Text);

            PressEnter(box, "7");
            m_Host.SetValue(SymbolTypes.SystemVariable, variable, 9L);
            Assert.True(isMarked());
            // Stopping the measurement clears the mark, and the box shows the host's last value,
            // 9.
            ServiceContainer.Instance().ApplicationEventsService.RaiseMeasurementStopped();
            Assert.False(isMarked());
            Assert.Equal("9", box.Text);
        }

        [Fact]
        public void DisposingTheLastPanelOfASymbolUnsubscribesIt()
        {
            RuntimePanel panel = TestFiles.LoadPanel(m_PanelName, Bound("InputOutputBox", "", "Signal", m_Signal));
            // The host gives the same Symbol for the same key, so both panels share one
            // subscription.
            RuntimePanel second = TestFiles.LoadPanel(m_PanelName, Bound("InputOutputBox", "", "Signal", m_Signal));
            m_Host.SetValue(SymbolTypes.Signal, m_Signal, 1200L);
            Symbol symbol = SymbolService.Instance().GetSubscribedSymbol((ISymbolControl)panel.Controls[0]);

            Assert.EndsWith(m_Signal, symbol.KeyName);
            Assert.Equal(symbol.KeyName + " = 1200 rpm", SymbolService.Instance().GetDynamicToolTip(symbol));

            panel.Dispose();
            // The second panel still uses the symbol, so it stays subscribed.
            Assert.Contains(symbol.KeyName, m_Host.SubscribedKeys);
            second.Dispose();
            Assert.DoesNotContain(symbol.KeyName, m_Host.SubscribedKeys);
        }

        [Fact]
        public void DatabaseChangeSubscribesTheSymbolsAgain()
        {
            InputOutputBox box = (InputOutputBox)TestFiles.LoadPanel(m_PanelName, Bound("InputOutputBox", "", "Signal", m_Signal)).Controls[0];
            Symbol before = SymbolService.Instance().GetSubscribedSymbol(box);

            // The host makes a new Symbol only when the key is not subscribed, so a different
            // object afterwards shows that the symbol was unsubscribed and then subscribed again.
            ServiceContainer.Instance().ApplicationEventsService.RaiseDatabaseChanged();

            Symbol after = SymbolService.Instance().GetSubscribedSymbol(box);
            Assert.NotSame(before, after);
            Assert.Same(after, box.GetRuntimeSymbol(box.GetSymbolConfiguration("Symbol")));
            m_Host.SetValue(SymbolTypes.Signal, m_Signal, 3L);
            Assert.Equal("3 rpm", box.Text);
        }

        [Fact]
        public void ColoursOfAControlFoundUnderItsSymbolName()
        {
            InputOutputBox box = (InputOutputBox)TestFiles.LoadPanel(m_PanelName,
                Bound("InputOutputBox", "ForeColor='Blue' BackColor='Silver'", "Signal", m_Signal)).Controls[0];

            // The control has no Name and is addressed as symbol type and symbol name joined by
            // ":".
            TestFiles.Update(m_PanelName, "Signal:" + m_Signal, updateInfo => { updateInfo.ForeColor = Color.Red; updateInfo.BackColor = Color.Yellow; });
            Assert.Equal(new[] { Color.Red, Color.Yellow }, new[] { box.ForeColor, box.BackColor });

            TestFiles.Update(m_PanelName, "Signal:" + m_Signal, updateInfo => updateInfo.DefaultColors = true);
            // DefaultColors brings back the colours of the panel file, Blue and Silver.
            Assert.Equal(new[] { Color.Blue, Color.Silver }, new[] { box.ForeColor, box.BackColor });
        }

        [Fact]
        public void GenericPropertyMinMaxAndInvalidPropertyReachTheirTargets()
        {
            RuntimePanel panel = TestFiles.LoadPanel(m_PanelName, "<InputOutputBox Name='Box' /><TrackBarControl Name='Bar' />");

            TestFiles.Update(m_PanelName, "Box", updateInfo =>
            {
                updateInfo.GenericProperties.Add(Tuple.Create("TextAlign", (object)"Right"));
                // "Speed" is no TextBox property; the test expects TextAlign to be set all the
                // same.
                updateInfo.GenericProperties.Add(Tuple.Create("Speed", (object)"3"));
            });
            TestFiles.Update(m_PanelName, "Bar", updateInfo => updateInfo.MinMax = Tuple.Create(10.0, 20.0));
            TestFiles.Update(m_PanelName, "Bar", updateInfo => updateInfo.InvalidProperty = "Bar.Colour");

            Assert.Equal(HorizontalAlignment.Right, ((TextBox)panel.Controls[0]).TextAlign);
            Assert.Equal(new[] { 10, 20 }, new[] { ((TrackBar)panel.Controls[1]).Minimum, ((TrackBar)panel.Controls[1]).Maximum });
            // The invalid property's text is expected to reach the host's Write window.
            Assert.Equal("Bar.Colour", m_Host.WriteWindowLines.Last());
        }
    }
}
