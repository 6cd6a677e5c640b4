/*
 * Contract giving platform code access to a page's layout area, child elements, and
 * appearing/disappearing notifications.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace DraviMex.Droid.Utils
{
    public interface IPageController
    {
        Rectangle ContainerArea { get; set; }

        bool IgnoresContainerArea { get; set; }

        ObservableCollection<Element> InternalChildren { get; }

        void SendAppearing();

        void SendDisappearing();
    }
}
