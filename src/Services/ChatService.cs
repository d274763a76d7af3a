/*
 * Wraps one SignalR connection to the server's chat hub, forwarding its two server calls as .NET
 * events and tracking in IsConnected whether the connection is started. ConnectAsync,
 * DisconnectAsync and the connection's Closed handler share the disconnecting flag, which decides
 * whether a close is followed by a reconnect attempt.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using TelraLia.Events;
using System;
using Xamarin.Essentials;

namespace TelraLia.Services
{
    public class ChatService: IChatService
    {
        HubConnection hubConnection;
        public event EventHandler<MessageEventArgs> OnReceivedMessage;
        public event EventHandler<MessageEventArgs> OnConnectionClosed;
        public event EventHandler<MessageEventArgs> OnReceivedPaiementNotification;
        public bool IsConnected { get; set; }

        /// <summary>
        /// Called through AccessTokenProvider each time the connection needs a token, so a token
        /// stored after login is used on the next start. It yields null when none is stored.
        /// </summary>
        public async Task<string> _myAccessToken()
        {
            return await SecureStorage.GetAsync("oauth_token");
        }

        Random random = new Random();

        // Set by DisconnectAsync and cleared by ConnectAsync, so a close asked for is not undone.
        bool disconnecting;

        public ChatService()
        {
            hubConnection = new HubConnectionBuilder()
                .WithUrl(Config.ApiUrl + "/hubs/chat",
                options =>
                {
                    options.AccessTokenProvider = async () =>
                    {
                        return await _myAccessToken();
                    };
                })
                .Build();

            // After a close that DisconnectAsync did not ask for, one reconnect attempt is made.
            // If it fails, no further attempt comes from here.
            hubConnection.Closed += async (error) =>
            {
                OnConnectionClosed?.Invoke(this,
                       new MessageEventArgs("Connection closed..."));
                IsConnected = false;
                // random.Next(0, 5) yields 0 to 4, so the wait is 0, 1, 2, 3 or 4 whole seconds.
                await Task.Delay(random.Next(0, 5) * 1000);
                // Checked after the wait, so a DisconnectAsync during the delay still cancels the
                // attempt.
                if (disconnecting) return;
                try
                {
                    await ConnectAsync();
                }
                catch (Exception)
                {
                }

            };

            // The user argument is dropped; only the message text reaches subscribers.
            hubConnection.On<string, string>("ReceiveMessage", (user, message) =>
            {
                OnReceivedMessage?.Invoke(this,
                    new MessageEventArgs(message));
            });
            hubConnection.On<string, string, bool, AbonnementEventArgs>("ReceivePaiementNotification", (user, message, succeed, abonnement) =>
            {
                OnReceivedPaiementNotification?.Invoke(this,
                    new MessageEventArgs(message, succeed, abonnement));
            });
        }

        public async Task ConnectAsync()
        {
            disconnecting = false;
            if (IsConnected) return;

            try
            {
                // A failed start is swallowed and leaves IsConnected false, which is the only sign
                // of failure a caller gets.
                await hubConnection.StartAsync();
                IsConnected = true;
            }
            catch (Exception)
            {
            }
        }

        public async Task DisconnectAsync()
        {
            disconnecting = true;
            if (!IsConnected) return;
            // StopAsync raises Closed, and because disconnecting is already true the handler skips
            // its reconnect.
            await hubConnection.StopAsync();
            IsConnected = false;
        }

        public async Task SendMessageAsync(string user, string message)
        {
            // Sends fail at once while disconnected instead of waiting for a connection.
            if (!IsConnected)
            {
                throw new InvalidOperationException("Not connected");
            }

            await hubConnection.InvokeAsync("SendMessage", user, message);
        }
    }
}
