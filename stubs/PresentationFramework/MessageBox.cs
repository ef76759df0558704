// Stand-in for WPF's PresentationFramework (System.Windows.MessageBox), which Mono lacks: no window opens; the message goes to the console.
namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4
    }

    public enum MessageBoxImage
    {
        None = 0,
        Hand = 16
    }

    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    public static class MessageBox
    {
        /// <summary>Writes the message to standard error; nobody can answer it, so the result is None.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.Error.WriteLine("{0}: {1}", caption, messageBoxText);
            return MessageBoxResult.None;
        }
    }
}
