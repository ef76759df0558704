using Microsoft.Practices.Prism.Interactivity.InteractionRequest;

namespace Renrimex.ObjectModel.InteractionRequest
{
    /// <summary>
    /// InteractionRequest for the user to respond to a yes/no question.
    /// </summary>
    /// <remarks>
    /// Use the Info instance to specify the Question text and caption.
    /// The Title is the caption and the Content is the question text
    /// </remarks>
    public class Question : Confirmation
    {
    }
}
