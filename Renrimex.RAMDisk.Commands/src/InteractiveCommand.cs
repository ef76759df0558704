/*
 * Command that runs an interactive read-and-run loop until the exit command clears
 * Host.Interactive or input ends. Each line is split into words by the quote-aware Parse below;
 * the first word is the command and the rest are its arguments, passed to Host.DoCommand. It is
 * marked immediate-only and refuses to run when the host is non-interactive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Text;
using Renrimex.RAMDisk.Interfaces.Annotations;

namespace Renrimex.RAMDisk.Commands
{
    [NonInteractiveCommand("interactive", "Start an interactive session.")]
    internal class InteractiveCommand : ZeroArgCommand
    {
        [ImportingConstructor]
        public InteractiveCommand([NotNull] ICommandHost host) : base(host) {}

        protected override bool DoExecute(string[] args)
        {
            if (Host.NonInteractive)
                return false;
            try
            {
                Host.Interactive = true;
                // The loop reads the shared flag again after every command, so "exit" ends it
                // after that command returns.
                while (Host.Interactive)
                {
                    var line = Host.PromptForCommand();
                    if (line == null)
                        break;
                    line = line.Trim();
                    if (String.IsNullOrEmpty(line))
                        continue;
                    // A line made only of the Ctrl+D character is treated as "exit".
                    if (line.Equals("\x04", StringComparison.Ordinal))
                        line = "exit";
                    // A line of only an empty quoted string yields one empty word, which is then
                    // used as the command name.
                    var words = Parse(line).GetEnumerator();
                    if (!words.MoveNext())
                        continue;
                    var command = words.Current;
                    var arguments = new List<string>();
                    while (words.MoveNext())
                    {
                        arguments.Add(words.Current);
                    }
                    Host.DoCommand(command, arguments.ToArray());
                }
                return true;
            }
            finally
            {
                // The flag is reset even when a command throws, so the host never stays marked as
                // interactive.
                Host.Interactive = false;
            }
        }

        [NotNull]
        private static IEnumerable<string> Parse([NotNull] string line)
        {
            var buffer = new StringBuilder();
            var inWord = false;
            var inQuote = false;
            foreach (var ch in line.ToCharArray())
            {
                if (!inWord)
                {
                    if (Char.IsWhiteSpace(ch))
                    {
                        continue;
                    }
                    // A new word starts at its first non-whitespace character, which may itself be
                    // an opening quote.
                    buffer.Clear();
                    inWord = true;
                }
                else if (!inQuote && Char.IsWhiteSpace(ch))
                {
                    yield return buffer.ToString();
                    inWord = false;
                    continue;
                }
                // A quote in the middle of a word opens quoting without splitting, so ab"c d"
                // yields the single word abc d.
                if (ch == '\x0022')
                {
                    if (inQuote)
                    {
                        inQuote = false;
                        inWord = false;
                        yield return buffer.ToString();
                        continue;
                    }
                    inQuote = true;
                }
                else
                {
                    buffer.Append(ch);
                }
            }
            // Flushes the last word when the line ends without trailing whitespace or a closing
            // quote; an empty buffer here is not yielded.
            if (inWord && buffer.Length > 0)
            {
                yield return buffer.ToString();
            }
        }
    }
}
