/*
 * Page derived from BasePage whose only behaviour is loading its XAML layout.
 */
using Autofac;
using BelraRo.Base;
using BelraRo.Resources;
using BelraRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Pages
{
    public partial class UnsyncedFormsPage : BasePage
    {
        public UnsyncedFormsPage ()
		{
			// Creates the controls declared in the paired XAML markup.
			InitializeComponent ();
		}
	}
}
