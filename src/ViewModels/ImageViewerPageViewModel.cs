/*
 * Shows one image whose file name arrives under the "Item" navigation key and is exposed through
 * the bindable ImageFilename property.
 */
using TelraLia.Services;
using Newtonsoft.Json.Linq;
using Prism.Navigation;

namespace TelraLia.ViewModels
{
    internal class ImageViewerPageViewModel : ViewModelBase2
    {
        private string _imageFilename;

        public ImageViewerPageViewModel(IEvmetiaRestService RestService, INavigationService nav) : base(RestService, nav)
        {
            Title = "Aperçu Image";
        }

        public string ImageFilename
        {
            get => _imageFilename;
            set => SetProperty(ref _imageFilename, value);
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            // The "as" cast leaves ImageFilename null when "Item" holds something other than a
            // string.
            ImageFilename = parameters["Item"] as string;
        }
    }
}
