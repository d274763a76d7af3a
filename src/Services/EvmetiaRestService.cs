/*
 * Calls the app's REST API and a payment endpoint through one shared HttpClient, deserializing
 * JSON replies with Newtonsoft and turning most failures into null, false or cached data plus a
 * toast rather than exceptions. Lookups cache results in the MonkeyCache Barrel keyed by URL path
 * and answer from it offline or while unexpired. Authenticated calls copy the token kept under
 * "oauth_token" in SecureStorage into the client's default Authorization header, and Login,
 * Register and RefreshToken write a new token there. The constructor relays chat-hub events to
 * Prism's event aggregator and ties the hub connection to network changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Prism.Navigation;
using Prism.Events;
using Newtonsoft.Json;
using System.Net;
using TelraLia.Models;
using MonkeyCache.SQLite;
using Xamarin.Essentials;
using TelraLia.Helpers;
using FFImageLoading;
using TelraLia.Events;
using Acr.UserDialogs;

namespace TelraLia.Services
{
    public class EvmetiaRestService : IEvmetiaRestService
    {
        /// <summary>
        /// One client serves every request, so an Authorization header set by one method stays in
        /// DefaultRequestHeaders for all later requests, including ones that set none themselves.
        /// </summary>
        HttpClient client;

        protected IChatService _chat;
        JsonSerializer _serializer;
        EventHandler<MessageEventArgs> ReceivedMessageHandler;
        EventHandler<MessageEventArgs> ReceivedPaiementNotificationHandler;
        EventHandler<MessageEventArgs> ConnectionClosedHandler;
        public IUserDialogs dlg { get; set; }
        INavigationService nav { get; set; }
        IEventAggregator eA { get; set; }
        readonly string loadingMessage = "Loading";
        public EvmetiaRestService(INavigationService navigationService,
                                  IEventAggregator eventAggregator,
                                  IChatService chat,
                                  IUserDialogs userDialogs)
        {
            client = new HttpClient();
            nav = navigationService;
            dlg = userDialogs;
            eA = eventAggregator;
            _serializer = new JsonSerializer();
            _chat = chat;

            // Only the message text goes to BadgeEvent; the chat service has already dropped the
            // sender name.
            ReceivedMessageHandler = (sender, args) =>
            {
                eA.GetEvent<BadgeEvent>().Publish(args.Message);
            };
            _chat.OnReceivedMessage += ReceivedMessageHandler;
            ReceivedPaiementNotificationHandler = (sender, args) =>
            {
                // The whole MessageEventArgs is published, so subscribers get the message together
                // with the success flag and subscription data.
                eA.GetEvent<PaiementEvent>().Publish(args);
            };
            _chat.OnReceivedPaiementNotification += ReceivedPaiementNotificationHandler;
            ConnectionClosedHandler = (sender, args) =>
            {
            };
            _chat.OnConnectionClosed += ConnectionClosedHandler;

            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        /// <summary>
        /// The handler is async void, so any exception must be caught here because nothing awaits
        /// it. Only NetworkAccess.Internet counts as online; None, Local, ConstrainedInternet and
        /// Unknown all disconnect. Disconnecting sets the chat service's disconnecting flag, so its
        /// own reconnect attempt stands down.
        /// </summary>
        async void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            try
            {
                if (e.NetworkAccess == NetworkAccess.Internet)
                    await _chat.ConnectAsync();
                else
                    await _chat.DisconnectAsync();
            }
            catch { }
        }
        public async Task<List<TypeAbonnementDto>> GetTypeAbonnements()
        {
            var uri = new Uri(string.Format(Config.ApiUrl + @"/api/TypeAbonnements", string.Empty));

            // Offline, the cached list is returned as is, even if expired, and no toast appears.
            // It is null when nothing was ever cached.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return Barrel.Current.Get<List<TypeAbonnementDto>>(uri.AbsolutePath);
            }
            // Online with a fresh entry, no request is made; a network call happens only once the
            // 30-day entry has expired.
            if (!Barrel.Current.IsExpired(uri.AbsolutePath)) return Barrel.Current.Get<List<TypeAbonnementDto>>(uri.AbsolutePath);

            HttpResponseMessage response = null;
            // Preloaded with whatever Barrel still holds under the key, so a failed request or a
            // non-success status still returns the last stored list.
            var data = Barrel.Current.Get<List<TypeAbonnementDto>>(uri.AbsolutePath);

            try
            {
                response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var streamReader = new StreamReader(stream))
                    using (var jsonreader = new JsonTextReader(streamReader))
                    {
                        data = _serializer.Deserialize<List<TypeAbonnementDto>>(jsonreader);
                        // Save the HTTP response to disk for 30 days
                        Barrel.Current.Add(uri.AbsolutePath, data, TimeSpan.FromDays(30));
                    }
                }
            }
            catch (Exception e)
            {
                // Handle error Acr.UserDialogs
                HandleErrors(e);
            }

            return data;
        }

        /// <summary>
        /// Unlike the other lookups, it skips the offline and expiry checks and always tries the
        /// network. The Barrel copy is used only as a fallback when the request fails or returns a
        /// non-success status.
        /// </summary>
        public async Task<List<OrdonnanceDto>> GetOrdonnances()
        {
            var uri = new Uri(string.Format(Config.ApiUrl + @"/api/Ordonnances", string.Empty));
            HttpResponseMessage response = null;
            var data = Barrel.Current.Get<List<OrdonnanceDto>>(uri.AbsolutePath);
            try
            {
                // The token is read on each call, so one just saved by Login or RefreshToken takes
                // effect at once.
                var token = await SecureStorage.GetAsync("oauth_token");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var streamReader = new StreamReader(stream))
                    using (var jsonreader = new JsonTextReader(streamReader))
                    {
                        data = _serializer.Deserialize<List<OrdonnanceDto>>(jsonreader);
                        // Written under a literal key, while the fallback read uses
                        // uri.AbsolutePath; the two are the same string only when Config.ApiUrl
                        // has no path of its own. The entry lasts one day.
                        Barrel.Current.Add("/api/Ordonnances", data, TimeSpan.FromDays(1));
                    }
                }
            }
            catch (Exception e)
            {
                HandleErrors(e);
            }
            return data;
        }

        /// <summary>
        /// Pass-through to the chat service, which swallows start failures, so this completes
        /// normally even when the hub stays down.
        /// </summary>
        public async Task ConnectToHub()
        {
            await _chat.ConnectAsync();
        }

        /// <summary>
        /// Also sets the chat service's disconnecting flag, so the hub stays closed until
        /// ConnectToHub runs or network access returns.
        /// </summary>
        public async Task DisconnectFromHub()
        {
            await _chat.DisconnectAsync();
        }

        /// <summary>
        /// Returns the deserialized User on success and null otherwise. The loading dialog shown
        /// first is hidden in finally, so it closes on every path, including exceptions.
        /// </summary>
        public async Task<User> Login(LoginDto item)
        {
            var uri = new Uri(string.Format(Config.ApiUrl + @"/api/Account/token", string.Empty));
            dlg.ShowLoading(loadingMessage);

            HttpResponseMessage response = null;
            User currentUser = null;

            try
            {
                // The username is stored before the request, so it is kept even when the login
                // then fails.
                await SecureStorage.SetAsync("username", item.Username);

                // Get the position as soon as possible
                await Utils.getLocation();

                // If the awaited location lookup throws, control jumps to the catch before
                // anything is posted; exception text naming Essentials.Geolocation gets the GPS
                // toast.
                var json = JsonConvert.SerializeObject(item);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                response = await client.PostAsync(uri, content);

                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var reader = new StreamReader(stream))
                    using (var jsonreader = new JsonTextReader(reader))
                    {
                        currentUser = _serializer.Deserialize<User>(jsonreader);
                        // Authenticated calls and the chat hub's token provider read the token
                        // from here. The User is cached as CurrentUser for 30 days, and
                        // RefreshToken relies on that entry.
                        await SecureStorage.SetAsync("oauth_token", currentUser.token);

                        Barrel.Current.Add("CurrentUser", currentUser, TimeSpan.FromDays(30));
                    }
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    // A 404 is reported as wrong credentials; any other non-success status gets
                    // the generic no-connection alert. Both alerts are awaited, so the method
                    // returns only after the user dismisses them.
                    await dlg.AlertAsync("Utilisateur ou mot de passe incorect!", "Login Error", "Okay");

                }
                else
                {
                    await dlg.AlertAsync("Pas de connexion ou serveur inaccessible", "Login Error", "Okay");
                }
            }
            catch (Exception e)
            {
                // Handle error Acr.UserDialogs
                HandleErrors(e);
            }
            finally
            {
                dlg.HideLoading();
            }

            return currentUser;
        }
        /// <summary>
        /// Offline, or while the CurrentUser entry is younger than 30 days, the cached User comes
        /// back without any request, so the server is contacted only after that entry expires. A
        /// failed refresh returns null, not the cached User.
        /// </summary>
        public async Task<User> RefreshToken()
        {
            var uri = new Uri(string.Format(Config.ApiUrl + @"/api/Account/refreshtoken", string.Empty));
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return Barrel.Current.Get<User>("CurrentUser");
            }
            if (!Barrel.Current.IsExpired("CurrentUser"))
                return Barrel.Current.Get<User>("CurrentUser");

            dlg.ShowLoading(loadingMessage);

            HttpResponseMessage response = null;
            User currentUser = null;

            try
            {
                // Get the position as soon as possible
                await Utils.getLocation();

                // The body is empty; the only credential sent is the bearer token set below.
                var content = new StringContent(string.Empty, Encoding.UTF8, "application/json");

                var token = await SecureStorage.GetAsync("oauth_token");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                response = await client.PostAsync(uri, content);

                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var reader = new StreamReader(stream))
                    using (var jsonreader = new JsonTextReader(reader))
                    {
                        currentUser = _serializer.Deserialize<User>(jsonreader);
                        // The new token replaces the old one, and CurrentUser gets a fresh 30
                        // days, so calls within that window are answered from the cache.
                        await SecureStorage.SetAsync("oauth_token", currentUser.token);
                        Barrel.Current.Add("CurrentUser", currentUser, TimeSpan.FromDays(30));
                    }
                }
            }
            catch (Exception e)
            {
                // Handle error Acr.UserDialogs
                HandleErrors(e);
            }
            finally
            {
                dlg.HideLoading();
            }

            return currentUser;
        }

        /// <summary>
        /// Matches on e.ToString(), which includes the exception type, message, inner exceptions
        /// and stack trace, so a wrapped SocketException still matches. The checks run in order and
        /// each match overwrites message, so the last match wins: text containing both
        /// "SocketException" and "Essentials.Geolocation" shows the GPS toast. When nothing
        /// matches, no message is shown at all.
        /// </summary>
        void HandleErrors(Exception e)
        {
            string message = null;
            if (e.ToString().Contains("connect failed") || e.ToString().Contains("NoRouteToHostException")
                                                        || e.ToString().Contains("SocketException"))
            {
                message = "Vérifiez votre connection internet";
            }
            if (e.ToString().Contains("Connection time out"))
            {
                message = "Délai de connexion expiré. Vérifiez votre connection internet!";
            }
            if (e.ToString().Contains("Essentials.Geolocation"))
            {
                message = "Veuillez activer le GPS (la localisation)\npour que l'application puisse trouver les pharmacies les plus proches!";
            }

            if (!String.IsNullOrEmpty(message))
                dlg.Toast(message, TimeSpan.FromSeconds(3));
        }

        /// <summary>
        /// ville fills {0} in the path, so each city gets its own cache entry; ville "abc" gives a
        /// key ending in "/api/PharmacieGardes/abc". The loading dialog appears only when a request
        /// is actually going to be made.
        /// </summary>
        public async Task<List<Pharmacie>> GetPharmacieGarde(string ville)
        {
            var uri = new Uri(string.Format(Config.ApiUrl + @"/api/PharmacieGardes/{0}", ville));
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return Barrel.Current.Get<List<Pharmacie>>(uri.AbsolutePath);
            }
            if (!Barrel.Current.IsExpired(uri.AbsolutePath)) return Barrel.Current.Get<List<Pharmacie>>(uri.AbsolutePath);


            dlg.ShowLoading(loadingMessage);

            HttpResponseMessage response = null;
            var data = Barrel.Current.Get<List<Pharmacie>>(uri.AbsolutePath);

            try
            {
                response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var streamReader = new StreamReader(stream))
                    using (var jsonreader = new JsonTextReader(streamReader))
                    {
                        data = _serializer.Deserialize<List<Pharmacie>>(jsonreader);
                        // Save the HTTP response to disk for 1 day
                        Barrel.Current.Add(uri.AbsolutePath, data, TimeSpan.FromDays(1));
                    }
                }
            }
            catch (Exception e)
            {
                // Handle error Acr.UserDialogs
                HandleErrors(e);
            }
            finally
            {
                dlg.HideLoading();
            }
            return data;
        }
        /// <summary>
        /// Sends a multipart form with an optional "image" part and a "json" part holding the
        /// serialized ord. Returns true on success and throws NoSubscriptionException on 404. Any
        /// other status or handled exception returns false.
        /// </summary>
        public async Task<bool> PostOrdonnance(OrdonnanceDto ord)
        {
            string url = (Config.ApiUrl + @"/api/Ordonnances");
            dlg.ShowLoading(loadingMessage);

            HttpResponseMessage response = null;
            bool result = false;

            try
            {
                byte[] stream = null;
                

                MultipartFormDataContent content = new MultipartFormDataContent();

                // Without a FileName, only the JSON part is sent.
                if (ord.FileName != null)
                {
                    Stream resizedImage;

                    var imagepath = ord.FileName;
                    // The picture is downsampled with 800 as the target size and re-encoded as
                    // JPEG at quality 80 before upload.
                    resizedImage = await ImageService.Instance.LoadFile(imagepath).DownSample(800).AsJPGStreamAsync(80);

                    // Copying into a MemoryStream yields a byte array whose length can be set as
                    // ContentLength. The source stream is disposed once copied.
                    using (var memoryStream = new MemoryStream())
                    {
                        resizedImage.CopyTo(memoryStream);
                        resizedImage.Dispose();
                        stream = memoryStream.ToArray();
                    }

                    var fileContent = new ByteArrayContent(stream)
                    {
                        Headers =
                        {
                            ContentLength = stream.Length,
                            ContentType = new MediaTypeHeaderValue("image/jpeg")
                        }
                    };

                    // This overwrites the caller's ord.FileName with the bare file name. Because
                    // it runs before serialization, the JSON part carries a name such as "a.jpg"
                    // rather than the full device path.
                    ord.FileName = Path.GetFileName(ord.FileName);
                    content.Add(fileContent, "image", ord.FileName);

                    

                }
                var ordonnanceInfo = new StringContent(JsonConvert.SerializeObject(ord));
                content.Add(ordonnanceInfo, "json");
                var token = await SecureStorage.GetAsync("oauth_token");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                response = await client.PostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    result = true;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    // Thrown inside try, so the finally still hides the dialog.
                    throw new NoSubscriptionException();
                }
            }
            catch (NoSubscriptionException)
            {
                // This clause comes before the general catch, so the exception reaches the caller.
                // Without it, HandleErrors would swallow the exception and the method would return
                // false.
                throw new NoSubscriptionException();
            }
            catch (Exception e)
            {
                // Handle error Acr.UserDialogs
                HandleErrors(e);
            }
            finally
            {
                dlg.HideLoading();
            }

            return result;
        }
        /// <summary>
        /// On success, the token and the CurrentUser entry are stored exactly as in Login, so later
        /// authenticated calls use the new account's token.
        /// </summary>
        public async Task<User> Register(RegisterModelDto item)
        {
            var uri = new Uri(string.Format(Config.ApiUrl + @"/api/Account/register", string.Empty));
            dlg.ShowLoading(loadingMessage);

            HttpResponseMessage response = null;
            User currentUser = null;

            try
            {
                await SecureStorage.SetAsync("username", item.Username);

                // Get the position as soon as possible
                await Utils.getLocation();

                var json = JsonConvert.SerializeObject(item);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                
                response = await client.PostAsync(uri, content);

                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var reader = new StreamReader(stream))
                    using (var jsonreader = new JsonTextReader(reader))
                    {
                        currentUser = _serializer.Deserialize<User>(jsonreader);
                        await SecureStorage.SetAsync("oauth_token", currentUser.token);

                        Barrel.Current.Add("CurrentUser", currentUser, TimeSpan.FromDays(30));
                    }
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    // A 404 is shown as a taken login and a 400 as missing required fields. Any
                    // other non-success status returns null with no message.
                    dlg.Toast("Ce login est déjà pris. Veuillez en trouver un autre SVP!", TimeSpan.FromSeconds(3));
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    dlg.Toast("Veuillez saisir tous les champs obligatoires", TimeSpan.FromSeconds(3));
                }
            }
            catch (Exception e)
            {
                // Handle error Acr.UserDialogs
                HandleErrors(e);
            }
            finally
            {
                dlg.HideLoading();
            }

            return currentUser;
        }
        /// <summary>
        /// Posts to Config.PaiementApiUrl, a separate base address, with no Authorization of its
        /// own; the shared client still sends any bearer token set by an earlier call. Returns the
        /// deserialized PaiementResult, or null when the status is not a success or an exception
        /// was handled.
        /// </summary>
        public async Task<PaiementResult> PostPaiement(PaiementParamDto item)
        {
            var uri = new Uri(string.Format(Config.PaiementApiUrl + @"/placePayment", string.Empty));
            dlg.ShowLoading(loadingMessage);

            HttpResponseMessage response = null;
            PaiementResult result = null;

            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json");

                response = await client.PostAsync(uri, content);

                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var reader = new StreamReader(stream))
                    using (var jsonreader = new JsonTextReader(reader))
                    {
                        result = _serializer.Deserialize<PaiementResult>(jsonreader);
                    }
                }
            }
            catch (Exception e)
            {
                // Handle error Acr.UserDialogs
                HandleErrors(e);
            }
            finally
            {
                dlg.HideLoading();
            }

            return result;
        }

        /// <summary>
        /// Returns true only for a success status. A 404 adds a toast; other failures return false
        /// silently unless HandleErrors recognises the exception.
        /// </summary>
        public async Task<bool> PostAbonnement(AbonnementDto item)
        {
            var uri = new Uri(string.Format(Config.ApiUrl + @"/api/Abonnements", string.Empty));
            dlg.ShowLoading(loadingMessage);

            HttpResponseMessage response = null;
            var result = false;

            try
            {
                var json = JsonConvert.SerializeObject(item);
                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var token = await SecureStorage.GetAsync("oauth_token");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                
                response = await client.PostAsync(uri, content);

                if (response.IsSuccessStatusCode)
                {
                    result = true;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    dlg.Toast("Erreur lors de l'enregistrement du paiement!", TimeSpan.FromSeconds(3));
                }
            }
            catch (Exception e)
            {
                // Handle error Acr.UserDialogs
                HandleErrors(e);
            }
            finally
            {
                dlg.HideLoading();
            }

            return result;
        }

        /// <summary>
        /// POSTs an empty body to the ordonnance's own URL, so id 42 gives
        /// ".../api/Ordonnances/42". MarkOrdonnanceAsRead targets the same URL with PUT, so the
        /// verb alone tells the two operations apart.
        /// </summary>
        public async Task<bool> ExtendFindOrdonnance(long id)
        {
            var uri = new Uri(string.Format(Config.ApiUrl + @"/api/Ordonnances/{0}", id));

            dlg.ShowLoading(loadingMessage);

            var result = false;

            try
            {
                var content = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                var token = await SecureStorage.GetAsync("oauth_token");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    result = true;
                }

            }
            catch (Exception e)
            {
                HandleErrors(e);
            }
            finally
            {
                dlg.HideLoading();
            }
            return result;
        }

        /// <summary>
        /// Unlike ExtendFindOrdonnance, this shows no loading dialog, so it runs without covering
        /// the screen.
        /// </summary>
        public async Task<bool> MarkOrdonnanceAsRead(long id)
        {
            var uri = new Uri(string.Format(Config.ApiUrl + @"/api/Ordonnances/{0}", id));

            var result = false;

            try
            {
                var content = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                var token = await SecureStorage.GetAsync("oauth_token");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var response = await client.PutAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                HandleErrors(e);
            }
            return result;
        }
    }
    /// <summary>
    /// Replaces the credentials in an outgoing request's Authorization header with the token
    /// currently in SecureStorage and keeps the request's scheme.
    /// </summary>
    internal class AuthenticatedHttpClientHandler : DelegatingHandler
    {
        public AuthenticatedHttpClientHandler(HttpMessageHandler innerHandler)
            : base(innerHandler)
        {

        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            // See if the request has an authorize header
            var auth = request.Headers.Authorization;
            // Only requests that already carry an Authorization header are touched; others pass
            // through unchanged. A missing stored token leaves the existing header as it was. For
            // example, a request sent with "Bearer old" goes out as "Bearer" plus the stored
            // token.
            if (auth != null)
            {
                var token = await SecureStorage.GetAsync("oauth_token");
                if (token != null)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue(auth.Scheme, token);
                }
            }

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
