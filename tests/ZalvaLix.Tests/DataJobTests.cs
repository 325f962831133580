/*
 * Drives the Data tab through the shared app fixture and checks both what the terminal widget
 * holds and which bytes reach the receiver. Each test's constructor reconnects the receiver, goes
 * home, opens the Data tab and notes how many bytes the terminal has been handed, so
 * DatasSince(mark) sees only that test's traffic. The terminal is found by walking the logical
 * tree of the top page, and its fd value is compared before and after actions. Several tests put
 * back what they changed, such as the sentence output and the added macros, because the fixture
 * lives on across the whole collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using IxsatraSDK;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ZalvaLix.Tests
{
    /// <summary>
    /// The jobs of the Data tab: terminal, commands, recording and macros.
    /// </summary>
    [Collection("App")]
    public class DataJobTests
    {
        readonly AppFixture app;
        readonly int mark;

        public DataJobTests(AppFixture app)
        {
            this.app = app;
            app.Connect(AppFixture.ReceiverName);
            app.Home();
            app.Run("tab Data");
            // The mark is taken last, after the reconnect and Home steps, so their own traffic
            // falls before it.
            mark = app.DatasLength;
        }

        static T Find<T>(Element element) where T : Element
        {
            // Depth-first search: the element itself wins, else the first match among its logical
            // children in order. Select is lazy, so FirstOrDefault stops at the first subtree that
            // returns non-null, and null comes back when nothing in the tree matches.
            if (element is T found)
                return found;
            return ((IElementController)element).LogicalChildren.Select(Find<T>).FirstOrDefault(e => e != null);
        }

        /// <summary>
        /// The terminal is looked up again through MainThread.Invoke on every access rather than
        /// cached, so it follows whichever page is on top at that moment.
        /// </summary>
        ZalvaLix.Widgets.Terminal Terminal => MainThread.Invoke(() => Find<ZalvaLix.Widgets.Terminal>(FormsAppCompatActivity.TopPage()));

        [Fact]
        public void J08_TerminalSendsShowsPausesAndOpensTheReceiversAddress()
        {
            app.Run("type inputbox $JSHOW", "tap EnterIcon");
            app.WaitFor("screen", "[alert] IP Address: 127.0.0.1");
            Assert.Contains("$>JSHOW,MASK", Terminal.fd);
            // This local mark is on the printed console, not the byte mark of the constructor, so
            // only what answering Go prints, the browser line, is searched.
            int mark = app.Printed.Length;
            app.Run("answer Go", "wait 0.5");
            Assert.Contains("[browser] http://127.0.0.1", app.PrintedSince(mark));

            app.Run("tap PauseIcon");
            app.WaitFor("screen", "Paused...");
            // While paused, fd must stay identical for 1.5 s, then differ within 1.5 s of Play.
            string paused = Terminal.fd;
            app.Run("wait 1.5");
            Assert.Equal(paused, Terminal.fd);
            app.Run("tap PlayIcon", "wait 1.5");
            Assert.NotEqual(paused, Terminal.fd);

            app.Run("type inputbox Raw", "tap EnterIcon", "wait 2.5");
            // Only the last 300 characters are searched, so $BIN text from earlier in the session
            // cannot satisfy the check.
            Assert.Contains("$BIN", Terminal.fd.Substring(Terminal.fd.Length - 300));
            // The Data tab's Stop ends every binary message Raw started.
            MainThread.Invoke(() => Find<ZalvaLix.Widgets.TerminalControls>(FormsAppCompatActivity.TopPage()).OnStopClicked(null, EventArgs.Empty));
            app.Run("wait 1.5");
            // The 1.5 s wait lets bytes already in flight arrive before this mark; only the 2 s
            // after it must be free of $BIN.
            int stopped = app.DatasLength;
            app.Run("wait 2");
            Assert.DoesNotContain("$BIN", app.DatasSince(stopped));
            // Back to NMEA for the other jobs.
            foreach (string command in new[] { "$JASC,GGA,1", "$JASC,GSA,1", "$JASC,GSV,1", "$JASC,GST,1", "$JASC,RMC,1" })
                app.Run("type inputbox " + command, "tap EnterIcon");
        }

        [Fact]
        public void TerminalKeepsTheLast200LinesAndAnIpBlockOnlyOnceClosed()
        {
            var terminal = Terminal;
            MotorInterface.Singleton.SendToReceiver(Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 250).Select(i => "line " + i + "\r\n"))), true);
            Assert.Equal(200, terminal.fd.Split('\n').Length);
            Assert.Contains("line 249", terminal.fd);
            Assert.DoesNotContain("line 40\r", terminal.fd);

            MotorInterface.Singleton.SendToReceiver(Encoding.ASCII.GetBytes("<ipparameters>\r\n<inet addr=\"127.0.0.2\" mask=\"255.0.0.0\"/>\r\n"), true);
            app.Run("wait 0.5");
            // With the closing tag not yet sent, no dialog may be pending, so a half-received
            // block must not raise the alert.
            Assert.Null(AppFixture.Pending());
            MotorInterface.Singleton.SendToReceiver(Encoding.ASCII.GetBytes("</ipparameters>\r\n"), true);
            // Only once </ipparameters> arrives does the alert show the address from inside the
            // block.
            app.WaitFor("screen", "[alert] IP Address: 127.0.0.2");
            app.Run("answer Close");
        }

        [Fact]
        public void J09_RecordsReceivedBytesToTheNamedFile()
        {
            // Tapping Record with the filename still empty must be refused with an alert.
            app.Run("tap RecordIcon", "tap Record");
            app.WaitFor("screen", "a filename is mandatory");
            app.Run("answer Ok", "type filename survey.bin", "type mask 10", "type antennaheight 1.5", "type comments North corner", "tap Record");
            app.WaitFor("screen", "KBs");
            string file = Path.Combine(app.Data, "survey.bin");
            app.Run("wait 2.5");
            // After 2.5 s of recording, the file must hold bytes including $BIN, and a second file
            // named with .txt appended must hold the antenna height typed into the form.
            long recorded = new FileInfo(file).Length;
            Assert.True(recorded > 0);
            Assert.Contains("$BIN", File.ReadAllText(file));
            Assert.Contains("Antenna height: 1.5", File.ReadAllText(file + ".txt"));

            app.Run("tap StopIcon");
            Assert.Contains("Playing...", app.Run("screen"));
            // Stopping is expected to send $JBIN,16,0 to the receiver, searched among the bytes
            // since the constructor's mark.
            Assert.Contains("$JBIN,16,0\r\n", app.DatasSince(mark));
            // The size is read right after Stop and must not grow over the next 2 s.
            long stopped = new FileInfo(file).Length;
            app.Run("wait 2");
            Assert.Equal(stopped, new FileInfo(file).Length);
        }

        [Fact]
        public void J10_MacrosSendAndAreAddedEditedAndDeleted()
        {
            string list = app.Run("tap scriptsIcon", "screen");
            Assert.Contains("[group] My macros", list);
            Assert.Contains("[group] Receiver queries", list);
            // Tapping a listed macro such as Licence sends its text, here $JK with CRLF, and
            // returns to the Datas page.
            app.Run("tap Licence");
            Assert.Contains("$JK\r\n", app.DatasSince(mark));
            Assert.Contains("[page Datas]", app.Run("screen"));

            app.Run("tap scriptsIcon", "tap AddIcon", "type textname Survey start", "type texttodo $JI", "tap Save");
            Assert.Contains("Survey start", app.Run("screen"));
            // A freshly constructed MacrosManager must already list the new macro, so the add
            // reached more than the open page.
            Assert.Contains(new MotorInterface.MacrosManager().MyMacros, m => m.Name == "Survey start" && m.ToDo == "$JI");

            // The row's Edit action renames the macro in place; the check after it again uses a
            // new manager.
            app.Run("action Survey start Edit", "type textname Survey end", "tap Save");
            Assert.Contains("Survey end", app.Run("screen"));
            Assert.Contains(new MotorInterface.MacrosManager().MyMacros, m => m.Name == "Survey end");

            app.Run("action Survey end Delete");
            Assert.DoesNotContain("Survey end", app.Run("screen"));
            // Deleting must also rewrite macros.json in the fixture's data folder.
            Assert.DoesNotContain("Survey end", File.ReadAllText(Path.Combine(app.Data, "macros.json")));

            // Editing a macro that is no longer there, as a stale row would ask.
            MainThread.Invoke(() => FormsAppCompatActivity.TopPage().Navigation.PushModalAsync(new ZalvaLix.Widgets.AddMacros("gone", () => { })));
            app.WaitFor("screen", "Macro not found");
            // Cancel dismisses the alert so the next test finds no dialog pending.
            app.Run("answer Cancel");
        }

        [Fact]
        public void MacroLineEndsAreSentAsSingleCrLf()
        {
            var macros = MotorInterface.Singleton.MacrosManagerObject;
            // Added straight to the singleton's list, bypassing the form, so the stored text keeps
            // one CRLF ending and one bare LF ending.
            macros.MyMacros.Add(new MotorInterface.MacrosManager.MacroItem { GUID = "lines", Name = "Two lines", ToDo = "$JI\r\n$JK\n" });
            app.Run("tap scriptsIcon", "tap Two lines");
            // Both endings must reach the receiver as a single CRLF each: the bare \n becomes \r\n
            // and the existing \r\n is not doubled.
            Assert.Contains("$JI\r\n$JK\r\n", app.DatasSince(mark));
            // Removed by its GUID so later tests do not see the extra row.
            macros.DeleteMacro("lines");
        }
    }
}
