using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Renrimex.ObjectModel;
using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
using Renrimex.RAMDisk.Interfaces.Models;

namespace Renrimex.RAMDisk
{
    public sealed partial class Volume
    {
        /// <summary>
        /// The list of preferred file system choices 
        /// </summary>
        private static readonly List<FormatFileSystem> DefaultFilesystemPriority = new List<FormatFileSystem>
        {
            FormatFileSystem.NTFS,
            FormatFileSystem.VFAT,
            FormatFileSystem.FAT,
            FormatFileSystem.FAT32,
            FormatFileSystem.WindowsReadyCache
        };

        /// <summary>
        /// Determine the actual displayed character for FAT12 and FAT16 volume labels.
        /// (Not used with FAT32 volumes.)
        /// </summary>
        /// <param name="c">The character.</param>
        /// <returns>
        /// true if [is valid fat character] [the specified c]; otherwise, false.
        /// </returns>
        private static bool IsValidFatChar(char c)
        {
            // Accepts ASCII letters of both cases, digits, character codes 128 to 255 and the
            // listed punctuation. Everything else, including tab and control characters, is
            // rejected.
            return (c >= 'A' && c <= 'Z') ||
                   (c >= 'a' && c <= 'z') ||
                   (c >= '0' && c <= '9') ||
                   (c >= 128 && c <= 255) ||
                   (" !#$%&'()-@^_`{}~".IndexOf(c) >= 0);
        }
    }

    /// <summary>
    /// Data class for a RAMDisk Volume that extends the <see cref="System.ComponentModel.INotifyPropertyChanged"/> interface
    /// </summary>
    public sealed partial class Volume
    {
        #region IDataErrorInfo implementation

        /// <summary>
        /// Implements IDataErrorInfo.Item[] by delegation
        /// </summary>
        /// <param name="columnName">Property name to check for validation failure</param>
        /// <returns>Validation error message, or string.Empty</returns>
        string IDataErrorInfo.this[string columnName]
        {
            get { return ColumnError(columnName); }
        }

        /// <summary>
        /// Gets an empty string; errors are reported per property
        /// </summary>
        string IDataErrorInfo.Error
        {
            // Always empty. Errors are only reported per property through the indexer, so callers
            // must query each property.
            get { return string.Empty; }
        }

        #endregion IDataErrorInfo implementation

        /// <summary>
        /// Gets the distinct validation error messages of this instance
        /// </summary>
        IEnumerable<string> IExtendedErrorInfo.DistinctErrorMessages
        {
            get { return DistinctErrorMessages; }
        }

        /// <summary>
        /// Releases the listeners on the platform details and the license
        /// </summary>
        /// <param name="disposing">true when called from Dispose</param>
        protected override void Dispose(bool disposing)
        {
            // The flag makes a repeated Dispose skip the clearing. It is only set on the disposing
            // path.
            if (disposing && !_disposed)
            {
                // Assigned through the properties rather than the fields, so whatever the setters
                // do when a value is replaced also runs here.
                PlatformDetails = null;
                License = null;
                _disposed = true;
            }
            // Always reached, even when already disposed or when disposing is false.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Formats the character for display in a message
        /// </summary>
        private static string DisplayCharacter(char c)
        {
            // A tab would be invisible inside quotes, so it gets a marker. Any other character is
            // quoted, so 'x' becomes "'x'".
            return c == '\t'
                ? "[TAB]"
                : string.Format(CultureInfo.InvariantCulture, "'{0}'", c);
        }

        /// <summary>
        /// Raised for every kind of change to the underlying collection, whatever the action.
        /// </summary>
        private void OnFileSystemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) { OnPropertyChanged(() => FileSystemsSupported); }
    }
}
