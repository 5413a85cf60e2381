/*
 * Shows a list of unfinished inventory forms and sends both taps and PlusCommand to the
 * count-sheet items page. The constructor sets the title, then fills Inventories with one fixed
 * sample entry stamped with the current date. It also wires TapCommand and PlusCommand to the same
 * navigation handler, which ignores its argument.
 */
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Interfaces;
using BelraRo.Models;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class InventoryViewModel : BaseViewModel
    {
        private ObservableCollection<UnfinishedFormsModel> _inventories;
        public ObservableCollection<UnfinishedFormsModel> Inventories
        {

            get { return _inventories; }
            set
            {
                if (Equals(Inventories, value))
                {
                    return;
                }
                _inventories = value;
                OnPropertyChanged(nameof(Inventories));
            }
        }

        private ICommand _tapCommand;
        public ICommand TapCommand
        {
            get => _tapCommand;
            set
            {
                if (Equals(_tapCommand, value))
                    return;

                _tapCommand = value;
                OnPropertyChanged(nameof(TapCommand));
            }
        }

        private ICommand _plusCommand;
        public ICommand PlusCommand
        {
            get => _plusCommand;
            set
            {
                if (Equals(_plusCommand, value))
                    return;

                _plusCommand = value;
                OnPropertyChanged(nameof(PlusCommand));
            }
        }

        public InventoryViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, Core.Interfaces.ISettingService settingService, IInsightsService insightsService) :
           base(app, dialogsService, navigationService, insightsService)
        {
            Title = "Inventory";
            AddUnfinishedFroms();
            // Both commands share one handler, so either leads to the same page and neither uses
            // its command parameter.
            TapCommand = new Command(OnItemTappedHandler);
            PlusCommand = new Command(OnItemTappedHandler);
        }
        private void AddUnfinishedFroms()
        {
            try
            {
                // Creates the collection on first use so the Add below never meets null.
                if (Inventories == null)
                {
                    Inventories = new ObservableCollection<UnfinishedFormsModel>();
                }

                var title = "Item 1";
                var unfinishItem = new UnfinishedFormsModel
                {
                    Title = title?.Trim(),
                    Detail = "This is Test Detail",
                    LastUpdated = $"Last Updated Date : {DateTime.Now.ToString("MM/dd/yyyy")}"
                };
                Inventories.Add(unfinishItem);
                // Re-wrapping in a new collection hands the setter a different reference, so it
                // raises a change for Inventories on top of the notification the Add itself raised
                // through the collection.
                Inventories = new ObservableCollection<UnfinishedFormsModel>(Inventories);
            }
            catch (Exception ex)
            {
                // Failures are only logged by message; the constructor carries on with whatever
                // Inventories then holds.
                Core.DebugLog.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// As async void it fits the Command action signature; navigation failures are not passed
        /// back to the command or its caller.
        /// </summary>
        private async void OnItemTappedHandler(object obj)
        {
            
                await Navigation.NavigateToAsync<InventoryCountSheetItemsViewModel>();
            

        }

    }
}
