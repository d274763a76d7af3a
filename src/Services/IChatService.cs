/*
 * The hub connection contract: connect, disconnect and send, with events for incoming messages,
 * payment notifications and a closed connection, each carrying MessageEventArgs.
 */
using System;
using System.Threading.Tasks;
using TelraLia.Events;

namespace TelraLia.Services
{
    public interface IChatService
    {
        event EventHandler<MessageEventArgs> OnReceivedMessage;
        event EventHandler<MessageEventArgs> OnConnectionClosed;
        event EventHandler<MessageEventArgs> OnReceivedPaiementNotification;
        bool IsConnected { get; set; }
        Task ConnectAsync();
        Task DisconnectAsync();
        Task SendMessageAsync(string user, string message);
    }
}
