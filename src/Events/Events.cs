using System;
using Prism.Events;
using Prism.Navigation;
using TelraLia.Models;

namespace TelraLia.Events
{
    /// <summary>
    /// A hub message, or "DECREMENTER" when a reply has been read.
    /// </summary>
    public class BadgeEvent : PubSubEvent<string>
    {
    }

    public class PaiementEvent : PubSubEvent<MessageEventArgs>
    {
    }

    public class AbonnementEvent : PubSubEvent<AbonnementEventArgs>
    {
    }

    public class LoginEvent : PubSubEvent<User>
    {
    }

    /// <summary>
    /// "ok" after a request was sent, "REFRESH" when the request list asks for a reload.
    /// </summary>
    public class OrdonnanceSentEvent : PubSubEvent<string>
    {
    }

    /// <summary>
    /// The reloaded request list, under "Items".
    /// </summary>
    public class LastRequestEnd : PubSubEvent<INavigationParameters>
    {
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message)
        {
            Message = message;
        }

        public MessageEventArgs(string message, bool succeed, AbonnementEventArgs abonnement) : this(message)
        {
            this.succeed = succeed;
            this.abonnement = abonnement;
        }

        public string Message { get; }
        public bool succeed { get; }
        public AbonnementEventArgs abonnement { get; }
    }

    /// <summary>
    /// The subscription state after a payment, as the hub sends it.
    /// </summary>
    public class AbonnementEventArgs : EventArgs
    {
        public bool IsValid { get; set; }
        public string TypeAbonnement { get; set; }
        public DateTime? DateAbonnement { get; set; }
        public DateTime? DateFinAbonnement { get; set; }
    }
}
