// Stand-in for Prism 4's Microsoft.Practices.Prism.Interactivity.InteractionRequest (not served by any registry here): the members this program calls.
using System;

namespace Microsoft.Practices.Prism.Interactivity.InteractionRequest
{
    /// <summary>A message for the user, with a title.</summary>
    public class Notification
    {
        public string Title { get; set; }

        public object Content { get; set; }
    }

    /// <summary>A question the user confirms or declines.</summary>
    public class Confirmation : Notification
    {
        public bool Confirmed { get; set; }
    }

    /// <summary>What a handler of <see cref="IInteractionRequest.Raised"/> receives: the request and what to call with the answer.</summary>
    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(Notification context, Action callback)
        {
            Context = context;
            Callback = callback;
        }

        public Notification Context { get; private set; }

        public Action Callback { get; private set; }
    }

    public interface IInteractionRequest
    {
        event EventHandler<InteractionRequestedEventArgs> Raised;
    }

    /// <summary>Hands a request to whoever listens; the callback runs when the listener answers.</summary>
    public class InteractionRequest<T> : IInteractionRequest where T : Notification
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        /// <summary>
        /// This stub has only the overload with a callback, where Prism also has Raise(context).
        /// </summary>
        public void Raise(T context, Action<T> callback)
        {
            Raised?.Invoke(this, new InteractionRequestedEventArgs(context, () => callback(context)));
        }
    }
}
