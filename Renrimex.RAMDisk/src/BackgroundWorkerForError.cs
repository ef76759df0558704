using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;

namespace Renrimex.RAMDisk
{
    /// <summary>
    /// Polls for the system dialog that offers to format a disk and closes it. The poll runs on a
    /// BackgroundWorker until the dialog is found or the worker is cancelled.
    /// </summary>
    public class BackgroundWorkerForError
    {
        #region ImportingWin32pInvokeForCloseWindow

        /// <summary>
        /// WM_SYSCOMMAND is a constant defined in the Windows API with the value of 0x0112.
        /// </summary>
        public const Int32 WM_SYSCOMMAND = 0x0112;

        /// <summary>
        /// SC_CLOSE is a constant defined in the Windows API with the value of 0xF060.
        /// </summary>
        public const int SC_CLOSE = 0xF060;

        #region importing win32

        /// <summary>
        /// MessageBox Windows API call
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        [DllImportAttribute("user32.dll", EntryPoint = "MessageBox")]
        private static extern IntPtr MessageBox(
             IntPtr hWnd,
             String text,
             String caption,
             int options);

        /// <summary>
        /// FindWindow Windows API call
        /// </summary>
        /// <param name="lpClassName"></param>
        /// <param name="lpWindowName"></param>
        /// <returns></returns>
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// FindWindowEx Windows API call
        /// </summary>
        /// <param name="hwndParent"></param>
        /// <param name="hwndChildAfter"></param>
        /// <param name="lpszClass"></param>
        /// <param name="lpszWindow"></param>
        /// <returns></returns>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, String lpszClass, String lpszWindow);

        /// <summary>
        /// SendMessage Windows API call
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="Msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, UInt32 Msg, int wParam, int lParam);

        #endregion

        #endregion


        /// <summary>
        /// There is one worker per instance. RunWorkerAsync throws while the worker is busy, so a
        /// second start must wait until the first poll has ended.
        /// </summary>
        private BackgroundWorker backgroundWorker = new BackgroundWorker();

        public BackgroundWorkerForError()
        {
            // Without this, CancelAsync would throw and the poll could not be stopped.
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
        }

        /// <summary>
        /// Main method to start the message elimination
        /// </summary>
        public void StartMessageElimination()
        {
            // Returns at once, and the poll runs on a thread-pool thread.
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Delayed ending of the message elimination.
        /// </summary>
        public void EndMessageEliminationInFewSeconds()
        {
            // The poll keeps running for 8 seconds and is then cancelled, which gives the dialog
            // time to appear.
            StartEndTimer();
        }

        /// <summary>
        /// Ends the worker
        /// </summary>
        public void EndWorker()
        {
            // Cancellation is cooperative: the loop sees it on its next pass and returns without
            // closing anything.
            if (backgroundWorker.WorkerSupportsCancellation == true)
            {
                // Cancel the asynchronous operation.
                backgroundWorker.CancelAsync();
            }
        }

        /// <summary>
        /// This does the background work. 
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_DoWork(object Sender, DoWorkEventArgs e)
        {
            // Holds the dialog handle only when the loop ends by finding the button. After
            // cancellation the method returns before using it.
            IntPtr dialog = IntPtr.Zero;

            while (true)
            {
                // Checked once per pass, so a cancel takes effect after at most one sleep and one
                // window search.
                if (backgroundWorker.CancellationPending == true)
                {
                    e.Cancel = true;
                    return;
                }
                else
                {
                    // find the window with the caption Microsoft Windows that holds the format button.
                    Thread.Sleep(1);

                    // #32770 is the standard dialog window class. It is matched together with the
                    // caption.
                    string lpClassName = "#32770";
                    string lpWindowName = "Microsoft Windows";

                    // Only the first top-level window that matches is examined on each pass.
                    dialog = FindWindow(lpClassName, lpWindowName);

                    if (dialog != IntPtr.Zero)
                    {
                        string lpszClass = "DirectUIHWND";
                        string lpszWindow = "";
                        // The path to the button is DirectUIHWND, then its seventh CtrlNotifySink
                        // child, then a Button captioned Format Disk.
                        IntPtr directUi = FindWindowEx(dialog, IntPtr.Zero, lpszClass, lpszWindow);
                        if (directUi != IntPtr.Zero)
                        {
                            string lpszClass1 = "CtrlNotifySink";
                            string lpszWindow1 = "";
                            IntPtr sink1 = FindWindowEx(directUi, IntPtr.Zero, lpszClass1, lpszWindow1);

                            if (sink1 != IntPtr.Zero)
                            {
                                // Each call passes the previous sink as hwndChildAfter, which
                                // steps through the siblings in order. sink7 is the seventh.
                                IntPtr sink2 = FindWindowEx(directUi, sink1, lpszClass1, lpszWindow1);
                                if (sink2 != IntPtr.Zero)
                                {
                                    IntPtr sink3 = FindWindowEx(directUi, sink2, lpszClass1, lpszWindow1);
                                    if (sink3 != IntPtr.Zero)
                                    {
                                        IntPtr sink4 = FindWindowEx(directUi, sink3, lpszClass1, lpszWindow1);
                                        if (sink4 != IntPtr.Zero)
                                        {
                                            IntPtr sink5 = FindWindowEx(directUi, sink4, lpszClass1, lpszWindow1);
                                            if (sink5 != IntPtr.Zero)
                                            {
                                                IntPtr sink6 = FindWindowEx(directUi, sink5, lpszClass1, lpszWindow1);
                                                if (sink6 != IntPtr.Zero)
                                                {
                                                    IntPtr sink7 = FindWindowEx(directUi, sink6, lpszClass1, lpszWindow1);
                                                    if (sink7 != IntPtr.Zero)
                                                    {
                                                        string lpszClass3 = "Button";
                                                        string lpszWindow3 = "Format Disk";
                                                        // The caption must match, so a button worded
                                                        // differently is not found.
                                                        IntPtr formatButton = FindWindowEx(sink7, IntPtr.Zero, lpszClass3, lpszWindow3);
                                                        if (formatButton != IntPtr.Zero)
                                                        {
                                                            // This break is the only exit that reaches the close
                                                            // below. Cancellation returns before it.
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Close the top level window. Cannot use WindowClose event trigger from inside.
            SendMessage(dialog, WM_SYSCOMMAND, SC_CLOSE, 0);
        }

        /// <summary>
        /// Makes sure that the worker is ended after 8 secs.
        /// </summary>
        private void StartEndTimer()
        {
            // 8000 ms is 8 seconds. The timer raises Elapsed on a thread-pool thread.
            System.Timers.Timer timer = new System.Timers.Timer(8000);
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            // With AutoReset false, Elapsed fires only once.
            timer.AutoReset = false;
            timer.Enabled = true;
        }

        /// <summary>
        /// Ends the worker regardless of it's state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Only requests cancellation. If the poll has already ended, there is nothing left to
            // stop.
            EndWorker();
        }
    }
}
