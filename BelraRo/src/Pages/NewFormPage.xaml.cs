/*
 * Sets up a form page that styles its labels by whether it was opened from jobs, and shares itself
 * and an iOS table-reload callback with its NewFormViewModel. The constructor queues the
 * view-model wiring and header margin to the main thread. Each time the page appears, it awaits
 * the auto-increment value and then reloads the list.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Syncfusion.SfPdfViewer.XForms;
using BelraRo.Controls;
using BelraRo.Core.Models;
using BelraRo.ViewModels;
using BelraRo.Base;
using Xamarin.CommunityToolkit.Extensions;
using FFImageLoading.Forms;

namespace BelraRo.Pages
{
	public partial class NewFormPage : BasePage
	{
		public NewFormPage()
		{
			InitializeComponent();
			SetupConfiguration();
			// From jobs, the job name shows bold at 16 and the category at 14 on one line;
			// otherwise the job label is hidden and the category takes 16 with up to two lines.
			if (App.IsNavigateFromJobs)
			{
				lblJobName.FontSize = 16;
				lblJobName.FontAttributes = FontAttributes.Bold;
				lblJobName.VerticalOptions = LayoutOptions.Center;
				lblJobName.HorizontalOptions = LayoutOptions.Center;
				lblCategoryName.FontSize = 14;
				lblCategoryName.FontAttributes = FontAttributes.None;
				lblCategoryName.VerticalOptions = LayoutOptions.Center;
				lblCategoryName.HorizontalOptions = LayoutOptions.Center;
				lblCategoryName.MaxLines = 1;
			}
			else
			{
				lblJobName.IsVisible = false;
				lblCategoryName.FontSize = 16;
				lblCategoryName.MaxLines = 2;
				lblCategoryName.FontAttributes = FontAttributes.None;
				lblCategoryName.VerticalOptions = LayoutOptions.Center;
				lblCategoryName.HorizontalOptions = LayoutOptions.Center;
			}
		}

		private void SetupConfiguration()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// The view model gets this page and the reload method, so it can call back into
				// the view.
				if (BindingContext is NewFormViewModel)
				{
					(BindingContext as NewFormViewModel).BindedViewModelPage = this;
					(BindingContext as NewFormViewModel).ReloadiOSTableView = ReloadiOSTable;
				}

				// Each iOS margin is 10 to the left of the Android one: 0 against 10 with the
				// submit icon, -10 against 0 without it.
				if ((BindingContext as NewFormViewModel).SubmitIconIsVisible)
				{
					if (DeviceInfo.Platform == DevicePlatform.iOS)
					{
						HeaderTitleGrid.Margin = new Thickness(0, 0, 0, 0);
					}
					else
					{
						HeaderTitleGrid.Margin = new Thickness(10, 0, 0, 0);
					}
				}
				else
				{
					if (DeviceInfo.Platform == DevicePlatform.iOS)
					{
						HeaderTitleGrid.Margin = new Thickness(-10, 0, 0, 0);
					}
					else
					{
						HeaderTitleGrid.Margin = new Thickness(0, 0, 0, 0);
					}
				}
			});

		}

		public void ReloadiOSTable()
		{
			try
			{
				// On other platforms this does nothing.
				if (DeviceInfo.Platform == DevicePlatform.iOS)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						FormListView?.ForceNativeTableUpdate(true);
					});
				}
			}

			catch (Exception ex)
			{

			}
		}

		public void ScrollToTop()
		{
			try
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// Jumps without animation to the first question.
					var firstIndex = (BindingContext as NewFormViewModel).CurrentFormSubmissionQuestions.FirstOrDefault();
					FormListView.ScrollTo(firstIndex, ScrollToPosition.Start, false);
				});
			}
			catch (Exception ex)
			{

			}


		}

		protected override async void OnAppearing()
		{
			try
			{
				base.OnAppearing();
				// The value is awaited first, so the reload below builds the cells with it.
				await (BindingContext as NewFormViewModel).setAutoIncrementValue();
				// The cells are built again, so they show the answers given meanwhile (numbers,
				// picks made on the page that closed).
				(BindingContext as NewFormViewModel).ReloadListData();
			}
			catch (Exception exception)
			{

			}
		}
	}
}
