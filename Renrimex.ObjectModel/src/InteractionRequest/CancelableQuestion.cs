namespace Renrimex.ObjectModel.InteractionRequest
{
    /// <summary>
    /// InteractionRequest for the user to respond to a yes/no question.
    /// </summary>
    public class CancelableQuestion : Question
    {
        /// <summary>
        /// Set to true if the question was canceled instead of answered
        /// </summary>
        public bool Canceled { get; set; }
    }
}
