using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfImageEditor.XForms;
using System.Net.Http;
using System.Net.Http.Headers;

namespace DraviMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DisplayReceipt : ContentPage
    {
        WebClient webClient = new WebClient();
        public DisplayReceipt(string imagePath)
        {
            InitializeComponent();
            // Hide the editor's own toolbar so the only control on this page is the rotate button.
            imgReceipt.ToolbarSettings.IsVisible = false;
            // The picture downloads in the background, so the page opens at once. It is shown when
            // its bytes arrive; a failed download shows the error message instead.
            webClient.DownloadDataCompleted += (sender, e) =>
            {
                webClient.Dispose();
                if (e.Error != null)
                {
                    DependencyService.Get<IToastMessage>().DisplayMessage("There was an error while processing your request. Please try again after a little bit.");
                    return;
                }
                // Keep the downloaded bytes so the stream factory below can build each stream from
                // them.
                byte[] imageBytes = e.Result;
                // The factory creates a new MemoryStream on every call, so the source can be read
                // more than once.
                imgReceipt.Source = ImageSource.FromStream(() => new MemoryStream(imageBytes));
            };
            webClient.DownloadDataAsync(new Uri(imagePath));
        }

        /// <summary>
        /// Wired to the rotate image's tap in the XAML. Each tap adds 90 degrees, and the value
        /// keeps growing: 90, 180, 270, 360, and so on.
        /// </summary>
        async void RotateImage(object sender, EventArgs e)
        {
            imgReceipt.Rotation += 90;
        }
    }
}
