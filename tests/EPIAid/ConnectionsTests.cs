/*
 * Drives the NOAHlink device and the Avant launcher against the bench. The NOAHlink test writes a
 * bench with the link present and registers it. It copies the driver's static connection events
 * onto a NoahLinkDevice, as the View does. It then checks that a rescan leaves the device
 * available and logged in, and that a disconnect clears every flag, each step raising
 * ConnectionChanged. The Avant test runs both launch methods in turn, then reads back the log
 * named by AVANT_LOG and expects one line per launch, in call order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIBELIO;
using PRIBELIO.Connections;
using WeldeTec;
using Xunit;

namespace EPI.Tests
{
    /// <summary>
    /// The NOAHlink device through the driver's events, and the Avant launches.
    /// </summary>
    [Collection("ZH")]
    public class ConnectionsTests
    {
        [Fact]
        public void NoahLinkRescanFindsItAndDisconnectDropsIt()
        {
            ZHBench.Write("noahlink = yes", "noahlink.serial = NL012345", "left = no", "right = no");
            // The assertion below expects this registration check to have set both flags from the
            // bench just written.
            new ZHCOMMIF().IsNOAHLinkRegistered();
            Assert.True(ZH.NOAHLinkInstalled && Bluetooth.RadioConnected);

            NoahLinkDevice noahLink = new Bluetooth().NoahLink;
            int changes = 0;
            // A count rather than a flag, so each phase can reset it to zero and require at least
            // one new change.
            noahLink.ConnectionChanged += (sender, e) => changes++;
            // The View copies the driver's state onto the device
            ZHCOMMIF.ConnectionEventHandler copy = (sender, e) =>
            {
                noahLink.LoggedIn = e.LoggedIn;
                noahLink.Available = e.Available;
                noahLink.Connected = e.ConnectionActive;
            };
            // The search ends through NoahLinkSearchEnd, so the test waits on this event, up to 30
            // seconds, before reading the device's flags.
            ManualResetEvent searched = new ManualResetEvent(false);
            EventHandler ended = (sender, e) => searched.Set();
            ZHCOMMIF.NoahLinkConnectionChanged += copy;
            ZHCOMMIF.NoahLinkSearchEnd += ended;
            try
            {
                noahLink.Rescan();
                Assert.True(searched.WaitOne(30000));
                Assert.True(noahLink.Available && noahLink.LoggedIn);
                Assert.True(changes > 0);

                changes = 0;
                noahLink.Disconnect(true);
                Assert.False(noahLink.Available || noahLink.LoggedIn || noahLink.Connected);
                Assert.True(changes > 0);
            }
            finally
            {
                // Both handlers sit on static events; removing them keeps a later NOAHlink search
                // from writing into this test's device.
                ZHCOMMIF.NoahLinkConnectionChanged -= copy;
                ZHCOMMIF.NoahLinkSearchEnd -= ended;
            }
        }

        [Fact]
        public void AvantStartsForTheChosenUnit()
        {
            // A new name per run, so no line from an earlier run can sit in front of this run's
            // two.
            string log = Path.Combine(ZHBench.Dir, "Avant" + Guid.NewGuid().ToString("N") + ".log");
            // Set on this process so the launched programs see it through the environment they
            // start with; cleared in finally so other tests do not.
            Environment.SetEnvironmentVariable("AVANT_LOG", log);
            try
            {
                Avant avant = new Avant { ProgramPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Avant.exe") };
                foreach (Func<Process> launch in new Func<Process>[] { () => avant.LaunchA2D(USBDeviceType.AvantA2D2), () => avant.LaunchREM(USBDeviceType.AvantFull) })
                {
                    using (Process process = launch())
                    {
                        Assert.True(process.WaitForExit(60000));
                        Assert.Equal(0, process.ExitCode);
                    }
                }
                // The A2D line comes first and the REM line second because each launch is waited
                // for before the next one starts.
                string[] lines = File.ReadAllLines(log);
                Assert.EndsWith(" A2D AvantA2D2", lines[0]);
                Assert.EndsWith(" REM AvantFull", lines[1]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("AVANT_LOG", null);
            }
        }
    }
}
