#region Using Statements
using System;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading;

using Renrimex.RAMDisk.Interfaces.Annotations;
using Renrimex.RAMDisk.Interfaces.Infrastructure;
#endregion

namespace Renrimex.ObjectModel
{
	/// <summary>
	/// Model used to describe a backround operation that can be used to track the progress of the
	/// operation and then notify the view when the operation has completed
	/// </summary>
	public static class BackgroundOperation
	{
		/// <summary>
		/// Milliseconds between progress reports. ReportDue and WaitUntilReportIsDue compare the
		/// stopwatch against it, so a worker that checks ReportDue sends at most about ten reports
		/// a second.
		/// </summary>
		private const int DefaultUpdateInterval = 100;

		/// <summary>
		/// Start the operation in the background.
		/// </summary>
		/// <param name="operation">Operation to execute in the background thread</param>
		/// <param name="completion">Operation to execute when primary operation has completed</param>
		/// <param name="logger">Logger to be passed around to client methods</param>
		public static IProgress Start<T>(Func<IReportProgress, IFormalLogger, T> operation, Action<IReportProgress, Task<T>> completion, IFormalLogger logger)
		{
			// Call on the thread that should receive completion and property changes; the
			// constructor captures that thread's synchronization context.
			return new TypedBackgroundOperation<T>(operation, completion, logger, DefaultUpdateInterval);
		}

		/// <summary>
		/// Class used to describe a background operation and its progress
		/// </summary>
		private class TypedBackgroundOperation<T> : DataModelBase<TypedBackgroundOperation<T>>, IProgress, IReportProgress
		{
			private readonly CancellationTokenSource _cts = new CancellationTokenSource();
			private readonly TaskFactory _taskFactory;
			private readonly int _updateInterval;
			private readonly Stopwatch _stopwatch;
			private readonly Thread _thread;

			private double _progress;
			private string _statusText;
			private bool _complete;

			public TypedBackgroundOperation(Func<IReportProgress, IFormalLogger, T> operation, Action<IReportProgress, Task<T>> completion, IFormalLogger logger, int updateInterval)
			{
				// Completion and queued reports run on this scheduler, so PropertyChanged is
				// raised on the creating thread. This throws when the calling thread has no
				// synchronization context.
				var eventLoopScheduler = TaskScheduler.FromCurrentSynchronizationContext();
				_taskFactory = new TaskFactory(eventLoopScheduler);
				// Remembered so that a report made on the creating thread is applied at once
				// instead of being queued.
				_thread = Thread.CurrentThread;
				_updateInterval = updateInterval;
				_stopwatch = new Stopwatch();
				// Started before the operation, so the first report becomes due one interval after
				// creation.
				_stopwatch.Start();
				// The token only stops the task from starting if Cancel comes first; once running,
				// the operation has to watch CancellationToken itself.
				var task = Task.Factory.StartNew(() => operation(this, logger), CancellationToken);
				// With no continuation options this runs whether the task finished, faulted or was
				// cancelled; completion reads the result or the exception from completedTask.
				task.ContinueWith(delegate(Task<T> completedTask)
					{
						try
						{
							if (completion != null)
								completion(this, completedTask);
						}
						finally
						{
							// In finally, so Complete turns true even when completion is null or
							// throws.
							Complete = true;
						}
					}, eventLoopScheduler);
			}

			private void Updated()
			{
				_stopwatch.Restart();
			}

			public double Progress
			{
				get { return _progress; }
				private set
				{
					if (value.Equals(_progress)) return;
					_progress = value;
					OnPropertyChanged(() => Progress);
				}
			}

			public string StatusText
			{
				get { return _statusText; }
				private set
				{
					if (value == _statusText) return;
					_statusText = value;
					OnPropertyChanged(() => StatusText);
				}
			}

			public bool Complete
			{
				get { return _complete; }
				private set
				{
					if (value.Equals(_complete)) return;
					_complete = value;
					OnPropertyChanged(() => Complete);
				}
			}

			public void Cancel()
			{
				_cts.Cancel();
			}

			private void MarshalProgress(double? progress, [Localizable(false)] string status, bool? complete)
			{
				// Setters, and so PropertyChanged, always run on the creating thread. A report
				// from another thread is applied after this call returns.
				if (Thread.CurrentThread.Equals(_thread))
					DoReportProgress(progress, status, complete);
				else
					_taskFactory.StartNew(() => DoReportProgress(progress, status, complete));

				// Restarted even when the report is only queued, so ReportDue measures time since
				// the last call, not since it was applied.
				Updated();
			}

			private void DoReportProgress(double? progress, [Localizable(false)] string status, bool? complete)
			{
				// A null argument leaves that value unchanged.
				if (progress.HasValue)
					Progress = progress.Value;
				if (status != null)
					StatusText = status;
				if (complete.HasValue)
					Complete = complete.Value;
			}

			#region IReportProgress Members

			public CancellationToken CancellationToken { get { return _cts.Token; } }

			/// <summary>
			/// True once the interval has passed since creation or the last report.
			/// </summary>
			public bool ReportDue { get { return _stopwatch.ElapsedMilliseconds >= _updateInterval; } }

			/// <summary>
			/// Report a new progress value for the ongoing operation
			/// </summary>
			public void ReportProgress(double progress)
			{
				MarshalProgress(progress, null, null);
			}

			/// <summary>
			/// Report a new progress value for the ongoing operation along with a description
			/// </summary>
			public void ReportProgress(double progress, [Localizable(false)] string status)
			{
				MarshalProgress(progress, status, null);
			}

			/// <summary>
			/// Update just the status text
			/// </summary>
			public void ReportProgress([Localizable(false)] string status)
			{
				MarshalProgress(null, status, null);
			}

			/// <summary>
			/// Used by the worker thread to indicate that the operation is complete
			/// </summary>
			public void ReportProgress([Localizable(false)] string status, bool complete)
			{
				MarshalProgress(null, status, complete);
			}

			/// <summary>
			/// Report a new progress value for the ongoing operation along with a description
			/// </summary>
			public void ReportProgress(double progress, [Localizable(false)] string status, bool complete)
			{
				MarshalProgress(progress, status, complete);
			}

			/// <summary>
			/// Wait until the interval has elapsed since the last update
			/// </summary>
			public void WaitUntilReportIsDue()
			{
				// With a 100 ms interval and 30 ms elapsed, this sleeps 70 ms. When the report is
				// already due the value is zero or negative and nothing waits. The upper bound
				// keeps the cast to int in range.
				var msToWait = _updateInterval - _stopwatch.ElapsedMilliseconds;
				if (msToWait > 0 && msToWait <= int.MaxValue)
					Thread.Sleep((int)msToWait);
			}

			#endregion
		}
	}
}
