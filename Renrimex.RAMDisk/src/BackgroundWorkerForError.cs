using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;

namespace Renrimex.RAMDisk
{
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


        private BackgroundWorker backgroundWorker = new BackgroundWorker();

        public BackgroundWorkerForError()
        {
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
        }

        /// <summary>
        /// Main method to start the message elimination
        /// </summary>
        public void StartMessageElimination()
        {
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Delayed ending of the message elimination.
        /// </summary>
        public void EndMessageEliminationInFewSeconds()
        {
            StartEndTimer();
        }

        /// <summary>
        /// Ends the worker
        /// </summary>
        public void EndWorker()
        {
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
            IntPtr wh1 = IntPtr.Zero;

            while (true)
            {
                if (backgroundWorker.CancellationPending == true)
                {
                    e.Cancel = true;
                    return;
                }
                else
                {
                    // find the window with the caption Microsoft Windows that holds the format button.
                    Thread.Sleep(1);

                    string lpClassName = "#32770";
                    string lpWindowName = "Microsoft Windows";

                    wh1 = FindWindow(lpClassName, lpWindowName);

                    if (wh1 != IntPtr.Zero)
                    {
                        string lpszClass = "DirectUIHWND";
                        string lpszWindow = "";
                        IntPtr wh2 = FindWindowEx(wh1, IntPtr.Zero, lpszClass, lpszWindow);
                        if (wh2 != IntPtr.Zero)
                        {
                            string lpszClass1 = "CtrlNotifySink";
                            string lpszWindow1 = "";
                            IntPtr wh5 = FindWindowEx(wh2, IntPtr.Zero, lpszClass1, lpszWindow1);

                            if (wh5 != IntPtr.Zero)
                            {
                                IntPtr wh4 = FindWindowEx(wh2, wh5, lpszClass1, lpszWindow1);
                                if (wh4 != IntPtr.Zero)
                                {
                                    IntPtr wh8 = FindWindowEx(wh2, wh4, lpszClass1, lpszWindow1);
                                    if (wh8 != IntPtr.Zero)
                                    {
                                        IntPtr wh6 = FindWindowEx(wh2, wh8, lpszClass1, lpszWindow1);
                                        if (wh6 != IntPtr.Zero)
                                        {
                                            IntPtr wh7 = FindWindowEx(wh2, wh6, lpszClass1, lpszWindow1);
                                            if (wh7 != IntPtr.Zero)
                                            {
                                                IntPtr wh11 = FindWindowEx(wh2, wh7, lpszClass1, lpszWindow1);
                                                if (wh11 != IntPtr.Zero)
                                                {
                                                    IntPtr wh9 = FindWindowEx(wh2, wh11, lpszClass1, lpszWindow1);
                                                    if (wh9 != IntPtr.Zero)
                                                    {
                                                        string lpszClass3 = "Button";
                                                        string lpszWindow3 = "Format Disk";
                                                        IntPtr wh10 = FindWindowEx(wh9, IntPtr.Zero, lpszClass3, lpszWindow3);
                                                        if (wh10 != IntPtr.Zero)
                                                        {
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
            SendMessage(wh1, WM_SYSCOMMAND, SC_CLOSE, 0);
        }

        /// <summary>
        /// Makes sure that the worker is ended after 8 secs.
        /// </summary>
        private void StartEndTimer()
        {
            System.Timers.Timer _timer = new System.Timers.Timer(8000);
            _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
            _timer.AutoReset = false;
            _timer.Enabled = true;
        }

        /// <summary>
        /// Ends the worker regardless of it's state.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            EndWorker();
        }
    }
}
