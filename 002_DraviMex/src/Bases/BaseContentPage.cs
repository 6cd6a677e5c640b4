/*
 * Base page for screens whose subclasses must each supply an Init method.
 */
using Xamarin.Forms;

namespace DraviMex.Bases
{
    public abstract class BaseContentPage : ContentPage
    {
        public abstract void Init();
    }
}
