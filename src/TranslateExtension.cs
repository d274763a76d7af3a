using System;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraLia
{
    /// <summary>
    /// {i18n:Translate Text=Key}: the text stored under Key in the app's resources.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        static readonly ResourceManager resources = new ResourceManager("TelraLia.Resources.AppResources", typeof(TranslateExtension).Assembly);

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Text == null ? "" : resources.GetString(Text) ?? Text;
        }
    }
}
