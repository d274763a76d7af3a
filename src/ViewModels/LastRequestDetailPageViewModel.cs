/*
 * Shows one past prescription search that arrives through navigation under "Item" and offers three
 * actions: opening its image, asking the server to widen the search, and opening a pharmacy's
 * response. OnNavigatingTo prepares the item, turning a relative file name into a full address,
 * and decides whether widening is offered. The image and widen actions both read the Ordonnance
 * set there.
 */
namespace TelraLia.ViewModels
{
    using TelraLia.Models;
    using TelraLia.Services;
    using Prism.Commands;
    using Prism.Navigation;
    using System.Threading.Tasks;

    internal class LastRequestDetailPageViewModel : ViewModelBase2
    {
        private bool _canExtendFind;
        private DelegateCommand<string> _tapCommand;
        private OrdonnanceDto _ordonnance;
        private DelegateCommand _extendFindCommand;

        public LastRequestDetailPageViewModel(IEvmetiaRestService RestService, INavigationService nav) : base(RestService, nav)
        {
            Title = "Détail recherche";
        }

        public bool CanExtendFind
        {
            get => _canExtendFind;
            set => SetProperty(ref _canExtendFind, value);
        }

        public DelegateCommand<string> TapCommand =>
            _tapCommand ?? (_tapCommand = new DelegateCommand<string>(ExecuteTapCommand));

        private async void ExecuteTapCommand(string parameter)
        {
            NavigationParameters p = new NavigationParameters();
            // The viewer receives the file name, which OnNavigatingTo may already have turned into
            // a full URL; the tapped string parameter is not used.
            p.Add("Item", Ordonnance.FileName);
            await _nav.NavigateAsync("ImageViewerPage", p);
        }

        public OrdonnanceDto Ordonnance
        {
            get => _ordonnance;
            set => SetProperty(ref _ordonnance, value);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            // The page expects an OrdonnanceDto under "Item"; the lines below dereference it and
            // its Reponses list directly.
            Ordonnance = parameters["Item"] as OrdonnanceDto;
            // A name starting with "." is taken as relative to the API and prefixed, e.g.
            // "./img/a.jpg" becomes ApiUrl + "/./img/a.jpg"; other names are kept as they are.
            if (!string.IsNullOrEmpty(Ordonnance.FileName))
                if (Ordonnance.FileName.StartsWith("."))
                    Ordonnance.FileName = Config.ApiUrl + "/" + Ordonnance.FileName;
            // Widening is offered only when there is at least one response and none has EstTotal:
            // flags false,false give true, any true gives false, and an empty list gives false.
            bool isfound = true;
            foreach (ResponseOrdonnanceDto r in Ordonnance.Reponses)
            {
                if (r.EstTotal)
                {
                    isfound = false;
                    break;
                }
            }
            CanExtendFind = isfound && Ordonnance.Reponses.Count > 0;
        }

        public DelegateCommand ExtendFindCommand => _extendFindCommand ?? (_extendFindCommand = new DelegateCommand(async () => await ExecuteExtendFindCommandAsync()));

        private async Task ExecuteExtendFindCommandAsync()
        {
            if (await _restService.ExtendFindOrdonnance(Ordonnance.Id))
            {
                // After the server accepts, the button is disabled so the same search is not
                // widened twice; a false result changes nothing and shows no message.
                CanExtendFind = false;
                await _restService.dlg.AlertAsync("Nous avons étendu la recherche !\nLes résultats vous seront communiqués en temps réel.", "Information", "Okay");
            }
        }

        /// <summary>
        /// The getter builds a new command on every read; tapping a pharmacy that is not
        /// EstDisponible does nothing.
        /// </summary>
        public DelegateCommand<ResponseOrdonnanceDto> PharmacieTappedCommand => new DelegateCommand<ResponseOrdonnanceDto>(async (Pharmacie) => 
            {
                if (Pharmacie.EstDisponible)
                {
                    NavigationParameters p = new NavigationParameters();
                    p.Add("Item", Pharmacie);
                    await _nav.NavigateAsync("ResponseDetailPage", p);
                }
            });
    }
}
