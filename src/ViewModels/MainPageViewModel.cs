/*
 * Backs the main tab, which shows the user's prescriptions (ordonnances) grouped by day and keeps
 * a count of pending requests that have answers as an app badge. On navigation it first shows the
 * list cached under "/api/Ordonnances". It then takes the user passed in the parameters, or
 * refreshes the token, before loading fresh data through GetData and connecting to the hub.
 * Event-aggregator subscriptions made in the constructor for login, badge, subscription, payment
 * and sent-prescription events lead back into GetData or into the cached "CurrentUser" record, and
 * Destroy removes them. The commands start photo capture or picking, text entry, a phone call, a
 * link, and navigation to the last requests or the subscription tab.
 */
using Acr.UserDialogs;
using TelraLia.Events;
using TelraLia.Helpers;
using TelraLia.Models;
using TelraLia.Services;
using MonkeyCache.SQLite;
using Plugin.Badge;
using Plugin.LocalNotification;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Navigation.TabbedPages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace TelraLia.ViewModels
{
    class MainPageViewModel : ViewModelBase2
    {
        private readonly ILocalNotificationService _localNotifications;

        private IEventAggregator _eA;
        private IAudio _audio;

        private User _currentUser;
        public User CurrentUser { get => _currentUser; set => SetProperty(ref _currentUser, value); }

        private string _badgeText;
        public string BadgeText { get => _badgeText; set => SetProperty(ref _badgeText, value); }

        private string _username;
        public string Username { get => _username; set => SetProperty(ref _username, value); }

        private bool _isWarningVisible;
        public bool IsWarningVisible { get => _isWarningVisible; set => SetProperty(ref _isWarningVisible, value); }

        private DelegateCommand _takePictureCommand;
        private DelegateCommand _pickPictureCommand;
        private DelegateCommand _textOrdonnanceCommand;
        private DelegateCommand _callOperatorCommand;
        private DelegateCommand<string> _visitSiteCommand;
        private DelegateCommand _lastRequestCommand;
        /// <summary>
        /// Holds the photo returned by ExecutePickPictureCommand; it is disposed as soon as its
        /// path has been read, and only the path is passed on.
        /// </summary>
        private MediaFile file;

        public MainPageViewModel(IEvmetiaRestService RestService, INavigationService nav, IEventAggregator eA) : base(RestService, nav)
        {
            Title = "Rerchercher un médicament";
            _eA = eA;
            // _audio and _localNotifications are resolved through Xamarin's DependencyService, not
            // through the injected constructor parameters, so they come from platform-registered
            // implementations.
            _audio = DependencyService.Get<IAudio>();

            _localNotifications = DependencyService.Get<ILocalNotificationService>();


            _eA.GetEvent<BadgeEvent>().Subscribe(UpdateBadge);
            _eA.GetEvent<AbonnementEvent>().Subscribe(NotifyAbonnement);
            _eA.GetEvent<PaiementEvent>().Subscribe(NotifyPaiement);

            // The handlers are stored in fields so that Destroy can pass the same delegate
            // instances to Unsubscribe; a new lambda there would not match the subscribed one.
            LoginEventHandler = async (User param) => await NotifyLogin(param);
            OrdonnanceSentEventHandler = async (string param) => await OrdonnanceSentEventListener(param);

            _eA.GetEvent<LoginEvent>().Subscribe(LoginEventHandler);
            _eA.GetEvent<OrdonnanceSentEvent>().Subscribe(OrdonnanceSentEventHandler);
        }

        /// <summary>
        /// Runs for every LoginEvent, including the ones this view model publishes itself, so a
        /// login leads to a GetData call here as well; the IsBusy guard in GetData makes an
        /// overlapping call return at once.
        /// </summary>
        private async Task NotifyLogin(User obj)
        {
            IsWarningVisible = !obj.IsValid;

            CurrentUser = obj;
            SetUsername();
            await GetData();
        }
        /// <summary>
        /// Updates only the subscription state and dates of the cached user; the rest of the cached
        /// record is left as it is.
        /// </summary>
        private void NotifyAbonnement(AbonnementEventArgs obj)
        {
            IsWarningVisible = !obj.IsValid;

            var user = Barrel.Current.Get<User>("CurrentUser");
            user.IsValid = obj.IsValid;
            user.TypeAbonnement = obj.TypeAbonnement;
            user.DateAbonnement = obj.DateAbonnement;
            user.DateFinAbonnement = obj.DateFinAbonnement;

            // Adding under the same key replaces the cached user and restarts its 30-day expiry.
            Barrel.Current.Add<User>("CurrentUser", user, expireIn: TimeSpan.FromDays(30));
        }

        #region commands

        /// <summary>
        /// Each command is created on first access and kept in its backing field, so the view
        /// always binds to the same instance.
        /// </summary>
        public DelegateCommand TakePictureCommand => _takePictureCommand ?? (_takePictureCommand = new DelegateCommand(async () => await ExecuteTakePictureCommand()));
        public DelegateCommand PickPictureCommand => _pickPictureCommand ?? (_pickPictureCommand = new DelegateCommand(async () => await ExecutePickPictureCommand()));
        public DelegateCommand TextOrdonnanceCommand => _textOrdonnanceCommand ?? (_textOrdonnanceCommand = new DelegateCommand(async () => await ExecuteTextOrdonnanceCommand()));
        private async Task ExecuteTextOrdonnanceCommand()
        {
            await _nav.NavigateAsync("OrdonnanceTextPage");
        }

        public DelegateCommand CallOperatorCommand => _callOperatorCommand ?? (_callOperatorCommand = new DelegateCommand(async () => await ExecuteCallOperatorCommand("600000000")));
        /// <summary>
        /// Every exception from PhoneDialer.Open is caught and ignored, so the command never shows
        /// an error to the user.
        /// </summary>
        public async Task ExecuteCallOperatorCommand(string number)
        {
            try
            {
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException)
            {
                // Number was null or white space.
            }

            catch (FeatureNotSupportedException)
            {
                // Phone Dialer is not supported on this device. 
            }
            catch (Exception)
            {
                // Other error has occurred.
            }
        }

        public DelegateCommand<string> VisitSiteCommand => _visitSiteCommand ?? (_visitSiteCommand = new DelegateCommand<string>(ExecuteVisitSiteCommand));
        private void ExecuteVisitSiteCommand(string url)
        {
            // The url is the command parameter supplied by the view; new Uri accepts it only as an
            // absolute URI.
            Device.OpenUri(new Uri(url));
        }

        private async Task ExecuteTakePictureCommand()
        {
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await _restService.dlg.AlertAsync(":( No camera available.", "No Camera", "OK");
                return;
            }

            // With PhotoSize.MaxWidthHeight the photo is scaled so that its larger side is at most
            // 2000 pixels; the photo is also saved to the device album.
            var imageParams = new StoreCameraMediaOptions
            {
                Directory = "Evmetia",
                SaveToAlbum = true,
                CompressionQuality = 75,
                CustomPhotoSize = 50,
                PhotoSize = PhotoSize.MaxWidthHeight,
                MaxWidthHeight = 2000,
                DefaultCamera = CameraDevice.Rear
            };
            var file = await CrossMedia.Current.TakePhotoAsync(imageParams);

            // Plugin.Media returns null when the user cancels, and nothing further happens.
            if (file == null) return;
            var filepath = file.Path;
            // Only the path is kept; the photo file on disk outlives the disposed MediaFile and is
            // read later by the picture page.
            file.Dispose();
            PictureSelected.Execute(filepath);
        }

        private async Task ExecutePickPictureCommand()
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                await _restService.dlg.AlertAsync(":( Permission not granted to photos.", "Photos Not Supported", "OK");
                return;
            }
            file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = PhotoSize.Medium
            });

            if (file == null)
                return;
            var filepath = file.Path;
            file.Dispose();
            PictureSelected.Execute(filepath);
        }

        /// <summary>
        /// Passes the image path under the "ImagePath" key, which OrdonnancePicturePageViewModel
        /// reads in its OnNavigatingTo.
        /// </summary>
        public DelegateCommand<string> PictureSelected => new DelegateCommand<string>(async ImagePath =>
        {
               var navParams = new NavigationParameters();
               navParams.Add("ImagePath", ImagePath);

               await _nav.NavigateAsync("OrdonnancePicturePage", navParams);
           });

        public DelegateCommand LastRequestCommand => _lastRequestCommand ?? (_lastRequestCommand = new DelegateCommand(async () => await ExecuteLastRequestCommandAsync()));

        #endregion

        #region methods


        private async Task ExecuteLastRequestCommandAsync()
        {
            // Sends the grouped list currently shown; this is null when neither the cache nor the
            // server has supplied data yet.
            NavigationParameters lastRequestParams = new NavigationParameters();
            lastRequestParams.Add("Items", Ordonnances);
            await _nav.NavigateAsync("LastRequestPage", lastRequestParams);
        }

        private void SetUsername()
        {
            if (CurrentUser != null)
            {
                // Prefers the last name and falls back to the username when the last name is null
                // or empty; for example, Lastname "" and Username "x" give "x".
                Username = string.IsNullOrEmpty(CurrentUser.Lastname) ? CurrentUser.Username : CurrentUser.Lastname;
                IsWarningVisible = !CurrentUser.IsValid;
            }
        }

        public override async void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            // Shows the cached list at once, before any network call; when the cache has no entry,
            // GroupData turns it into a null collection.
            Ordonnances = GroupData(Barrel.Current.Get<List<OrdonnanceDto>>("/api/Ordonnances"));
            // Any parameters are taken as coming from login with a "CurrentUser"; with none, the
            // stored session is renewed through RefreshToken.
            if (parameters.Count > 0)
            {
                CurrentUser = parameters["CurrentUser"] as User;
                SetUsername();
                await GetData();
                _eA.GetEvent<LoginEvent>().Publish(CurrentUser);
            }
            else
            {
                await RefreshToken();
            }
            // Runs after both branches, once the user has been set or the login page has been
            // opened.
            await _restService.ConnectToHub();
        }
        /// <summary>
        /// Publishing LoginEvent before GetData starts NotifyLogin's own GetData first, so the
        /// second call usually returns at once through the IsBusy guard.
        /// </summary>
        private async Task RefreshToken()
        {
            var user = await _restService.RefreshToken();
            if (user != null)
            {
                CurrentUser = user;
                SetUsername();
                _eA.GetEvent<LoginEvent>().Publish(user);
                await GetData();
            }
            else
            {
                // The leading "/" makes Prism build a new navigation stack starting at the login
                // page.
                await _nav.NavigateAsync("/NavigationPage/LoginPage");
            }

        }
        #endregion

        public ObservableCollection<GroupedOrdonnanceDto> Ordonnances { get => _ordonnances; set => SetProperty(ref _ordonnances, value); }
        private ObservableCollection<GroupedOrdonnanceDto> _ordonnances;

        /// <summary>
        /// Groups by the calendar date of DateOrdonnance, with a long-date header in the current
        /// culture. Groups follow the order in which each date first appears, and items keep their
        /// source order. For example, entries on 3 Mar 10:00, 2 Mar and 3 Mar 18:00 give a 3 Mar
        /// group with two items, then a 2 Mar group with one. An empty list gives an empty
        /// collection.
        /// </summary>
        private ObservableCollection<GroupedOrdonnanceDto> GroupData(List<OrdonnanceDto> data)
        {
            if (data == null) return null;

            ObservableCollection<GroupedOrdonnanceDto> listMinimal = new ObservableCollection<GroupedOrdonnanceDto>();

            foreach (var group in (from e in data group e by e.DateOrdonnance.Date into g select new { GroupName = g.Key, Items = g.ToList() }))
            {
                GroupedOrdonnanceDto groupedOrdonnanceDto = new GroupedOrdonnanceDto
                {
                    LongName = group.GroupName.ToLongDateString()
                };

                foreach (var item in group.Items)
                {
                    groupedOrdonnanceDto.Add(item);
                }

                listMinimal.Add(groupedOrdonnanceDto);
            }
            return listMinimal;
        }

        /// <summary>
        /// IsBusy guards against overlapping loads, and the finally block resets it even when
        /// GetData throws; the exception still propagates. A null result leaves the shown list and
        /// the badge unchanged.
        /// </summary>
        private async Task GetData()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                var ordonnances = await _restService.GetOrdonnances();
                if (ordonnances != null)
                {
                    // Counts only pending requests that already have at least one answer; for
                    // example, 3 pending requests of which 2 have answers give a badge of "2", and
                    // the sound plays.
                    var count = ordonnances.Where(e => e.Statut == (int)RequestState.Pending && e.Reponses.Any()).Count();
                    if (count > 0)
                    {
                        BadgeText = count.ToString();
                        CrossBadge.Current.SetBadge(count);
                        _audio.PlayAudio();
                    }
                    else
                    {
                        BadgeText = "";
                        CrossBadge.Current.ClearBadge();
                    }
                    Ordonnances = GroupData(ordonnances);
                }
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// "REFRESH" only reloads the list; any other value, such as the "ok" published by the
        /// prescription pages after a send, also opens LastRequestPage.
        /// </summary>
        private async Task OrdonnanceSentEventListener(string param)
        {
            await RefreshListEventListener();
            if (param != "REFRESH")
                await ExecuteLastRequestCommandAsync();
        }

        private async Task RefreshListEventListener()
        {
            await GetData();
            NavigationParameters lastRequestParams = new NavigationParameters();
            lastRequestParams.Add("Items", Ordonnances);
            // Publishes the new grouped list under the same "Items" key that LastRequestPage
            // receives on navigation.
            _eA.GetEvent<LastRequestEnd>().Publish(lastRequestParams);
        }

        #region implement event action

        void NotifyPaiement(MessageEventArgs args)
        {
            // The alert and the property changes run on the UI thread, whatever thread published
            // the event.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (args.succeed)
                {
                    await _restService.dlg.AlertAsync("Paiement effectué avec succès!", "Information", "Ok");
                    // A successful payment is republished as a subscription change, which updates
                    // the cached user's subscription in NotifyAbonnement.
                    _eA.GetEvent<AbonnementEvent>().Publish(args.abonnement);
                }
                else
                {
                    await _restService.dlg.AlertAsync($"Paiement échoué : {args.Message}", "Error", "Ok");
                }
            });
        }

        void UpdateBadge(string badgeText)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // "DECREMENTER" lowers the shown count by one. For example, "3" becomes "2", while
                // "1" clears the badge. An empty or non-numeric BadgeText leaves everything as it
                // is.
                if (badgeText == "DECREMENTER")
                {
                    if (int.TryParse(BadgeText, out int count))
                    {
                        if (count > 1)
                        {
                            BadgeText = (count - 1).ToString();
                            CrossBadge.Current.SetBadge(count - 1);
                        }
                        else
                        {
                            BadgeText = "";
                            CrossBadge.Current.ClearBadge();
                        }
                    }
                }
                else
                {
                    // Any other text reloads the list first, so the notification text uses the
                    // freshly computed BadgeText.
                    await RefreshListEventListener();
                    var notification = new LocalNotification()
                    {
                        NotificationId = 100,
                        Title = "Evmetia",
                        Description = $"Vous avez {BadgeText} réponse(s) non lue(s)",
                        ReturningData = "Dummy data",
                    };

                    _localNotifications.Show(notification);
                    _audio.PlayAudio();
                }
            });
        }

        #endregion

        #region Show Abonnements

        public DelegateCommand ShowAbonnementTabCommand => _showAbonnementTabCommand ?? (_showAbonnementTabCommand = new DelegateCommand(ExecuteShowAbonnementTab));
        private async void ExecuteShowAbonnementTab()
        {
            // Prism's SelectTabAsync switches the parent tabbed page to the tab holding
            // AbonnementListPage.
            await _nav.SelectTabAsync("AbonnementListPage");
        }


        #endregion

        #region destructor
        /// <summary>
        /// Removes all five subscriptions made in the constructor, so the event aggregator no
        /// longer calls into this view model.
        /// </summary>
        public override void Destroy()
        {
            _eA.GetEvent<BadgeEvent>().Unsubscribe(UpdateBadge);
            _eA.GetEvent<PaiementEvent>().Unsubscribe(NotifyPaiement);
            _eA.GetEvent<AbonnementEvent>().Unsubscribe(NotifyAbonnement);
            _eA.GetEvent<LoginEvent>().Unsubscribe(LoginEventHandler);
            _eA.GetEvent<OrdonnanceSentEvent>().Unsubscribe(OrdonnanceSentEventHandler);
        }

        private DelegateCommand _showAbonnementTabCommand;
        private Action<User> LoginEventHandler;
        private Action<string> OrdonnanceSentEventHandler;
        #endregion
    }
}
