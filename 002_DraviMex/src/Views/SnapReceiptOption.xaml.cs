/*
 * Offers three photo-source choices and forwards each button event to a caller-assigned callback;
 * a tap whose callback is unset does nothing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraviMex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SnapReceiptOption : ContentView
	{
		/// <summary>
		/// Callbacks take no arguments, so handlers ignore sender and event data, and any control
		/// wired to a handler fires that same callback.
		/// </summary>
		public delegate void OnTabTakePhotoDelegate();
		public OnTabTakePhotoDelegate OnTabTakePhoto { get; set; }

		public delegate void OnTabGalleryLibraryDelegate();
		public OnTabGalleryLibraryDelegate OnTabGalleryLibrary { get; set; }

		public delegate void OnTabCancelDelegate();
		public OnTabCancelDelegate OnTabCancel { get; set; }

		public SnapReceiptOption()
		{
			InitializeComponent();
		}

		public void TakePhoto(object sender, EventArgs e)
		{
			OnTabTakePhoto?.Invoke();
		}

		public void PhotoLibrary(object sender, EventArgs e)
		{
			OnTabGalleryLibrary?.Invoke();
		}

		public void Cancel(object sender, EventArgs e)
		{
			OnTabCancel?.Invoke();
		}
	}
}
