/*
 * Builds the Autofac registration list for the whole app and hands it back unbuilt, so the caller
 * decides when to call Build and may add or override registrations first. Each concrete type is
 * exposed only under its interface. Lifetimes are chosen per line: the app object, navigation, the
 * database, the repository manager and the base API each get one shared instance per container,
 * and everything else is created fresh on every resolve. Constructor dependencies are matched when
 * a type is resolved, not here, so the order of these lines does not limit which type may depend
 * on which.
 */
using System.Reflection;
using Autofac;
using BelraRo.Core;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Repositories;
using BelraRo.Core.Services;
using BelraRo.Extension;
using BelraRo.Interfaces;
using BelraRo.Popups;
using BelraRo.Services;
using Xamarin.Forms;

namespace BelraRo.Helpers
{
    /// <summary>
    /// A static holder with no fields, so calling RegisterClass twice yields two independent
    /// builders with no shared state between them.
    /// </summary>
    public static class ContainerHelper
    {
        /// <summary>
        /// Returns a ContainerBuilder rather than a container, because Autofac allows Build to run
        /// only once per builder. If an interface ends up registered more than once, Autofac
        /// resolves the last registration for single resolves and returns all of them for
        /// IEnumerable requests. When swapping an implementation, put the new line after the old
        /// one or remove the old one.
        /// </summary>
        public static ContainerBuilder RegisterClass()
        {
            // A new builder on each call, so nothing registered here leaks into another container.
            var builder = new ContainerBuilder();

            // The lambda runs at the first resolve of IApp, not now, so Application.Current must
            // already be set by then. The as-cast gives null when Current is not an App.
            // SingleInstance caches whatever the first call returned for the life of the
            // container.
            builder.Register(c => Application.Current as App)
                .As<IApp>()
                .SingleInstance();

            // GetTypeInfo().Assembly picks the assembly that defines IApp. Only types in that
            // assembly are passed to the extension, so pages or view models placed in another
            // assembly need their own registration.
            builder.RegisterMvvmComponents(typeof(IApp).GetTypeInfo().Assembly); // register page / view model registrations via mvvm component extension

            // One shared navigation service per container, so every page and view model that
            // receives INavigationService talks to the same object and sees the same navigation
            // state it keeps.
            builder.RegisterType<NavigationService>()
                .As<INavigationService>()
                .SingleInstance();

            // Without a lifetime call, Autofac uses instance-per-dependency, so each consumer of
            // IInsightsService gets its own new object. This holds for every registration below
            // that has no SingleInstance.
            builder.RegisterType<InsightsService>()
                .As<IInsightsService>();

            builder.RegisterType<DialogsService>()
                .As<IDialogsService>();

            // Because of the .As call, LoginPopup is reachable only through ILoginPupup. Asking
            // the container for LoginPopup itself fails unless AsSelf is added. Each request
            // builds a new popup, so no popup instance is reused between two requests.
            builder.RegisterType<LoginPopup>()
                .As<ILoginPupup>();

            builder.RegisterType<AuthorizationPopup>()
                .As<IAuthorizationPopup>();

            builder.RegisterType<RejectionCommentPopup>()
                .As<IRejectionCommentPopup>();

            builder.RegisterType<RouteCommentPopup>()
                .As<IRouteCommentPopup>();

            // The database wrapper is a singleton, so every repository or helper that takes
            // IAppDatabase shares one object. Removing SingleInstance would give each consumer a
            // separate instance.
            builder.RegisterType<AppDatabase>()
                .As<IAppDatabase>()
                .SingleInstance();

            #region Repository DI

            // A singleton that depends on per-dependency components keeps the instances it
            // received at its own creation for the whole container lifetime. Anything injected
            // into AppRepositoryManager therefore behaves as shared, whatever its own registration
            // says.
            builder.RegisterType<AppRepositoryManager>()
                .As<IAppRepositoryManager>()
                .SingleInstance();

            // Repositories from here down have no lifetime call, so two services that each take
            // the same repository interface hold two separate repository objects.
            builder.RegisterType<FormRepository>()
                .As<IFormRepository>();

            builder.RegisterType<FormCategoryRepository>()
                .As<IFormCategoryRepository>();

            builder.RegisterType<FormCategoryQuestionFieldMaskRepository>()
                .As<IFormCategoryQuestionFieldMaskRepository>();

            builder.RegisterType<FormCategoryQuestionFieldMaskRepository>()
                .As<IFormCategoryQuestionFieldMaskRepository>();

            builder.RegisterType<FormCategoryQuestionRepository>()
                .As<IFormCategoryQuestionRepository>();

            builder.RegisterType<FormFormCategoryRepository>()
                .As<IFormFormCategoryRepository>();

            builder.RegisterType<FormAnswerImageRepository>()
                .As<IFormAnswerImageRepository>();

            builder.RegisterType<FormAnswerTypeRepository>()
                .As<IFormAnswerTypeRepository>();

            builder.RegisterType<FormCategoryQuestionsQueryRepository>()
                .As<IFormCategoryQuestionsQueryRepository>();

            builder.RegisterType<FormSubmissionRepository>()
                .As<IFormSubmissionRepository>();

            builder.RegisterType<FormSubmissionAnswerRepository>()
                .As<IFormSubmissionAnswerRepository>();

            builder.RegisterType<FormSubmissionCategoryRepository>()
                .As<IFormSubmissionCategoryRepository>();

            builder.RegisterType<FormSubmissionQuestionFieldMaskRepository>()
                .As<IFormSubmissionQuestionFieldMaskRepository>();

            builder.RegisterType<FormSubmissionQuestionRepository>()
                .As<IFormSubmissionQuestionRepository>();

            builder.RegisterType<FormReferenceRepository>()
                .As<IFormReferenceRepository>();

            // Job, vendor, list and personnel repositories follow the same interface-per-class,
            // per-dependency pattern as the form repositories above.
            builder.RegisterType<JobRepository>()
                .As<IJobRepository>();

            builder.RegisterType<JobFormCategoryRepository>()
                .As<IJobFormCategoryRepository>();

            builder.RegisterType<JobFormRepository>()
                .As<IJobFormRepository>();

            builder.RegisterType<JobVendorRepository>()
                .As<IJobVendorRepository>();

            builder.RegisterType<ListTableRepository>()
                .As<IListTableRepository>();

            builder.RegisterType<ListTableItemRepository>()
                .As<IListTableItemRepository>();

            builder.RegisterType<PersonnelRepository>()
                .As<IPersonnelRepository>();

            builder.RegisterType<QuestionAutoIncrementRepository>()
                .As<IQuestionAutoIncrementRepository>();

            builder.RegisterType<QuestionListTableRepository>()
                .As<IQuestionListTableRepository>();

            builder.RegisterType<QuestionTableListRepository>()
                .As<IQuestionTableListRepository>();

            // Each of these is resolved only through its I-prefixed interface. A constructor
            // parameter typed to the concrete class will not resolve.
            builder.RegisterType<RowVersionsRepository>()
                .As<IRowVersionsRepository>();

            builder.RegisterType<SystemFeatureRepository>()
                .As<ISystemFeatureRepository>();

            builder.RegisterType<SystemUserRepository>()
                .As<ISystemUserRepository>();

            builder.RegisterType<SubmittedFormsRepository>()
                .As<ISubmittedFormsRepository>();

            // The two sync repositories are also per-dependency, so any state they keep in fields
            // is not shared between consumers.
            builder.RegisterType<SyncSettingsRepository>()
                .As<ISyncSettingsRepository>();

            builder.RegisterType<SyncDataInfoRepository>()
                .As<ISyncDataInfoRepository>();

            builder.RegisterType<TableListRepository>()
                .As<ITableListRepository>();

            builder.RegisterType<TableEntryRepository>()
                .As<ITableEntryRepository>();

            builder.RegisterType<UserFormRepository>()
                .As<IUserFormRepository>();

            builder.RegisterType<UserFormCategoryRepository>()
                .As<IUserFormCategoryRepository>();

            builder.RegisterType<VendorRepository>()
                .As<IVendorRepository>();


            // Settings, route group and user route group repositories are registered the same way
            // as the ones above.
            builder.RegisterType<SettingsRepository>()
                .As<ISettingsRepository>();

            builder.RegisterType<UserRouteGroupRepository>()
                .As<IUserRouteGroupRepository>();

            builder.RegisterType<RouteGroupRepository>()
                .As<IRouteGroupRepository>();

            // The InvMobile repositories are listed here in the repository region. Their matching
            // services are registered near the end, in the StockTransfer region.
            builder.RegisterType<InvMobileHeaderRepository>()
                .As<IInvMobileHeaderRepository>();

            builder.RegisterType<InvMobileHeaderDetailsRepository>()
                .As<IInvMobileHeaderDetailsRepository>();

            builder.RegisterType<InvMobileHeaderDetailsStatusRepository>()
                .As<IInvMobileHeaderDetailsStatusRepository>();

            builder.RegisterType<InvMobileHeaderHistoryRepository>()
                .As<IInvMobileHeaderHistoryRepository>();

            builder.RegisterType<InvMobileHeaderTypeRepository>()
                .As<IInvMobileHeaderTypeRepository>();

            builder.RegisterType<InvMobileHeaderTypeStatusRepository>()
                .As<IInvMobileHeaderTypeStatusRepository>();

            builder.RegisterType<InvMobileImagesRepository>()
                .As<IInvMobileImagesRepository>();

            builder.RegisterType<InvMobileInventoryRepository>()
                .As<IInvMobileInventoryRepository>();

            builder.RegisterType<InvMobileItemBarcodesRepository>()
                .As<IInvMobileItemBarcodesRepository>();

            builder.RegisterType<InvMobileItemRepository>()
                .As<IInvMobileItemRepository>();

            builder.RegisterType<InvMobileItemTypeRepository>()
                .As<IInvMobileItemTypeRepository>();

            builder.RegisterType<InvMobileItemUomRepository>()
                .As<IInvMobileItemUomRepository>();

            builder.RegisterType<InvMobileCustomUomRepository>()
                .As<IInvMobileCustomUomRepository>();

            builder.RegisterType<InvMobileLocationAreaRepository>()
                .As<IInvMobileLocationAreaRepository>();

            builder.RegisterType<InvMobileLocationRepository>()
                .As<IInvMobileLocationRepository>();

            builder.RegisterType<InvMobileUserProfileRepository>()
                .As<IInvMobileUserProfileRepository>();

            #endregion


            #region Service DI

            // BaseApi is the only API type given SingleInstance. Each per-dependency Api class
            // registered below that takes IBaseApi receives this same shared object.
            builder.RegisterType<BaseApi>()
                .As<IBaseApi>()
                .SingleInstance();

            // Service and Api classes are mostly registered in pairs, each under its own
            // interface. The order inside a pair does not matter, because different interfaces
            // never replace one another.
            builder.RegisterType<SyncApi>()
                .As<ISyncApi>();

            // Login, client, setting, account and sync data services are per-dependency, so each
            // page or view model that takes them gets a fresh instance.
            builder.RegisterType<LoginService>()
                .As<ILoginService>();

            builder.RegisterType<ClientService>()
                .As<IClientService>();

            builder.RegisterType<SettingService>()
                .As<ISettingService>();

            builder.RegisterType<AccountService>()
                .As<IAccountService>();

            // SyncDataService is created anew for each dependent. Anything that must persist
            // across resolves has to live in a singleton such as the database or the repository
            // manager, or in storage.
            builder.RegisterType<SyncDataService>()
                .As<ISyncDataService>();

            builder.RegisterType<JobFormService>()
                .As<IJobFormService>();

            // Media picker and permission services are registered in the shared assembly, like
            // every other type in this method, with no platform condition.
            builder.RegisterType<MediaPickerService>()
               .As<IMediaPickerService>();

            builder.RegisterType<PermissionService>()
               .As<IPermissionService>();

            builder.RegisterType<FormReferenceService>()
                .As<IFormReferenceService>();

            builder.RegisterType<FormCategoryQuestionService>()
                .As<IFormCategoryQuestionService>();

            // The form category question pair exposes its Api class as IFormCategoryQuestionApi,
            // separate from the service interface, so consumers choose which layer to depend on.
            builder.RegisterType<FormCategoryQuestionApi>()
                .As<IFormCategoryQuestionApi>();

            builder.RegisterType<FormCategoryService>()
                .As<IFormCategoryService>();

            builder.RegisterType<FormCategoryApi>()
                .As<IFormCategoryApi>();

            builder.RegisterType<FormSubmissionService>()
                .As<IFormSubmissionService>();

            builder.RegisterType<FormSubmissionApi>()
                .As<IFormSubmissionApi>();

            builder.RegisterType<FormService>()
                .As<IFormService>();

            builder.RegisterType<FormApi>()
                .As<IFormApi>();

            builder.RegisterType<FormAnswerTypeService>()
                .As<IFormAnswerTypeService>();

            builder.RegisterType<FormAnswerTypeApi>()
                .As<IFormAnswerTypeApi>();

            builder.RegisterType<FormCategoryQuestionsQueryService>()
                .As<IFormCategoryQuestionsQueryService>();

            builder.RegisterType<FormCategoryQuestionsQueryApi>()
                .As<IFormCategoryQuestionsQueryApi>();

            builder.RegisterType<FormReferenceService>()
                .As<IFormReferenceService>();

            builder.RegisterType<FormReferenceApi>()
                .As<IFormReferenceApi>();

            builder.RegisterType<JobFormService>()
                .As<IJobFormService>();

            builder.RegisterType<JobFormApi>()
                .As<IJobFormApi>();

            builder.RegisterType<JobFormCategoryService>()
                .As<IJobFormCategoryService>();

            builder.RegisterType<JobFormCategoryApi>()
                .As<IJobFormCategoryApi>();

            builder.RegisterType<JobService>()
                .As<IJobService>();

            builder.RegisterType<JobApi>()
                .As<IJobApi>();

            builder.RegisterType<JobVendorService>()
                .As<IJobVendorService>();

            builder.RegisterType<JobVendorApi>()
                .As<IJobVendorApi>();

            builder.RegisterType<ListTableService>()
                .As<IListTableService>();

            builder.RegisterType<ListTableApi>()
                .As<IListTableApi>();

            builder.RegisterType<ListTableItemService>()
                .As<IListTableItemService>();

            builder.RegisterType<ListTableItemApi>()
                .As<IListTableItemApi>();

            builder.RegisterType<PersonnelService>()
                .As<IPersonnelService>();

            builder.RegisterType<PersonnelApi>()
                .As<IPersonnelApi>();

            builder.RegisterType<QuestionAutoIncrementService>()
                .As<IQuestionAutoIncrementService>();

            // The Api that sits beside QuestionAutoIncrementService is registered as
            // AutoIncrementApi under IAutoIncrementApi, without the Question prefix, so that is
            // the exact type to request.
            builder.RegisterType<AutoIncrementApi>()
                .As<IAutoIncrementApi>();

            builder.RegisterType<QuestionListTableService>()
                .As<IQuestionListTableService>();

            builder.RegisterType<QuestionListTableApi>()
                .As<IQuestionListTableApi>();

            builder.RegisterType<QuestionTableListService>()
                .As<IQuestionTableListService>();

            builder.RegisterType<QuestionTableListApi>()
                .As<IQuestionTableListApi>();

            builder.RegisterType<SystemFeatureService>()
                .As<ISystemFeatureService>();

            builder.RegisterType<SystemFeatureApi>()
                .As<ISystemFeatureApi>();

            builder.RegisterType<SystemUserService>()
                .As<ISystemUserService>();

            builder.RegisterType<SystemUserApi>()
                .As<ISystemUserApi>();

            builder.RegisterType<TableListService>()
                .As<ITableListService>();

            builder.RegisterType<TableListApi>()
                .As<ITableListApi>();

            builder.RegisterType<TableEntryService>()
                .As<ITableEntryService>();

            builder.RegisterType<TableEntryApi>()
                .As<ITableEntryApi>();

            builder.RegisterType<UserFormService>()
                .As<IUserFormService>();

            builder.RegisterType<UserFormApi>()
                .As<IUserFormApi>();

            builder.RegisterType<UserFormCategoryService>()
                .As<IUserFormCategoryService>();

            builder.RegisterType<UserFormCategoryApi>()
                .As<IUserFormCategoryApi>();

            builder.RegisterType<VendorService>()
                .As<IVendorService>();

            builder.RegisterType<VendorApi>()
                .As<IVendorApi>();

            // Here the Api is listed before its Service, which changes nothing, because each line
            // registers a different interface.
            builder.RegisterType<RouteGroupApi>()
                .As<IRouteGroupApi>();

            builder.RegisterType<RouteGroupService>()
                .As<IRouteGroupService>();

            builder.RegisterType<UserRouteGroupApi>()
                .As<IUserRouteGroupApi>();

            builder.RegisterType<UserRouteGroupService>()
                .As<IUserRouteGroupService>();

            // The field mask, submission and answer image services have no separate Api
            // registration in this block. They are resolved only through the interfaces shown.
            builder.RegisterType<FormSubmissionQuestionFieldMaskService>()
                .As<IFormSubmissionQuestionFieldMaskService>();

            builder.RegisterType<FormCategoryQuestionFieldMaskService>()
                .As<IFormCategoryQuestionFieldMaskService>();

            builder.RegisterType<FormSubmissionCategoryService>()
                .As<IFormSubmissionCategoryService>();

            builder.RegisterType<FormSubmissionAnswerService>()
                .As<IFormSubmissionAnswerService>();

            builder.RegisterType<FormSubmissionQuestionService>()
                .As<IFormSubmissionQuestionService>();

            builder.RegisterType<FormAnswerImageService>()
                .As<IFormAnswerImageService>();

            // SystemUserFormService and DashboardTileService are plain per-dependency
            // registrations like the rest of the region.
            builder.RegisterType<SystemUserFormService>()
                .As<ISystemUserFormService>();

            builder.RegisterType<DashboardTileService>()
                .As<IDashboardTileService>();

            #endregion


            #region Helper DI

            // Helpers use the same interface-only, per-dependency pattern as the services. None of
            // the helpers in this region is a singleton.
            builder.RegisterType<ClientHelper>()
                .As<IClientHelper>();

            // DatabaseOperation, DatabaseHelper and DatabaseContainer are each created per
            // consumer. If they use IAppDatabase, they all still reach the one shared database
            // instance registered earlier.
            builder.RegisterType<DatabaseOperation>()
                .As<IDatabaseOperation>();

            builder.RegisterType<DatabaseHelper>()
                .As<IDatabaseHelper>();

            builder.RegisterType<DatabaseContainer>()
                .As<IDatabaseContainer>();

            builder.RegisterType<ImageContainer>()
                .As<IImageContainer>();

            builder.RegisterType<LoadingOverlayContainer>()
                .As<ILoadingOverlayContainer>();

            // SyncHelper and AppSyncHelper are two separate registrations under two separate
            // interfaces. Resolving one never yields the other.
            builder.RegisterType<SyncHelper>()
                .As<ISyncHelper>();

            // HttpClientHelper is per-dependency, so each resolve constructs a new helper object.
            builder.RegisterType<HttpClientHelper>()
                .As<IHttpClientHelper>();

            // IOSAppBackgroundService is registered unconditionally in this shared method.
            // Resolving IIOSAppBackgroundService works on any platform where the class can be
            // constructed.
            builder.RegisterType<IOSAppBackgroundService>()
                .As<IIOSAppBackgroundService>();

            builder.RegisterType<DatabaseUpgradeHelper>()
                .As<IDatabaseUpgradeHelper>();

            builder.RegisterType<AppSyncHelper>()
                .As<IAppSyncHelper>();

            builder.RegisterType<FormReferenceHelper>()
                .As<IFormReferenceHelper>();

            #endregion

            #region New StockTransfer Services

            // The StockTransfer services mirror the InvMobile repositories registered above. Each
            // is per-dependency and exposed only through its interface.
            builder.RegisterType<InvMobileService>()
                .As<IInvMobileService>();

            builder.RegisterType<InvMobileHeaderService>()
                .As<IInvMobileHeaderService>();

            builder.RegisterType<InvMobileHeaderDetailsService>()
                .As<IInvMobileHeaderDetailsService>();

            builder.RegisterType<InvMobileHeaderDetailsStatusService>()
                .As<IInvMobileHeaderDetailsStatusService>();

            builder.RegisterType<InvMobileHeaderHistoryService>()
                .As<IInvMobileHeaderHistoryService>();

            builder.RegisterType<InvMobileHeaderTypeService>()
                .As<IInvMobileHeaderTypeService>();

            builder.RegisterType<InvMobileHeaderTypeStatusService>()
                .As<IInvMobileHeaderTypeStatusService>();

            builder.RegisterType<InvMobileImagesService>()
                .As<IInvMobileImagesService>();

            builder.RegisterType<InvMobileInventoryService>()
                .As<IInvMobileInventoryService>();

            builder.RegisterType<InvMobileItemService>()
                 .As<IInvMobileItemService>();

            builder.RegisterType<InvMobileItemBarcodesService>()
                .As<IInvMobileItemBarcodesService>();

            builder.RegisterType<InvMobileItemTypeService>()
                .As<IInvMobileItemTypeService>();

            builder.RegisterType<InvMobileItemUomService>()
                .As<IInvMobileItemUomService>();

            builder.RegisterType<InvMobileCustomUomService>()
                .As<IInvMobileCustomUomService>();

            builder.RegisterType<InvMobileLocationService>()
                .As<IInvMobileLocationService>();

            builder.RegisterType<InvMobileLocationAreaService>()
                .As<IInvMobileLocationAreaService>();

            builder.RegisterType<InvMobileUserProfileService>()
                .As<IInvMobileUserProfileService>();

            // Only three InvMobile Api types are registered. A constructor asking for any other
            // InvMobile Api interface will throw at resolve time unless it is registered elsewhere
            // before Build.
            builder.RegisterType<InvMobileApi>()
                .As<IInvMobileApi>();

            builder.RegisterType<InvMobileHeaderApi>()
                .As<IInvMobileHeaderApi>();

            builder.RegisterType<InvMobileHeaderDetailsApi>()
                .As<IInvMobileHeaderDetailsApi>();


            #endregion


            // Returns the builder unbuilt. The caller must call Build exactly once, and any
            // registration the caller adds afterwards for an interface already listed here
            // replaces it for single resolves.
            return builder;
        }
    }
}
