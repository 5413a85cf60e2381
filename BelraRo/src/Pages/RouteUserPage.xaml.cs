/*
 * Code-behind page that passes the selected index from a two-button selection control to the bound
 * RouteUserViewModel's GroupChanged.
 */
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.ViewModels;
using Syncfusion.XForms.Buttons;
using System;

namespace BelraRo.Pages
{
  public partial class RouteUserPage : BasePage
  {
    public RouteUserPage()
    {
      InitializeComponent();
    }

    private void TwoButtonsSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // If BindingContext isn't a RouteUserViewModel, the cast yields null; that exception, like
      // any from GroupChanged, is only logged.
      try
      {
        (BindingContext as RouteUserViewModel).GroupChanged(e.Index);
      }
      catch (Exception ex)
      {
        DebugLog.WriteLine(ex.Message);
      }
    }
  }
}
