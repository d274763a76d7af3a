/*
 * Shows the user's past searches in groups, loaded from the "Items" navigation parameter and
 * refreshed through events. The refresh command publishes "REFRESH" on OrdonnanceSentEvent and
 * stays disabled until a LastRequestEnd event brings new parameters to UpdateList. The constructor
 * subscribes to that event and Destroy unsubscribes. Tapping a search opens its detail and may
 * mark it read, publishing a badge decrement.
 */
using Xamarin.Forms;

namespace TelraLia.ViewModels
{
    using TelraLia.Events;
    using TelraLia.Models;
    using TelraLia.Services;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Navigation;
    using System.Collections.ObjectModel;
    using System.Linq;

    internal class LastRequestPageViewModel : ViewModelBase2
    {
        private IEventAggregator _eA;
        ObservableCollection<GroupedOrdonnanceDto> _ordonnances;
        public LastRequestPageViewModel(IEvmetiaRestService RestService, INavigationService nav, IEventAggregator eA)
            : base(RestService, nav)
        {
            Title = "Dernières recherches";
            _eA = eA;
            _eA.GetEvent<LastRequestEnd>().Subscribe(UpdateList);
        }
        public ObservableCollection<GroupedOrdonnanceDto> Ordonnances
        {
            get => _ordonnances;
            set => SetProperty(ref _ordonnances, value);
        }

        public DelegateCommand<OrdonnanceDto> OrdonnanceTappedCommand => new DelegateCommand<OrdonnanceDto>(async (Ordonnance) =>
        {
            NavigationParameters p = new NavigationParameters();
            p.Add("Item", Ordonnance);
            await _nav.NavigateAsync("LastRequestDetailPage", p);
            // Checked after the detail page opens: only a pending search that already has at least
            // one response is marked read, locally and on the server, followed by one
            // "DECREMENTER" badge event.
            if (Ordonnance.Statut == (int)RequestState.Pending && Ordonnance.Reponses.Any())
            {
                Ordonnance.Statut = (int)RequestState.Read;
                await _restService.MarkOrdonnanceAsRead(Ordonnance.Id);
                _eA.GetEvent<BadgeEvent>().Publish("DECREMENTER");
            }
        });

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            // Replaces the whole collection; a missing or differently typed value leaves
            // Ordonnances null.
            Ordonnances = parameters["Items"] as ObservableCollection<GroupedOrdonnanceDto>;
        }

        public void UpdateList(INavigationParameters parameters)
        {
            // Reuses the navigation handler, so the event payload must carry the same "Items"
            // entry.
            OnNavigatingTo(parameters);
            IsBusy = false;
            RefreshListCommand.ChangeCanExecute();
        }

        Command refreshListCommand;
        public Command RefreshListCommand =>
            refreshListCommand ?? (refreshListCommand = new Command(ExecuteGetDataCommand, () => { return !IsBusy; }));

        void ExecuteGetDataCommand()
        {
            // IsBusy stays true until UpdateList runs, so repeated calls while waiting return
            // here.
            if (IsBusy)
                return;
            IsBusy = true;
            // Tells the bound view that CanExecute now returns false.
            RefreshListCommand.ChangeCanExecute();
            _eA.GetEvent<OrdonnanceSentEvent>().Publish("REFRESH");
        }

        public override void Destroy()
        {
            // Without this, the event aggregator would keep calling UpdateList on this view model
            // after its page is gone.
            _eA.GetEvent<LastRequestEnd>().Unsubscribe(UpdateList);
        }
    }
}
