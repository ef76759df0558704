namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    using System;

    /// <summary>
    ///     A validation error of one property; errors sort by their message.
    /// </summary>
    public class ErrorInfo : IComparable<ErrorInfo>
    {
        public ErrorInfo(string key, string message)
        {
            Key = key;
            Message = message;
        }

        public string Key { get; private set; }

        public string Message { get; private set; }

        /// <summary>
        /// A null other sorts first. Key is ignored, so two errors with the same message compare
        /// equal, and the order follows the current culture.
        /// </summary>
        public int CompareTo(ErrorInfo other)
        {
            return other == null ? 1 : String.Compare(Message, other.Message, StringComparison.CurrentCulture);
        }
    }
}
