/*
 * Exercises the shared utility library on its own: typed app settings looked up by property name,
 * word wrapping, spoken time spans and the file log's level filter. The setting properties pass an
 * expression naming themselves, so the key searched for is the property name.
 */
using System;
using System.IO;
using System.Linq;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.Utilities;
using Xunit;

namespace Renrimex.RAMDisk.Tests
{
    public class UtilitiesTests
    {
        /// <summary>
        /// GetAppSetting only inspects the lambda for the property name, because invoking it would
        /// call this same getter again.
        /// </summary>
        private static bool TestFlag => AppSettings.GetAppSetting(() => TestFlag);

        private static int TestNumber => AppSettings.GetAppSetting(() => TestNumber);

        private static string TestText => AppSettings.GetAppSetting(() => TestText);

        /// <summary>
        /// Nothing is stored under this name, so the type's default value, 0, comes back.
        /// </summary>
        private static int MissingNumber => AppSettings.GetAppSetting(() => MissingNumber);

        [Fact]
        public void AppSettingsReadsTypedValuesByPropertyName()
        {
            Assert.True(TestFlag);
            Assert.Equal(42, TestNumber);
            Assert.Equal("some text", TestText);
            Assert.Equal(0, MissingNumber);
        }

        [Fact]
        public void WordWrapBreaksBetweenWordsKeepsBlankLinesAndCutsLongWords()
        {
            // At width 8, "The disk" fits exactly, but "too large" has 9 characters, so it splits
            // at the space.
            Assert.Equal(new[] { "The disk", "size is", "too", "large" }, StringUtilities.WordWrap("The disk size is too large", 8));
            // "abcdefgh" has no space within 5 characters, so it is cut to "abcde" and "fgh", and
            // the blank line between the newlines is kept as "".
            Assert.Equal(new[] { "abcde", "fgh", "", "x" }, StringUtilities.WordWrap("abcdefgh\n\nx", 5));
            // Each input line is wrapped separately and the results are joined into one list.
            Assert.Equal(new[] { "one", "two", "three" }, StringUtilities.WordWrap(new[] { "one two", "three" }, 5));
        }

        [Fact]
        public void TimeSpanStringNamesEachNonZeroUnit()
        {
            // 3601 seconds is 1 hour, 0 minutes and 1 second, and the zero unit is left out.
            Assert.Equal("1 hour 1 second", StringUtilities.TimeSpanString(3601));
            Assert.Equal("2 minutes", StringUtilities.TimeSpanString(120));
            Assert.Equal("0 seconds", StringUtilities.TimeSpanString(0));
        }

        [Fact]
        public void FileLogHonoursTheLevelSet()
        {
            var log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "current.log");
            var logger = DefaultLogManager.LoggerFor(typeof(UtilitiesTests));
            // The unique marker picks out this test's lines from a log that other code also writes
            // to.
            var marker = Guid.NewGuid().ToString("N");

            DefaultLogManager.SetFileLogLevel(LogLevel.Warn);
            logger.Info("hidden {0}", marker);
            logger.Warn("shown {0}", marker);
            // Flushing first ensures both calls have reached current.log before it is read.
            DefaultLogManager.FlushLog();

            var lines = File.ReadAllLines(log).Where(l => l.Contains(marker)).ToList();
            Assert.Single(lines);
            // Each line is pipe-separated, with the level, then the logger's full type name, then
            // the message.
            Assert.Contains("|WARN|Renrimex.RAMDisk.Tests.UtilitiesTests|shown", lines[0]);
        }
    }
}
