/*
 * Runs the program's commands through a TestMachine and checks exit codes, standard output and
 * standard error: the help text and its hidden internal commands, the errors for unknown commands
 * and stray arguments, the status of a stopped driver, and a scripted interactive session.
 */
using Xunit;

namespace Renrimex.RAMDisk.Tests
{
    /// <summary>
    /// The program's own jobs, run as a user runs them: help, status, interactive, and the errors the commands report.
    /// </summary>
    public class CliTests
    {
        [Fact]
        public void HelpListsThePublicCommandsButNotTheInternalOnes()
        {
            using (var machine = new TestMachine())
            {
                var help = machine.Run("help");

                Assert.Equal(0, help.ExitCode);
                // Each entry is matched with two leading spaces and one trailing space, so a name
                // found only inside other text does not pass.
                foreach (var command in new[] { "help, ?, usage", "status", "start", "stop", "interactive", "exit, quit" })
                {
                    Assert.Contains("  " + command + " ", help.Output);
                }
                Assert.DoesNotContain("install_cleanup", help.Output);
                Assert.DoesNotContain("clear_driver_store", help.Output);
                // Running with no arguments must print exactly the help text.
                Assert.Equal(help.Output, machine.Run().Output);
            }
        }

        [Fact]
        public void UnknownCommandsAndUnexpectedArgumentsAreErrors()
        {
            using (var machine = new TestMachine())
            {
                var unknown = machine.Run("frobnicate");
                var argument = machine.Run("status", "now");
                var exit = machine.Run("exit");

                Assert.Equal(1, unknown.ExitCode);
                Assert.Contains("Unknown command \"frobnicate\"", unknown.Error);
                Assert.Equal(1, argument.ExitCode);
                Assert.Contains("status does not take any arguments", argument.Error);
                // A rejected argument stops the command before it reports anything, so no status
                // line is printed.
                Assert.DoesNotContain("driver is", argument.Output);
                Assert.Contains("exit is only available in an interactive session", exit.Error);
            }
        }

        [Fact]
        public void StatusReportsTheStoppedDriverAndInvalidParameters()
        {
            using (var machine = new TestMachine())
            {
                var status = machine.Run("status");
                machine.SetParameter("SizeIn4kPages", 2048 * 256);
                var oversized = machine.Run("status");

                Assert.Equal("Renrimex RAMDisk driver is stopped", status.Output.Trim());
                Assert.Contains("Renrimex RAMDisk driver is stopped", oversized.Output);
                Assert.Contains("Some parameters are invalid:", oversized.Output);
                Assert.Contains("    Disk size must be between 6MB and 1023MB", oversized.Output);
            }
        }

        [Fact]
        public void AnInteractiveSessionRunsTypedCommandsUntilExit()
        {
            using (var machine = new TestMachine())
            {
                // The typed lines include a quoted command, which must run as help, and a lone
                // quote, which must not be reported as unknown; exit ends the session, so the
                // trailing status never runs.
                var session = machine.Type("status\n\"help\"\n\"\ninteractive\nexit\nstatus\n", "interactive");

                Assert.Equal(0, session.ExitCode);
                Assert.Contains("RAMDisk> Renrimex RAMDisk driver is stopped", session.Output);
                Assert.Contains("Usage: RAMDisk.exe <command>", session.Output);
                Assert.Contains("interactive is not available in an interactive session", session.Error);
                Assert.DoesNotContain("Unknown command", session.Error);
                // Splitting on the phrase and subtracting one counts how often it occurs: only the
                // first status may print it, which shows nothing after exit ran.
                Assert.Equal(1, session.Output.Split(new[] { "driver is stopped" }, System.StringSplitOptions.None).Length - 1);
            }
        }
    }
}
