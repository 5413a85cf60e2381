/*
 * Defines a view model that adds no members and passes its four services unchanged to
 * BaseViewModel.
 */
using BelraRo.Base;
using BelraRo.Interfaces;

namespace BelraRo.ViewModels
{
    public class LoadingViewModel : BaseViewModel
    {

        /// <summary>
        /// Being protected, this constructor can only be called from derived classes or from within
        /// this class.
        /// </summary>
        protected LoadingViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService, IInsightsService insightsService) : base(app, dialogsService, navigationService, insightsService)
        {
        }
    }
}
