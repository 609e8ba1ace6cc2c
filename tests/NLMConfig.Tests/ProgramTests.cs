/*
 * Tests the NLMConfig console program end to end: each test launches it under mono, types one line
 * into it and matches the printed text. Run is the only path to the program, and it points mono's
 * registry at the test's own folder, so settings saved by one Run are read by the next Run of the
 * same test. Tests that save and then rerun therefore rely on the order of their Run calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace NLMConfig.Tests
{
    public class ProgramTests
    {
        // each test keeps the local machine's registry in a folder of its own
        private readonly string registry = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        // runs NLMConfig.exe under mono as a user does, types the line, returns what it prints;
        // a user without administrator rights is the user nobody (the tests run as root)
        private string Run(string line, bool admin = true) {
            String mono = "mono \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NLMConfig.exe") + "\"";
            // setpriv with no options runs mono as the current user; with admin false, the command
            // becomes "setpriv --reuid=nobody --regid=nogroup --clear-groups mono
            // \"…NLMConfig.exe\"".
            var info = new ProcessStartInfo("setpriv", (admin ? "" : "--reuid=nobody --regid=nogroup --clear-groups ") + mono) {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (var process = Process.Start(info)) {
                process.StandardInput.WriteLine(line);
                // Closing input gives the program end of input, so it cannot wait for a second
                // line.
                process.StandardInput.Close();
                // Output is read to the end before waiting, so a full output pipe cannot block the
                // child while the test waits for it to exit.
                String output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void ListsConnectionsNumberedFromOne() {
            String output = Run("");
            // The first listed connection line must show its number, a name, the Public category,
            // a status and a 36-character GUID, then a space.
            Assert.Matches(@"Your network connections .*\n1: \S+ Public \S+ [0-9a-f-]{36} \n", output);
        }

        [Fact]
        public void SavesChosenConnectionsAndShowsThemNextRun() {
            String output = Run("1 2");
            Assert.Contains("Settings saved.\n\nCurrently monitored connections:\n", output);
            String saved = output.Substring(output.IndexOf("Settings saved."));
            // The typed "x" never matters here; only the text before the prompt is kept, which
            // holds the saved connections reported at startup.
            String nextRun = Run("x").Split(new[] { "Which connection" }, StringSplitOptions.None)[0];
            // This finds connections 1 and 2 with their names and GUIDs, so the test needs a
            // machine with at least two network interfaces.
            MatchCollection nets = Regex.Matches(output, @"\n[12]: (\S+) \S+ \S+ (\S+) ");
            Assert.Equal(2, nets.Count);
            foreach (Match net in nets) {
                String shown = String.Format("\n{0}: {1}\n", net.Groups[1].Value, net.Groups[2].Value);
                Assert.Contains(shown, saved);
                Assert.Contains(shown, nextRun);
            }
        }

        [Fact]
        public void EmptyLineClearsSettings() {
            Run("1");
            Assert.EndsWith("Settings cleared.\nNo settings found in registry.\n", Run(""));
        }

        [Fact]
        public void RejectsInvalidNumberAndNumberPastTheList() {
            String invalid = Run("1 x");
            Assert.EndsWith("Invalid number.\n", invalid);
            // Run as nobody, the program must report that it could not open its key for writing.
            Assert.Contains("Failed to open registry key Software\\NetLocationMonitor for writing", Run("1", false));
            // the next run finds nothing saved, and is given the number after the last connection
            String output = Run((Regex.Matches(invalid, @"\n\d+: ").Count + 1).ToString());
            Assert.Contains("No settings found in registry.", output);
            Assert.Contains("Error saving settings", output);
        }
    }
}
