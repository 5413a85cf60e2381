/*
 * Lists the users or route groups a form submission can be routed to, narrows them by search text,
 * and routes the current submission to the tapped entry. Init copies CurrentFormSubmission into
 * Form and loads either groups or users depending on IsGroupsVisible. Loaders fill Usersdata and
 * copy it into FilteredUsersData, which the search filter always rebuilds from Usersdata. A tap
 * opens a comment popup, and confirming it writes the routing fields into Form, stores Form back
 * as CurrentFormSubmission, notifies CategoryViewModel and pops the page.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelraRo.Base;
using BelraRo.Core.Interfaces;
using BelraRo.Interfaces;
using BelraRo.Core.Models;
using BelraRo.Enum;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Resources;
using BelraRo.Core;
using BelraRo.Core.Helpers;
using BelraRo.Core.Utilities;
using System.Collections.ObjectModel;

namespace BelraRo.ViewModels
{
    public class RouteUserViewModel : BaseFormsSubmissionViewModel
    {
        /// <summary>
        /// Full unfiltered list; groups are also wrapped as SystemUser entries so one list and one
        /// tap handler serve both modes.
        /// </summary>
        List<SystemUser> _usersdata;

        /// <summary>
        /// Gets or sets the Usersdata.
        /// </summary>
        public List<SystemUser> Usersdata
        {
            get { return _usersdata; }
            set
            {
                // For a List this is reference equality, so only assigning a different instance
                // raises the notification; items added in place do not.
                if (Equals(_usersdata, value)) { return; }
                _usersdata = value;
                OnPropertyChanged(nameof(Usersdata));
            }
        }
        /// <summary>
        /// Subset shown to the user, rebuilt from Usersdata whenever the search text changes.
        /// </summary>
        List<SystemUser> _filteredUsersdata;

        /// <summary>
        /// Gets or sets the filtered Usersdata.
        /// </summary>
        public List<SystemUser> FilteredUsersData
        {
            get { return _filteredUsersdata; }
            set
            {
                if (Equals(_filteredUsersdata, value)) { return; }
                _filteredUsersdata = value;
                OnPropertyChanged(nameof(FilteredUsersData));
            }
        }
        string _emptyViewErrorText;

        /// <summary>
        /// Gets or sets the EmptyViewErrorText.
        /// </summary>
        public string EmptyViewErrorText
        {
            get { return _emptyViewErrorText; }
            set
            {
                // Only set by OnSearchTextChanged when a search matches nothing.
                if (string.Equals(_emptyViewErrorText, value, System.StringComparison.Ordinal)) { return; }
                _emptyViewErrorText = value;
                OnPropertyChanged(nameof(EmptyViewErrorText));
            }
        }
        /// <summary>
        /// Position 0 lines up with index 0 in InitGroupsList, which loads public groups; any other
        /// index loads the current user's own groups.
        /// </summary>
        ObservableCollection<string> _routeGroupOptionItems = new ObservableCollection<string>()
        {
            AppResources.PublicGroups,AppResources.MyGroups
        };

        /// <summary>
        /// RouteGroup option.
        /// </summary>
        public ObservableCollection<string> RouteGroupOptionItems
        {
            get { return _routeGroupOptionItems; }
            set
            {
                if (Equals(_routeGroupOptionItems, value)) { return; }
                _routeGroupOptionItems = value;
                OnPropertyChanged(nameof(RouteGroupOptionItems));
            }
        }
        /// <summary>
        /// Read from App once when the view model is created; it picks groups or users in Init and
        /// the wording of the empty-search message.
        /// </summary>
        bool _isGroupsVisible = BelraRo.App.IsGroupsVisible;

        /// <summary>
        /// Gets or sets IsGroupsVisible.
        /// </summary>
        public bool IsGroupsVisible
        {
            get { return _isGroupsVisible; }
            set
            {
                if (_isGroupsVisible == value) { return; }
                _isGroupsVisible = value;
                OnPropertyChanged(nameof(IsGroupsVisible));
            }
        }
        /// <summary>
        /// Assigned from CurrentFormSubmission in Init; RouteFormToUser does nothing while it is
        /// null.
        /// </summary>
        FormSubmission Form;
        /// <summary>
        /// Backing storage for the search text.
        /// </summary>
        string _emptyText;
        readonly ISystemUserService _systemUserService;
        readonly IRouteCommentPopup _routeCommentPopup;
        readonly IUserFormRepository _userFormRepository;
        readonly ISystemUserRepository _systemUserRepository;
        readonly IRouteGroupRepository _routeGroupRepository;
        readonly IUserRouteGroupRepository _userRouteGroupRepository;
        
        public RouteUserViewModel(
            IApp app
            , IDialogsService dialogsService
            , INavigationService navigationService
            , ISystemUserService systemUserService
            , IInsightsService insightsService
            , IFormSubmissionService formSubmissionService
            , IUserFormRepository userFormRepository
            , IRouteCommentPopup routeCommentPopup
            , IRouteGroupRepository routeGroupRepository
            ,IUserRouteGroupRepository userRouteGroupRepository
            , ISystemUserRepository systemUserRepository
            ) : base(app, dialogsService, navigationService, insightsService, formSubmissionService)
        {
            _systemUserService = systemUserService;
            _userFormRepository = userFormRepository;
            _systemUserRepository = systemUserRepository;
            _routeCommentPopup = routeCommentPopup;
            _routeGroupRepository = routeGroupRepository;
            _userRouteGroupRepository = userRouteGroupRepository;
        }

        private string _searchText
        {
            get => _emptyText;
            // Setting SearchText to a new value also passes through here, so both setters run the
            // filter and raise the SearchText change.
            set
            {
                if (string.Equals(_emptyText, value, StringComparison.Ordinal)) { return; }
                _emptyText = value;
                OnSearchTextChanged();
                OnPropertyChanged(nameof(SearchText));
                OnPropertyChanged(nameof(_searchText));
            }
        }
        public string SearchText
        {
            get => _searchText;
            set
            {
                // Ordinal comparison, so a change in letter case alone still counts as new text
                // and refilters.
                if (string.Equals(SearchText, value, StringComparison.Ordinal)) { return; }
                _searchText = value;
                OnSearchTextChanged();
                OnPropertyChanged(nameof(SearchText));
            }
        }

        /// <summary>
        /// User item tapped command.
        /// </summary>
        public System.Windows.Input.ICommand UserTappedCommand
        {
            get
            {
                // A new command instance is built each time the getter is read.
                return new Xamarin.Forms.Command<Xamarin.Forms.ItemTappedEventArgs>(async (obj) =>
            {
                try
                {
                    // A null tap argument or an item that is not a SystemUser throws here and is
                    // only logged and reported by the outer catch.
                    var user = (SystemUser) obj.Item;
                    var context = AppResources.RouteConformationMessage + user.FullName;
                    DebugLog.WriteLine("");
                    _routeCommentPopup.DisplayContext(context);
                    // The callback runs after the popup closes, outside the outer try, so its own
                    // try/catch must handle routing failures; cancelling routes nothing.
                    _routeCommentPopup.ShowPopup(async (notes, isCancel) =>
                    {
                        DebugLog.WriteLine("Notes | " + notes);
                        if (isCancel)
                            return;
                        Dialogs.ShowLoading(AppResources.Loading);
                        try
                        {
                            // Group entries carry the group Id as text; individual users are
                            // identified by UserId when VersionCompare_5_0_14 returns zero or
                            // more, otherwise by UserName.
                            if (user.IsPublicGroup)
                                await RouteFormToUser(user.GroupID.ToString(), notes, RouteType.PublicGroup);
                            else if (user.IsUserGroup)
                                await RouteFormToUser(user.GroupID.ToString(), notes, RouteType.UserGroup);
                            else if (VersionHelper.VersionCompare_5_0_14() >= 0)
                                await RouteFormToUser(user.UserId, notes, RouteType.User);
                            else
                                await RouteFormToUser(user.UserName, notes, RouteType.User);

                            // Loading is hidden only after routing succeeded, then the page pops
                            // back.
                            Dialogs.HideLoading();
                            await Navigation.PopAsync();
                        }
                        catch (FormNotAssignedException ex)
                        {
                            // FormNotAssignedException is shown to the user without being reported
                            // to Insights, unlike other failures below.
                            Dialogs.Alert(ex.Message, AppResources.RoutingFailed, AppResources.OK);
                            Dialogs.HideLoading();
                        }
                        catch (Exception ex)
                        {
                            Dialogs.HideLoading();
                            DebugLog.WriteLine(ex.Message);
                            Insights.ReportException(ex);
                            Dialogs.Alert(ex.Message, AppResources.RoutingFailed, AppResources.OK);
                        }
                    });
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLine(ex.Message);
                    Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
                }
            });
        }
        }

        public override void Init(object args)
        {
            base.Init(args);
            Title = AppResources.Route;
            if (Form == null)
                Form = new FormSubmission();

            // Form takes whatever the base class holds as the current submission, which may be
            // null.
            Form = CurrentFormSubmission;
            // Group mode starts on public groups.
            if(IsGroupsVisible)
                InitGroupsList(0);
            else
                InitUsersList();
        }

        /// <summary>
        /// Initializes the users list.
        /// </summary>
        async void InitUsersList()
        {
            // Init is not awaited here, so the page shows before this list arrives.
            var users = await _systemUserService.SelectUsersForRoute();
            if (users != null)
                Usersdata = users.ToList();

            // A separate copy, so filtering never changes Usersdata; a null result yields an empty
            // list.
            FilteredUsersData = new List<SystemUser>(Usersdata ?? new List<SystemUser>());
        }

        async void InitGroupsList(int index)
        {
            try
            {
                // Both properties share one new empty list before the await, so the view clears at
                // once; if no active groups are found they keep that same empty instance.
                FilteredUsersData = Usersdata = new List<SystemUser>();
                if (index == 0)
                {
                    // Public groups: every route group flagged active.
                    var groupsList = await _routeGroupRepository.FindAllAsync(x => x.IsActive == true);
                    if (groupsList != null && groupsList.Any())
                    {
                        foreach (var i in groupsList)
                        {
                            SystemUser temp = new SystemUser();
                            // FullName carries the group name so the search filter matches groups
                            // by name.
                            temp.FullName = i.Name;
                            temp.GroupID = i.Id;
                            temp.IsPublicGroup = true;
                            Usersdata.Add(temp);
                        }
                        // Adding to Usersdata raised no notification, so assigning this new copy
                        // is what refreshes the view.
                        FilteredUsersData = new List<SystemUser>(Usersdata);
                    }
                }
                else 
                {
                    // Personal groups: active entries whose UserId is the signed-in user's.
                    var groupsList = await _userRouteGroupRepository.FindAllAsync(x => x.UserId == App.CurrentUser.UserId && x.IsActive == true);
                    if (groupsList != null && groupsList.Any())
                    {
                        foreach(var i in groupsList)
                        {
                            SystemUser temp = new SystemUser();
                            temp.UserId = i.UserId;
                            temp.IsUserGroup = true;
                            temp.GroupID = i.Id;
                            temp.FullName = i.Name;
                            Usersdata.Add(temp);
                        }
                        FilteredUsersData = new List<SystemUser>(Usersdata);
                    }
                }

            }
            catch (Exception e)
            {
                // Failures are only logged, leaving the list empty.
                DebugLog.WriteLine(e.Message);
            }
        }

        void OnSearchTextChanged()
        {
            try
            {
                if (!string.IsNullOrEmpty(SearchText))
                {

                    // Case-insensitive substring match on FullName, e.g. text "an" keeps "Dana
                    // Lee" and drops "Bo Kim". A null Usersdata or FullName throws and is reported
                    // by the catch below.
                    FilteredUsersData = new List<SystemUser>(Usersdata.Where(i => i.FullName.ToLower().Contains(SearchText.ToLower())));
                    // Repeats the same test over Usersdata; no match picks the empty-view message
                    // for the current mode.
                    if (!Usersdata.Any(i => i.FullName.ToLower().Contains(SearchText.ToLower())))
                    {
                        if (IsGroupsVisible)
                        {
                            EmptyViewErrorText = "No routing groups found.";
                        }
                        else
                        {
                            EmptyViewErrorText = "No users found.";
                        }
                    }

                }
                else
                {
                    // Empty text shows the full list itself, not a copy.
                    FilteredUsersData = Usersdata;
                }
            }
            catch (Exception ex)
            {
                Insights.ReportException(ex);
            }

        }

        /// <summary>
        /// Writes the routing target into Form; routeToID is a user id, user name or group id
        /// depending on routeType.
        /// </summary>
        async Task RouteFormToUser(string routeToID, string notes, RouteType routeType)
        {
            if (Form == null)
                return;
            // For user forms, EntityId is swapped to the same form's record for the target user.
            // E.g. EntityId 50 finds a row with FormId 7; if the target user's row for FormId 7
            // has ServerId 82, EntityId becomes 82.
            if (Form.EntityType.Equals(FormTypes.UserForm.ToString()))
            {
                var tempForm = await _userFormRepository.FirstOrDefaultAsync(a => a.ServerId == Form.EntityId);
                // No matching row gives FormId 0, which then finds a record only if one has FormId
                // 0.
                var formId = tempForm?.FormId ?? 0;

                SystemUser user = null;
                if (VersionHelper.VersionCompare_5_0_14() >= 0)
                {
                    user = await _systemUserRepository.FirstOrDefaultAsync(a => a.UserId == routeToID);
                }
                else
                {
                    user = await _systemUserRepository.FirstOrDefaultAsync(a => a.UserName == routeToID);
                }

                // Falls back to the original row's UserId when the target user is not in the local
                // repository, and to an empty string when neither exists.
                var userId = user != null ? user.UserId : (tempForm != null ? tempForm.UserId : string.Empty);
                var freshRecord = await _userFormRepository.FirstOrDefaultAsync(a => a.FormId == formId && a.UserId == userId);
                // Without a matching row EntityId stays as it was.
                if (freshRecord != null)
                    Form.EntityId = freshRecord.ServerId;

            }
            // Only the target field matching routeType is set; the other two keep their earlier
            // values.
            Form.IsRouted = true;
            if (routeType == RouteType.User)
                Form.RouteFormToUser = routeToID;
            else if (routeType == RouteType.PublicGroup)
                Form.RouteGroupID = routeToID;
            else if (routeType == RouteType.UserGroup)
                Form.UserRouteGroupID = routeToID;
            Form.Notes = notes;
            // Stores the updated submission before CategoryViewModel is told to refresh its
            // routing state.
            CurrentFormSubmission = Form;
            Navigation.NotifyViewModel<CategoryViewModel>(this, ViewModelNotificationType.RoutingUpdate);
        }

        /// <summary>
        /// Group change.
        /// </summary>
        public void GroupChanged(int index)
        {
            try
            {
                // Clearing the search first makes the filter reset before the new group list
                // loads.
                SearchText = string.Empty;
                InitGroupsList(index);
            }
            catch (Exception ex) { DebugLog.WriteLine(ex.Message); }
        }
    }
}
