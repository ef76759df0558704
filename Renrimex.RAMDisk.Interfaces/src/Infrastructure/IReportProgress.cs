namespace Renrimex.RAMDisk.Interfaces.Infrastructure
{
    using System.Threading;
    using Renrimex.RAMDisk.Interfaces.Annotations;

    /// <summary>
    ///     Represents the progress of a background operation, as reported by the operation.
    /// </summary>
    [PublicAPI]
    public interface IReportProgress
    {
        /// <summary>
        /// The operation polls this token and stops once cancellation is requested, for example
        /// through IProgress.Cancel.
        /// </summary>
        CancellationToken CancellationToken { get; }

        bool ReportDue { get; }

        void ReportProgress(double progress);

        void ReportProgress(double progress, string status);

        void ReportProgress(string status);

        /// <summary>
        /// alwaysSkipWait lets a report through without waiting until one is due.
        /// </summary>
        void ReportProgress(string status, bool alwaysSkipWait);

        void ReportProgress(double progress, string status, bool alwaysSkipWait);

        void WaitUntilReportIsDue();
    }
}
