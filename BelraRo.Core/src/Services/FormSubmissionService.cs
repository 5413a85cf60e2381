using BelraRo.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using BelraRo.Core.Enum;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Core.Utilities;
using System.Net.Http;
using BelraRo.Core.Helpers;
using System.Net;
using BelraRo.Core.Enums;
using System.Globalization;
using BelraRo.Core.Factories;
using BelraRo.Interfaces;
using Xamarin.Forms;
using BelraRo.Core.Extensions;
using Newtonsoft.Json;

namespace BelraRo.Core.Services
{
    public class FormSubmissionService : ServiceBase, IFormSubmissionService
    {
        int BackgroundTaskID = 0;
        private readonly IAppDatabase _appDatabase;
        private readonly IFormAnswerImageRepository _formAnswerImageRepository;
        private readonly IFormRepository _formRepository;
        private readonly IFormCategoryQuestionFieldMaskRepository _formCategoryQuestionFieldMaskRepository;
        private readonly IFormCategoryRepository _formCategoryRepository;
        private readonly IFormSubmissionAnswerRepository _formSubmissionAnswerRepository;
        private readonly IFormSubmissionCategoryRepository _formSubmissionCategoryRepository;
        private readonly IFormSubmissionQuestionRepository _formSubmissionQuestionRepository;
        private readonly IFormSubmissionRepository _formSubmissionRepository;
        private readonly IJobRepository _jobRepository;
        private readonly IJobFormCategoryRepository _jobFormCategoryRepository;
        private readonly IJobFormRepository _jobFormRepository;
        private readonly ISystemUserRepository _systemUserRepository;
        private readonly IUserFormRepository _userFormRepository;
        private readonly IUserFormCategoryRepository _userFormCategoryRepository;
        private readonly IFormSubmissionQuestionFieldMaskRepository _formSubmissionQuestionFieldMaskRepository;
        private readonly ISubmittedFormsRepository _submittedFormsRepository;
        private readonly IInsightsService _insightsService;
        private readonly IFormSubmissionApi _formSubmissionApi;
        private readonly ISettingService _settingService;
        private readonly IAccountService _accountService;
        private readonly IBaseApi _baseApi;
        public IFormCategoryService _formCategoryService;
        public IFormCategoryQuestionService _formCategoryQuestionService;
        public IFormCategoryQuestionsQueryService _formCategoryQuestionsQueryService;
        public IFormAnswerTypeService _formAnswerTypeService;
        public IFormSubmissionAnswerService _formSubmissionAnswerService;
        public IFormSubmissionCategoryService _formSubmissionCategoryService;
        public IFormSubmissionQuestionService _formSubmissionQuestionService;
        public IFormCategoryQuestionFieldMaskService _formCategoryQuestionFieldMaskService;
        public IFormSubmissionQuestionFieldMaskService _formSubmissionQuestionFieldMaskService;
        public IFormAnswerImageService _formAnswerImageService;
        public ISystemUserService _systemUserService;
        private readonly IFormReferenceService _formReferenceService;
        private readonly IImageContainer _imageContainer;
        private readonly IIOSAppBackgroundService _iOSAppBackgroundService;
        private readonly IFormReferenceHelper _formReferenceHelper;

        public FormSubmissionService(IAppRepositoryManager appRepositoryManager,
                                     IAppDatabase appDatabase,
                                     IFormSubmissionRepository formSubmissionRepository,
                                     IFormSubmissionCategoryRepository formSubmissionCategoryRepository,
                                     IFormSubmissionQuestionRepository formSubmissionQuestionRepository,
                                     IFormSubmissionAnswerRepository formSubmissionAnswerRepository,
                                     IFormRepository formRepository,
                                     IUserFormRepository userFormRepository,
                                     IJobFormRepository jobFormRepository,
                                     IFormCategoryRepository formCategoryRepository,
                                     IUserFormCategoryRepository userFormCategoryRepository,
                                     IJobFormCategoryRepository jobFormCategoryRepository,
                                     IFormCategoryQuestionFieldMaskRepository formCategoryQuestionFieldMaskRepository,
                                     ISystemUserRepository systemUserRepository,
                                     IFormAnswerImageRepository formAnswerImageRepository,
                                     IJobRepository jobRepository,
                                     IFormSubmissionQuestionFieldMaskRepository formSubmissionQuestionFieldMaskRepository,
                                     ISubmittedFormsRepository submittedFormsRepository,
                                     IFormSubmissionApi formSubmissionApi,
                                     ISettingService settingService,
                                     IAccountService accountService,
                                     IFormCategoryService formCategoryService,
                                     IFormCategoryQuestionService formCategoryQuestionService,
                                     IFormAnswerTypeService formAnswerTypeService,
                                     IFormSubmissionAnswerService formSubmissionAnswerService,
                                     IFormSubmissionCategoryService formSubmissionCategoryService,
                                     IFormSubmissionQuestionService formSubmissionQuestionService,
                                     IFormCategoryQuestionFieldMaskService formCategoryQuestionFieldMaskService,
                                     IFormSubmissionQuestionFieldMaskService formSubmissionQuestionFieldMaskService,
                                     IFormAnswerImageService formAnswerImageService,
                                     ISystemUserService systemUserService,
                                     IFormCategoryQuestionsQueryService formCategoryQuestionsQueryService,
                                     IInsightsService insightsService,
                                     IBaseApi baseApi,
                                     IImageContainer imageContainer,
                                     IIOSAppBackgroundService iOSAppBackgroundService,
                                     IFormReferenceService formReferenceService,
                                     IFormReferenceHelper formReferenceHelper) : base(appRepositoryManager)
        {
            _appDatabase = appDatabase;
            _imageContainer = imageContainer;
            _iOSAppBackgroundService = iOSAppBackgroundService;
            _formReferenceHelper = formReferenceHelper;

            _formSubmissionRepository = formSubmissionRepository;
            _formSubmissionCategoryRepository = formSubmissionCategoryRepository;
            _formSubmissionQuestionRepository = formSubmissionQuestionRepository;
            _formRepository = formRepository;
            _userFormRepository = userFormRepository;
            _jobFormRepository = jobFormRepository;
            _formSubmissionAnswerRepository = formSubmissionAnswerRepository;
            _formCategoryRepository = formCategoryRepository;
            _userFormCategoryRepository = userFormCategoryRepository;
            _jobFormCategoryRepository = jobFormCategoryRepository;
            _formCategoryQuestionFieldMaskRepository = formCategoryQuestionFieldMaskRepository;
            _systemUserRepository = systemUserRepository;
            _formAnswerImageRepository = formAnswerImageRepository;
            _jobRepository = jobRepository;
            _formSubmissionQuestionFieldMaskRepository = formSubmissionQuestionFieldMaskRepository;
            _submittedFormsRepository = submittedFormsRepository;
            _settingService = settingService;
            _accountService = accountService;
            _formCategoryService = formCategoryService;
            _formCategoryQuestionService = formCategoryQuestionService;
            _formAnswerTypeService = formAnswerTypeService;
            _formSubmissionAnswerService = formSubmissionAnswerService;
            _formSubmissionCategoryService = formSubmissionCategoryService;
            _formSubmissionQuestionService = formSubmissionQuestionService;
            _formCategoryQuestionFieldMaskService = formCategoryQuestionFieldMaskService;
            _formSubmissionQuestionFieldMaskService = formSubmissionQuestionFieldMaskService;
            _formAnswerImageService = formAnswerImageService;
            _systemUserService = systemUserService;
            _formCategoryQuestionsQueryService = formCategoryQuestionsQueryService;
            _insightsService = insightsService;
            _formReferenceService = formReferenceService;
            _formSubmissionApi = formSubmissionApi;
            _baseApi = baseApi;
        }

        public async Task<bool> DoesContainReferenceCategory(int formSubmissionId)
        {
            var formSubmission = await GetFormSubmission(formSubmissionId);
            if (formSubmission.FormSubmissionCategories.Any(a => a.Name == FormCategoryEnum.Name))
            {
                return true;
            }

            return false;
        }

        public bool DoesContainReferenceCategory(int formSubmissionId, out string description)
        {
            var query = "SELECT fsa.AnswerValue FROM FormSubmissionCategory as fsc inner join FormSubmissionQuestion as fsq on fsc.Id = fsq.FormSubmissionCategoryId inner join FormSubmissionAnswer as fsa on fsq.Id = fsa.FormSubmissionQuestionId where fsc.FormSubmissionID = ? and fsc.Name = ? and fsq.Question = ?";
            var firstOrDefault = _appDatabase.ExecuteSql<FormSubmissionAnswer>(query, formSubmissionId, FormCategoryEnum.Name, FormCategoryEnum.Question).FirstOrDefault();

            if (firstOrDefault != null)
            {
                description = firstOrDefault.AnswerValue;
                return true;
            }

            description = string.Empty;
            return false;
        }

        public async Task<string> GetReferenceCategoryAnswerFromFormSubmission(int id)
        {
            var formSubmission = await GetFormSubmission(id);
            var category = formSubmission.FormSubmissionCategories.FirstOrDefault(a => a.Name == FormCategoryEnum.Name);
            return category.FormSubmissionQuestions.FirstOrDefault().FormSubmissionAnswer.AnswerValue;
        }

        public async Task<FormSubmission> GetFormSubmissionWithChildren(int id)
        {
            return await _formSubmissionRepository.FirstOrDefaultAsync(x => x.Id == id);
        }

        public async Task<FormSubmission> GetFormSubmission(int id)
        {
            var form = await _formSubmissionRepository.FirstOrDefaultAsync(x => x.Id == id);

            var formCategories = await _formSubmissionCategoryRepository.FindAsync(a => a.FormSubmissionId == id);

            foreach (var formCategory in formCategories)
            {
                var questions = await AddQuestionsAndAnswersToFormSubmission(formCategory.Id);
                formCategory.FormSubmissionQuestions = questions.ToList();
                if (string.IsNullOrWhiteSpace(formCategory.Token))
                {
                    formCategory.Token = "##" + formCategory.Name?.Trim().Replace("!", "").Replace("#", "").Replace("$", "").Replace("&", "").Replace(" ", "").Replace(":", "").ToUpper() + "##";
                }

                // Enable Duplicate Icon for Category
                var formCategoryData = await _formCategoryRepository.SelectByServerId(formCategory.OriginalCategoryId);
                if (formCategoryData != null)
                {
                    formCategory.DuplicateEnabled = formCategoryData.AllowDuplication;
                }
            }

            form.FormSubmissionCategories = formCategories.ToList();

            return form;
        }

        protected async Task<List<FormSubmissionQuestion>> AddQuestionsAndAnswersToFormSubmission(int formCategoryId)
        {
            var questions = await _formSubmissionQuestionRepository.FindAsync(a => a.FormSubmissionCategoryId == formCategoryId);
            var newQuestions = new List<FormSubmissionQuestion>();

            foreach (var question in questions)
            {
                var answer = await _formSubmissionAnswerRepository.FirstOrDefaultAsync(x => x.FormSubmissionQuestionId == question.Id);

                if (answer is not null)
                {
                    answer.AnswerValue ??= string.Empty;
                    var originalSubmissionMask = await _formSubmissionQuestionFieldMaskRepository.FirstOrDefaultAsync(x => x.QuestionId == question.OriginalFormCategoryQuestionServerId);
                    FormSubmissionQuestionFieldMask submissionQuestionFieldMask = null;

                    if (originalSubmissionMask != null)
                    {
                        submissionQuestionFieldMask = new FormSubmissionQuestionFieldMask
                        {
                            Min = originalSubmissionMask.Min,
                            Max = originalSubmissionMask.Max,
                            QuestionId = originalSubmissionMask.QuestionId
                        };
                    }

                    newQuestions.Add(new FormSubmissionQuestion
                    {
                        AllowDescription = question.AllowDescription,
                        AllowDuplication = question.AllowDuplication,
                        AllowVendor = question.AllowVendor,
                        Token = question.Token,
                        FormSubmissionAnswerId = question.FormSubmissionAnswerId,
                        FormSubmissionCategoryId = question.FormSubmissionCategoryId,
                        OriginalFormCategoryQuestionServerId = question.OriginalFormCategoryQuestionServerId,
                        FormSubmissionAnswer = answer,
                        Question = question.Question,
                        Id = question.Id,
                        SortOrder = question.SortOrder,
                        QuestionActionEvent = question.QuestionActionEvent,
                        IsRequired = question.IsRequired,
                        IsRequiredOnSubmit = question.IsRequiredOnSubmit,
                        EntryType = question.EntryType,
                        FormSubmissionQuestionFieldMask = submissionQuestionFieldMask,
                        BatchNumber = question.BatchNumber,
                        FinalizeQuestionImages = question.FinalizeQuestionImages
                    });
                }
            }

            return newQuestions;
        }

        /*====== Get Unsynced count ======*/
        public async Task<int> GetCountOfUnsyncedForms()
        {
            var list = await _formSubmissionRepository.FindAsync(a => a.IsSubmitted && !a.IsPublished);
            return list.Count;
        }

        /// <summary>
        /// method to create a new form submission from a supplied userform
        /// </summary>
        /// <param name="userFormViewModel"></param>
        /// <returns>Task<FormSubmission></returns>
        public async Task<FormSubmission> CreateFromUserFormViewModel(UserFormViewModel userFormViewModel)
        {
            return await InitFormSubmission("UserForm", userFormViewModel);
        }

        /// <summary>
        /// method to get unfinished forms of the current user
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<FormSubmission>> GetUnfinishedForms()
        {
            var userName = _settingService.GetPreferences(AppPreferences.Username);
            var result = await _formSubmissionRepository.FindAsync(a => !a.IsSubmitted && !a.IsPublished && a.UserId == userName && !a.IsDeleted);
            return result.ToList();
        }

        public async Task<IEnumerable<FormSubmission>> GetActiveUnfinishedForms()
        {
            var userName = _settingService.GetPreferences(AppPreferences.Username);
            var result = await _formSubmissionRepository.FindAsync(a => !a.IsSubmitted && !a.IsPublished && a.UserId == userName && !a.IsDeleted);

            var activeUnfinishedForms = new List<FormSubmission>();
            foreach (var item in result)
            {
                var activeForm = await _formRepository.FirstOrDefaultAsync(x => x.Token == item.Token);
                if (activeForm != null)
                {
                    activeUnfinishedForms.Add(item);
                }
            }

            return activeUnfinishedForms;
        }

        public async Task<IEnumerable<FormSubmission>> GetActiveUnSyncedForms()
        {
            var userName = _settingService.GetPreferences(AppPreferences.Username);
            var result = await _formSubmissionRepository.FindAsync(a => a.IsSubmitted && !a.IsPublished && a.UserId == userName && !a.IsDeleted);

            var activeUnsyncedForms = new List<FormSubmission>();
            foreach (var item in result)
            {
                var activeForm = await _formRepository.FirstOrDefaultAsync(x => x.Token == item.Token);
                if (activeForm != null)
                {
                    activeUnsyncedForms.Add(item);
                }
            }

            return activeUnsyncedForms;
        }

        public async Task<IEnumerable<FormSubmission>> GetActiveToggeledUnSyncedForms()
        {
            var userName = _settingService.GetPreferences(AppPreferences.Username);
            var result = await _formSubmissionRepository.FindAsync(a => a.IsSubmitted && a.IsPublished && a.UserId == userName && !a.IsDeleted);

            var activeUnsyncedForms = new List<FormSubmission>();
            foreach (var item in result)
            {
                var activeForm = await _formRepository.FirstOrDefaultAsync(x => x.Token == item.Token);
                if (activeForm != null)
                {
                    activeUnsyncedForms.Add(item);
                }
            }

            return activeUnsyncedForms;
        }

        public async Task<string> GetFormNameFromFormSubmission(FormSubmission submission)
        {
            try
            {
                var form = new Form();

                if (submission.EntityType == "UserForm")
                {
                    var userForm = await _userFormRepository.FirstOrDefaultAsync(a => a.ServerId == submission.EntityId);
                    if (userForm != null)
                    {
                        form = await _formRepository.FirstOrDefaultAsync(a => a.Id == userForm.FormId);
                    }
                }

                if (submission.EntityType == "JobForm")
                {
                    var jobForm = await _jobFormRepository.FirstOrDefaultAsync(a => a.ServerId == submission.EntityId);
                    if (jobForm != null)
                    {
                        form = await _formRepository.FirstOrDefaultAsync(a => a.Id == jobForm.FormId);
                    }
                }

                return form == null ? string.Empty : form.Name;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public async Task SaveFormSubmission(FormSubmission form)
        {
            try
            {
                if (form != null)
                {
                    UserForm? userForm = null;
                    JobForm? jobForm = null;
                    var _tokenList = new List<string>();
                    if (form.EntityType == "UserForm")
                    {
                        userForm = await _userFormRepository.FirstOrDefaultAsync(a => a.Id == form.EntityId);
                        _tokenList = await GetListOfQuestionTokens(userForm.FormId);
                    }
                    else
                    {
                        jobForm = await _jobFormRepository.FirstOrDefaultAsync(a => a.Id == form.EntityId);
                        _tokenList = await GetListOfQuestionTokens(jobForm.FormId);
                    }

                    if (form.FormSubmissionCategories != null)
                    {
                        if (form.FormSubmissionCategories.Count > 0)
                        {
                            foreach (var category in form.FormSubmissionCategories)
                            {
                                var questions = await LoadQuestionsForFormSubmission(category.OriginalCategoryId, 0);

                                if (category.FormSubmissionQuestions == null)
                                {
                                    category.FormSubmissionQuestions = questions.ToList();
                                }
                                else
                                {
                                    category.FormSubmissionQuestions.OrderBy(a => a.SortOrder);
                                }
                            }
                        }
                    }

                    if (!form.IsRouted)
                    {
                        form.RouteFormToUser = string.Empty;
                    }

                    form.Status = FormSubmissionStatus.Saved.ToString();

                    if (form.Id > 0)
                    {
                        var updateForm = await _formSubmissionRepository.FirstOrDefaultAsync(x => x.Id == form.Id);
                        updateForm.LastUpdatedDate = DateTime.Now;
                        updateForm.IsSubmitted = form.IsSubmitted;

                        if (form.IsSubmitted)
                        {
                            updateForm.DateSubmitted = DateTime.Now;
                        }

                        foreach (var category in form.FormSubmissionCategories)
                        {
                            var submissionQuestions = category.FormSubmissionQuestions.Where(a => a.QuestionActionEvent == null);

                            foreach (var question in submissionQuestions)
                            {
                                if (question.ToBeDeleted)
                                {
                                    await DeleteDuplicateQuestions(question);
                                }
                                else if (question.Id > 0)
                                {
                                    await UpdateFormSubmissionQuestion(question);
                                }
                                else
                                {
                                    await InsertFormSubmissionQuestionAndAnswer(question);
                                }
                            }
                        }

                        if (form.IsRouted)
                        {
                            updateForm.IsRouted = form.IsRouted;
                            updateForm.RouteFormToUser = form.RouteFormToUser;
                        }

                        await _formSubmissionRepository.UpdateAsync(updateForm);
                    }
                    else
                    {
                        form.LastUpdatedDate = DateTime.Now;

                        if (form.IsSubmitted)
                        {
                            form.DateSubmitted = DateTime.Now;
                        }

                        await _formSubmissionRepository.InsertAsync(form);

                        foreach (var category in form.FormSubmissionCategories)
                        {
                            category.FormSubmissionId = form.Id;

                            await _formSubmissionCategoryService.Save(category);

                            var submissionQuestions = category.FormSubmissionQuestions.Where(a => a.QuestionActionEvent == null).ToList();
                            foreach (var question in submissionQuestions)
                            {
                                await MapFormSubmissionFieldMask(question);
                                question.FormSubmissionCategoryId = category.Id;
                                await _formSubmissionQuestionService.Save(question);
                                question.FormSubmissionAnswer.FormSubmissionQuestionId = question.Id;
                                var answer = question.FormSubmissionAnswer;
                                await _formSubmissionAnswerService.Save(answer);
                            }
                        }
                    }

                    var latestForm = await _formSubmissionRepository.FirstOrDefaultAsync(x => x.Id == form.Id);

                    var formReference = await _formReferenceHelper.GenerateFormReference(form, _tokenList);
                    latestForm.FormReference = formReference;

                    await _formSubmissionRepository.UpdateAsync(latestForm);

                    MessagingCenter.Send<object>(this, "UpdateUnfinishedDataIfNeeded");
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine($"{ex.Message}");
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        private async Task UpdateFormSubmissionQuestion(FormSubmissionQuestion questionsToUpdate)
        {
            await MapFormSubmissionQuestion(questionsToUpdate);
            await MapFormSubmissionAnswer(questionsToUpdate);
            await MapFormSubmissionFieldMask(questionsToUpdate);
        }

        private async Task MapFormSubmissionFieldMask(FormSubmissionQuestion questionsToUpdate)
        {
            if (questionsToUpdate.FormSubmissionQuestionFieldMask != null)
            {
                await _formSubmissionQuestionFieldMaskService.Save(questionsToUpdate.FormSubmissionQuestionFieldMask);
            }
        }

        private async Task MapFormSubmissionQuestion(FormSubmissionQuestion submissionQuestion)
        {
            var questionUpdating = await _formSubmissionQuestionRepository.FirstOrDefaultAsync(x => x.Id == submissionQuestion.Id);

            if (questionUpdating != null)
            {
                questionUpdating.SortOrder = submissionQuestion.SortOrder;
                await _formSubmissionQuestionRepository.UpdateAsync(questionUpdating);
            }
        }

        private async Task MapFormSubmissionAnswer(FormSubmissionQuestion submissionQuestion)
        {
            var answerUpdating = submissionQuestion.FormSubmissionAnswer;
            var answer = new FormSubmissionAnswer();
            var submissionAnswer = await _formSubmissionAnswerRepository.FirstOrDefaultAsync(x => x.Id == answerUpdating.Id);

            if (submissionAnswer is not null)
            {
                answer = submissionAnswer;
            }

            answer.AnswerValue = answerUpdating.AnswerValue;
            answer.TextAnswer = answerUpdating.TextAnswer;
            answer.SubContractorId = answerUpdating.SubContractorId;

            if (submissionAnswer is not null)
            {
                await _formSubmissionAnswerRepository.UpdateAsync(answer);
            }
            else
            {
                answer.FormSubmissionQuestionId = submissionQuestion.Id;
                await _formSubmissionAnswerService.Save(answer);
            }
        }

        private async Task InsertFormSubmissionQuestionAndAnswer(FormSubmissionQuestion newQuesiton)
        {
            await _formSubmissionQuestionService.Save(newQuesiton);

            newQuesiton.FormSubmissionAnswer.FormSubmissionQuestionId = newQuesiton.Id;

            await _formSubmissionAnswerService.Save(newQuesiton.FormSubmissionAnswer);
        }

        private async Task<List<FormSubmissionCategory>> GetFormCategoriesFromFormId(IFormViewModel viewModel)
        {
            var submissionCategoryList = new List<FormSubmissionCategory>();

            if (viewModel is JobFormViewModel)
            {
                var jobFormCategoryList = await GetJobFormCategoryEntities((JobFormViewModel)viewModel);

                foreach (var category in jobFormCategoryList)
                {
                    var formCategory = await _formCategoryRepository.SelectByServerId(category.FormCategoryId);
                    var questions = await GetCateogryQuestionsByCategoryId(category.FormCategoryId);

                    if (formCategory != null && questions != null)
                    {
                        submissionCategoryList.Add(new FormSubmissionCategory()
                        {
                            OriginalCategoryId = category.FormCategoryId,
                            FormSubmissionQuestions = questions.ToList(),
                            Name = formCategory.Name,
                            SortOrder = formCategory.SortOrder,
                            DuplicateEnabled = formCategory.AllowDuplication,
                            Token = formCategory.Token
                        });
                    }
                }

                return submissionCategoryList.DistinctBy(p => p.OriginalCategoryId).ToList();
            }
            else if (viewModel is UserFormViewModel)
            {
                var userFormCategory = await GetUserFormEntities((UserFormViewModel)viewModel);

                foreach (var category in userFormCategory)
                {
                    var formCategory = await _formCategoryRepository.SelectByServerId(category.FormCategoryId);

                    if (formCategory != null)
                    {
                        var questions = await GetCateogryQuestionsByCategoryId(category.FormCategoryId);

                        submissionCategoryList.Add(new FormSubmissionCategory()
                        {
                            OriginalCategoryId = category.FormCategoryId,
                            FormSubmissionQuestions = questions.ToList(),
                            Name = formCategory.Name,
                            SortOrder = formCategory.SortOrder,
                            DuplicateEnabled = formCategory.AllowDuplication,
                            Token = formCategory.Token
                        });
                    }
                }

                return submissionCategoryList.DistinctBy(p => p.OriginalCategoryId).ToList();
            }

            return submissionCategoryList;
        }

        private async Task<IEnumerable<UserFormCategory>> GetUserFormEntities(UserFormViewModel viewModel)
        {
            var result = await _userFormCategoryRepository.FindAsync(a => a.UserFormId == viewModel.UserForm.ServerId);
            return result;
        }

        private async Task<IEnumerable<JobFormCategory>> GetJobFormCategoryEntities(JobFormViewModel viewModel)
        {
            var result = await _jobFormCategoryRepository.FindAsync(a => a.JobFormId == viewModel.JobForm.ServerId);
            return result;
        }

        public async Task<List<FormSubmissionQuestion>> GetCateogryQuestionsByCategoryId(int categoryId)
        {
            var questions = await _formCategoryQuestionService.GetQuestionsByCategoryId(categoryId);

            var questionIds = questions.Select(a => a.ServerId).ToList();

            var masks = await _formCategoryQuestionFieldMaskRepository.FindAsync(a => questionIds.Contains(a.QuestionId));

            var formSubmissionQuestionList = new List<FormSubmissionQuestion>();

            foreach (var formCategoryQuestion in questions)
            {
                var answer = await DefaultFormSubmissionAnswer(formCategoryQuestion.FormAnswerTypeId);

                if (formCategoryQuestion.Token == FormQuestionEnum.YourName)
                {
                    var currentUser = _settingService.GetPreferences(AppPreferences.Username).ToLower();
                    var systemUser = await _systemUserRepository.FirstOrDefaultAsync(a => a.UserName.ToLower() == currentUser);
                    if (systemUser != null)
                    {
                        answer.AnswerValue = string.Format("{0} | {1}", systemUser.FullName, systemUser.EmployeeCode);
                    }
                }

                var fieldMask = masks.FirstOrDefault(a => a.QuestionId == formCategoryQuestion.ServerId);

                formSubmissionQuestionList.Add(new FormSubmissionQuestion()
                {
                    FormSubmissionAnswer = answer,
                    IsPublished = false,
                    Question = formCategoryQuestion.Description,
                    FormSubmissionCategoryId = formCategoryQuestion.FormCategoryId,
                    SortOrder = formCategoryQuestion.SortOrder,
                    AllowDescription = formCategoryQuestion.DisplayDescription,
                    AllowVendor = formCategoryQuestion.DisplayVendors,
                    AllowDuplication = formCategoryQuestion.AllowDuplicate,
                    OriginalFormCategoryQuestionServerId = formCategoryQuestion.ServerId,
                    Token = formCategoryQuestion.Token,
                    IsRequired = formCategoryQuestion.IsRequired,
                    IsRequiredOnSubmit = formCategoryQuestion.IsRequiredOnSubmit,
                    EntryType = formCategoryQuestion.EntryType,
                    BatchNumber = 1,
                    FormSubmissionQuestionFieldMask = fieldMask == null ? null : new FormSubmissionQuestionFieldMask
                    {
                        Max = fieldMask.Max,
                        Min = fieldMask.Min,
                        QuestionId = fieldMask.QuestionId
                    }
                });
            }

            return formSubmissionQuestionList;
        }

        private async Task<FormSubmissionAnswer> DefaultFormSubmissionAnswer(int formAnswerTypeId)
        {
            var answer = new FormSubmissionAnswer
            {
                AnswerValue = string.Empty,
                AnswerValueType = await _formAnswerTypeService.GetAnswerTypeById(formAnswerTypeId),
                IsPublished = false,
                TextAnswer = string.Empty,
            };
            return answer;
        }

        public async Task<FormSubmission> CreateFromJobFormViewModel(JobFormViewModel jobForm)
        {
            return await InitFormSubmission("JobForm", jobForm);
        }

        private async Task<FormSubmission> InitFormSubmission(string entityType, IFormViewModel viewModel)
        {
            var entityId = 0;

            if (viewModel is UserFormViewModel model)
            {
                entityId = model.UserForm.ServerId;
            }

            if (viewModel is JobFormViewModel)
            {
                entityId = ((JobFormViewModel)viewModel).JobForm.ServerId;
            }

            var formCategories = await GetFormCategoriesFromFormId(viewModel);

            var submission = new FormSubmission
            {
                DateCreated = DateTime.Now,
                EntityId = entityId,
                EntityType = entityType,
                IsPublished = false,
                IsSubmitted = false,
                LastUpdatedDate = DateTime.Now,
                UserId = _settingService.GetPreferences(AppPreferences.Username),
                FormSubmissionCategories = formCategories,
                Routable = viewModel.Form.IsRoutable,
                Token = viewModel.Form.Token
            };

            return submission;
        }

        public async Task<FormSubmission> UpdateDefaultValues(FormSubmission submission)
        {
            var formSubmission = submission;
            foreach (var formSubmissionCategory in formSubmission.FormSubmissionCategories)
            {
                foreach (var formSubmissionQuestion in formSubmissionCategory.FormSubmissionQuestions)
                {
                    var defaultValue = await _formCategoryQuestionsQueryService.GetDefaultValue(formSubmission, formSubmissionCategory, formSubmissionQuestion.OriginalFormCategoryQuestionServerId, 0);
                    DebugLog.WriteLine("Default Value: " + defaultValue);
                    formSubmissionQuestion.FormSubmissionAnswer.AnswerValue = defaultValue;
                }
            }

            return formSubmission;
        }

        public async Task LoadCategoriesForFormSubmission(FormSubmission formSubmission, IFormViewModel viewModel)
        {
            if (formSubmission != null && formSubmission.FormSubmissionCategories == null)
            {
                if (formSubmission.Id > 0)
                {
                    var categories = await _formSubmissionCategoryRepository.FindAsync(a => a.FormSubmissionId == formSubmission.Id);

                    if (categories != null)
                    {
                        // order categories by sort order
                        formSubmission.FormSubmissionCategories = categories.OrderBy(a => a.SortOrder).ToList();

                        var submissionCategories = formSubmission.FormSubmissionCategories.Where(a => a.OriginalCategoryId > 0);

                        foreach (var submissionCategory in submissionCategories)
                        {
                            // Enable Duplicate Icon for Category
                            var formCategoryData = await _formCategoryRepository.SelectByServerId(submissionCategory.OriginalCategoryId);
                            if (formCategoryData != null)
                            {
                                submissionCategory.DuplicateEnabled = formCategoryData.AllowDuplication;
                            }
                        }
                    }
                }
                else
                {
                    var categories = await GetFormCategoriesFromFormId(viewModel);

                    if (categories != null)
                    {
                        // order categories by sort order
                        formSubmission.FormSubmissionCategories = categories.OrderBy(a => a.SortOrder).ToList();
                    }
                    AddReferenceDescription(formSubmission, viewModel);
                }
            }
        }

        public async Task<IEnumerable<FormSubmissionQuestion>> LoadQuestionsForFormSubmission(int OriginalCategoryId, int formSubmissionId)
        {
            // if editing, load answers
            if (formSubmissionId > 0)
            {
                var formCategoryId = 0;

                var category = await _formSubmissionCategoryRepository.FirstOrDefaultAsync(a => a.FormSubmissionId == formSubmissionId && a.OriginalCategoryId == OriginalCategoryId);

                formCategoryId = category.Id;

                return await AddQuestionsAndAnswersToFormSubmission(formCategoryId);
            }

            return await GetCateogryQuestionsByCategoryId(OriginalCategoryId);
        }

        private void AddReferenceDescription(FormSubmission form, IFormViewModel viewModel)
        {
            if (viewModel.Form.ReferenceEnabled && !viewModel.Form.HideFormReference)
            {
                var referenceCategory = new FormSubmissionCategory()
                {
                    Name = FormCategoryEnum.Name,
                    SortOrder = -1,
                    DuplicateEnabled = false,
                    Token = "##FORMREFERENCE##",
                    FormSubmissionQuestions = new List<FormSubmissionQuestion>()
                };

                referenceCategory.FormSubmissionQuestions.Add(new FormSubmissionQuestion()
                {
                    Question = FormCategoryEnum.Question,
                    SortOrder = -1,
                    FormSubmissionAnswer = new FormSubmissionAnswer()
                    {
                        AnswerValueType = FormAnswerValueType.Text.ToString(),
                        AnswerValue = string.Empty,
                        TextAnswer = string.Empty
                    },
                    Token = "##DESCRIPTION##"
                });

                form.FormSubmissionCategories.Add(referenceCategory);
                form.FormSubmissionCategories = form.FormSubmissionCategories.OrderBy(a => a.SortOrder).ToList();
            }
        }

        private string GetUpdatedAnswerValue(string hourAnswer)
        {
            var splitAnswers = hourAnswer.Split('|');
            var resultAnswers = new List<string>();
            foreach (var ans in splitAnswers)
            {
                resultAnswers.Add(ans);
            }
            if (resultAnswers.Count > 0)
            {
                return string.Join("|", resultAnswers);
            }
            return string.Empty;
        }

        public async Task<bool> ResyncSubmittedFormToServer(int id, string errorMessage)
        {
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
            {
                BackgroundTaskID = _iOSAppBackgroundService.IOSBeginBackgroundTask();
            }

            var dicPayload = new Dictionary<string, string>();

            DebugLog.WriteTitle("Step 1 | Check user authentication");

            var existingSubmission = await _formSubmissionRepository.FirstOrDefaultAsync(a => a.Id == id);

            if (existingSubmission != null)
            {
                DebugLog.WriteTitle($"Updated the Formsubmission Status |=> {existingSubmission.Status.ToString()} to {FormSubmissionStatus.SubmissionInProgress.ToString()}");

                existingSubmission.Status = FormSubmissionStatus.SubmissionInProgress.ToString();
                await _formSubmissionRepository.UpdateAsync(existingSubmission);
            }

            string username = _settingService.GetPreferences(AppPreferences.Username);
            string password = _settingService.GetPreferences(AppPreferences.Password);
            var apiStatus = await _accountService.CheckUserAuthorization(username, password);

            if (apiStatus == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedException();
            }

            DebugLog.WriteTitle($"Step 2 | Gather all the form submission data from the local database");

            var token = string.Empty;
            var formSubmissionAssociationModel = new FormSubmissionAssociationModel();

            List<FormSubmission> submissions = new List<FormSubmission>();
            foreach (var item in await _formSubmissionRepository.FindAsync(a => a.Id == id))
            {
                var submission = await GetFormSubmission(item.Id);

                if (submission != null)
                {
                    submissions.Add(submission);
                }
            }

            var formSubmissionModel = submissions.Select(a => new
            {
                DateCreatedMobile = a.DateCreated.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture),
                a.UserId,
                a.Id,
                LastUpdatedDateMobile = a.LastUpdatedDate.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture),
                DateSubmittedMobile = a.DateSubmitted?.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture),
                a.IsSubmitted,
                a.FormSubmissionPdf_Id,
                a.EntityId,
                a.EntityType,
                a.IsRouted,
                a.FormSubmissionCategories,
                a.RouteFormToUser,
                a.RouteGroupID,
                a.UserRouteGroupID,
                a.Notes,
                a.FormSubmissionId,
                a.Token
            }).First();

            if (formSubmissionModel == null || formSubmissionModel.FormSubmissionCategories == null)
            {
                dicPayload["Reason"] = "FormSubmissionModel/FormSubmissionCategories is null";
                throw new Exception();
            }

            DebugLog.WriteTitle($"Step 3 | Update the Formsubmission model with category and date objects");
            foreach (var submission in formSubmissionModel.FormSubmissionCategories)
            {
                foreach (var question in submission.FormSubmissionQuestions)
                {
                    /* Format the Date */
                    if (question.FormSubmissionAnswer != null)
                    {
                        if (question.FormSubmissionAnswer.AnswerValueType == FormAnswerValueType.DateTime.ToString() && !string.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValue))
                        {
                            var time = Convert.ToDateTime(question.FormSubmissionAnswer.AnswerValue, CultureInfo.InvariantCulture);

                            question.FormSubmissionAnswer.AnswerValue = time.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                        }
                    }

                    /* Format the DecimalValues */
                    if (question.FormSubmissionAnswer != null)
                    {
                        if (question.FormSubmissionAnswer.AnswerValueType == FormAnswerValueType.Currency.ToString() ||
                            question.FormSubmissionAnswer.AnswerValueType == FormAnswerValueType.Numerical.ToString())
                        {
                            if (!string.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValue))
                            {
                                if (question.FormSubmissionAnswer.AnswerValue.Equals("-.") || question.FormSubmissionAnswer.AnswerValue.Equals(".") || question.FormSubmissionAnswer.AnswerValue.Equals("-"))
                                {
                                    question.FormSubmissionAnswer.AnswerValue = "";
                                }
                            }
                        }
                    }

                    /* Format the Hours Calculation */
                    if (question.FormSubmissionAnswer != null)
                    {
                        if (question.FormSubmissionAnswer.AnswerValueType == FormAnswerValueType.Hours.ToString() && !string.IsNullOrEmpty(question.EntryType))
                        {
                            var answerValue = string.Empty;
                            if (string.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValue))
                            {
                                var emptyAnswers = string.Empty;
                                answerValue = GetUpdatedAnswerValue(emptyAnswers);
                            }
                            else
                            {
                                var splitQuestions = question.EntryType.Split('|');
                                var splitAnswers = question.FormSubmissionAnswer.AnswerValue.Split('|');
                                var answers = string.Empty;
                                for (int i = 0; i < splitQuestions.Count(); i++)
                                {
                                    if (i == 0)
                                    {
                                        answers = $"{answers}{splitQuestions[i]}#{splitAnswers[i]}";
                                    }
                                    else
                                    {
                                        answers = $"{answers}|{splitQuestions[i]}#{splitAnswers[i]}";
                                    }
                                }
                                answerValue = GetUpdatedAnswerValue(answers);
                            }
                            question.FormSubmissionAnswer.AnswerValue = answerValue;
                        }
                    }

                    // GET THE RELATIVE URL FOR ROUTINGSIGNATURE.
                    if (question.FormSubmissionAnswer != null)
                    {
                        if (question.FormSubmissionAnswer.AnswerValueType.Equals("RoutedSignature") && !string.IsNullOrEmpty(question.FormSubmissionAnswer.AnswerValue))
                        {
                            var answers = (await _formAnswerImageRepository.AllAsync()).FirstOrDefault(x => !x.IsPublished && x.Id.ToString().Equals(question.FormSubmissionAnswer.AnswerValue));
                            if (answers != null)
                            {
                                if (!string.IsNullOrEmpty(answers.Path))
                                {
                                    question.FormSubmissionAnswer.AnswerValue = answers.Path;
                                }
                            }
                        }
                    }
                }
            }

            DebugLog.WriteTitle($"Step 4 | Collect all the question type which has ImageUpload, Signature, FileUpload and Remove it from the form sumission object");

            List<FormSubmissionQuestion> questionBlobList = new List<FormSubmissionQuestion>();

            questionBlobList = formSubmissionModel.FormSubmissionCategories
                                                      .SelectMany(x => x.FormSubmissionQuestions)
                                                      .Where(z => (z.FinalizeQuestionImages == false && z.FormSubmissionAnswer.AnswerValueType.Equals("ImageUpload"))
                                                                  || z.FormSubmissionAnswer.AnswerValueType.Equals("Signature")
                                                                  || z.FormSubmissionAnswer.AnswerValueType.Equals("FileUpload"))
                                                      .ToList();

            formSubmissionModel.FormSubmissionCategories
                               .ForEach(x => x.FormSubmissionQuestions
                                              .RemoveAll(z => z.FormSubmissionAnswer.AnswerValueType.Equals("ImageUpload")
                                                              || z.FormSubmissionAnswer.AnswerValueType.Equals("Signature")
                                                              || z.FormSubmissionAnswer.AnswerValueType.Equals("FileUpload")));
            var isPostSuccess = true;

            try
            {
                if (formSubmissionModel.FormSubmissionId != 0)
                {
                    DebugLog.WriteLine($"'Form submission ID - {formSubmissionModel.FormSubmissionId}");

                    var categoryAssociations = new List<FormSubmissionCategoryAssociationModel>();
                    foreach (var category in formSubmissionModel.FormSubmissionCategories)
                    {
                        categoryAssociations.Add(new FormSubmissionCategoryAssociationModel()
                        {
                            MobileCategoryId = category.MobileCategoryId,
                            WebCategoryId = category.WebCategoryId
                        });
                    }

                    formSubmissionAssociationModel.FormId = formSubmissionModel.FormSubmissionId;
                    formSubmissionAssociationModel.Categories = categoryAssociations;
                }
                else
                {
                    DebugLog.WriteTitle($"=> Form submission ID - {formSubmissionModel.FormSubmissionId} \n=> Call UpdatedFormSubmissionImage/Post API");
                    formSubmissionAssociationModel = await _formSubmissionApi.RePost(formSubmissionModel);
                }

                if (formSubmissionAssociationModel == null)
                {
                    var payload = JsonConvert.SerializeObject(formSubmissionModel);
                    dicPayload["FormName"] = formSubmissionModel.Token.ToString();
                    dicPayload["Payload"] = payload;
                    dicPayload["URL"] = URLHelper.GetUpdatedFormSubmissionUrl();
                    dicPayload["Reason"] = "FormSubmissionResponse is null";
                    throw new Exception();
                }

                var submissionModel = await _formSubmissionRepository.FirstOrDefaultAsync(a => a.Id == id);

                if (submissionModel != null)
                {
                    submissionModel.FormSubmissionId = formSubmissionAssociationModel.FormId;
                    await _formSubmissionRepository.UpdateAsync(submissionModel);
                }

                await UpdateFormsubmissionCategory(formSubmissionAssociationModel);

                DebugLog.WriteLine($"Submission ID: {formSubmissionAssociationModel.FormId}");
                DebugLog.WriteLine($"Response : {JsonConvert.SerializeObject(formSubmissionAssociationModel)}");

                DebugLog.WriteTitle($"Image & Signature Upload - UpdatedFormSubmissionImage/Post API");

                isPostSuccess = true;

                foreach (var blobQuestion in questionBlobList)
                {
                    var _category = formSubmissionAssociationModel.Categories.FirstOrDefault(x => x.MobileCategoryId == blobQuestion.FormSubmissionCategoryId);
                    blobQuestion.FinalizeQuestionImages = false;

                    blobQuestion.FormSubmissionCategory = new FormSubmissionCategory()
                    {
                        FormSubmissionId = formSubmissionAssociationModel.FormId,
                    };

                    blobQuestion.FormSubmissionCategoryId = _category != null ? _category.WebCategoryId : 0;

                    bool result;

                    if (blobQuestion.FormSubmissionAnswer.AnswerValueType.Equals("Signature") && string.IsNullOrEmpty(blobQuestion.FormSubmissionAnswer.AnswerValue))
                    {
                        bool.TryParse(Task.Run(async () => await _formSubmissionApi.PostImageQuestion(blobQuestion)).Result, out result);
                        if (!result)
                        {
                            isPostSuccess = false;
                        }
                    }
                    else
                    {
                        var answers = blobQuestion.FormSubmissionAnswer.AnswerValue.Split(',').ToList();
                        // FileUpload answers hold the files' paths (PDFAnswerTypeCell): each file gets an image record once, so it is sent as an image is.
                        for (var i = 0; blobQuestion.FormSubmissionAnswer.AnswerValueType.Equals("FileUpload") && i < answers.Count; i++)
                        {
                            var path = answers[i];
                            var file = await _formAnswerImageRepository.FirstOrDefaultAsync(x => x.Path == path);
                            if (file == null && System.IO.File.Exists(path))
                            {
                                await _formAnswerImageRepository.InsertAsync(file = new FormAnswerImage { Path = path, FormAnswerType = "FileUpload" });
                            }
                            answers[i] = file?.Id.ToString() ?? path;
                        }

                        var listOfBlobs = (await _formAnswerImageRepository.AllAsync()).Where(x => !x.IsPublished && answers.ToList().Contains(x.Id.ToString())).ToList();
                        DebugLog.WriteLine($"Answers | {blobQuestion.FormSubmissionAnswer.AnswerValue}");

                        DebugLog.WriteTitle($"NOT PUBLISHED FILES : {listOfBlobs.Count} and TYPE : {blobQuestion.FormSubmissionAnswer.AnswerValueType}");

                        int count = 0;

                        /* Update Current image count */
                        if (listOfBlobs != null && listOfBlobs.Count > 0)
                        {
                            count = answers.Count - listOfBlobs.Count;
                        }

                        blobQuestion.FileCount = count;

                        foreach (var item in listOfBlobs)
                        {
                            DebugLog.WriteLine("");
                            DebugLog.WriteLine($"-------------- TYPE: {blobQuestion.FormSubmissionAnswer.AnswerValueType}, uploading started | {blobQuestion.FileCount} --------------");
                            DebugLog.WriteLine("-----------------------------------------------------------------------");

                            DebugLog.WriteLine($"BLOB ANSWERS JSON | {JsonConvert.SerializeObject(item)}");

                            string imagePath = item.Path;
                            DebugLog.WriteLine($"Actual Original ImagePath : {imagePath}");

                            int lastIndex = item.Path.LastIndexOf("/");
                            if (lastIndex != -1 && !System.IO.File.Exists(imagePath))
                            {
                                var imageName = item.Path.Substring(lastIndex + 1, (item.Path.Length) - lastIndex - 1);
                                DebugLog.WriteLine($"Image name : {imageName}");

                                imagePath = _imageContainer.GetImagePath(imageName);
                                DebugLog.WriteLine($"Updated Original ImagePath : {imagePath}");
                            }

                            var imageQuestionModel = _imageContainer.ImageToBase64(imagePath);

                            blobQuestion.FormSubmissionAnswer.AnswerValue = imageQuestionModel;

                            var imgurl = await _formSubmissionApi.PostImageQuestion(blobQuestion);
                            bool.TryParse(imgurl, out result);

                            if (!result)
                            {
                                isPostSuccess = false;
                            }

                            item.IsPublished = result;
                            await _formAnswerImageRepository.UpdateAsync(item);

                            DebugLog.WriteLine(isPostSuccess ? "Uploading finished..." : "Uploading failed...");
                            DebugLog.WriteLine("-----------------------------------------------------------------------");

                            blobQuestion.FileCount += 1;

                            if (!isPostSuccess)
                            {
                                dicPayload["FormName"] = formSubmissionModel.Token.ToString();
                                dicPayload["Reason"] = $"{blobQuestion.FormSubmissionAnswer.AnswerValueType} uploding failed...";
                                dicPayload["QuestionType"] = blobQuestion.FormSubmissionAnswer.AnswerValueType;
                                dicPayload["URL"] = URLHelper.GetUpdatedFormSubmissionImageUrl();
                                dicPayload["Payload"] = JsonConvert.SerializeObject(blobQuestion);
                                dicPayload["FinalizeQuestionImages"] = "false";
                                dicPayload["FormSubmissionID"] = $"{formSubmissionAssociationModel.FormId}";
                                break;
                            }
                        }
                    }

                    if (!isPostSuccess)
                    {
                        break;
                    }

                    if (isPostSuccess && !blobQuestion.FinalizeQuestionImages && blobQuestion.FormSubmissionAnswer.AnswerValueType.Equals("ImageUpload"))
                    {
                        DebugLog.WriteTitle("=> UpdatedFormSubmissionImage API with 'FinalizeQuestionImages' as TRUE");
                        blobQuestion.FormSubmissionAnswer.AnswerValue = "";
                        blobQuestion.FinalizeQuestionImages = true;
                        var imgurl = await _formSubmissionApi.PostImageQuestion(blobQuestion);

                        bool resultFormSubmissionImage = false;
                        if (string.IsNullOrEmpty(imgurl) || !bool.TryParse(imgurl, out resultFormSubmissionImage) || !resultFormSubmissionImage)
                        {
                            isPostSuccess = false;
                        }

                        DebugLog.WriteLine($"Response : {imgurl}");

                        DebugLog.WriteLine($"{blobQuestion.Id}");
                        DebugLog.WriteLine($"{blobQuestion.OriginalFormCategoryQuestionServerId}");

                        var question = await _formSubmissionQuestionRepository.FirstOrDefaultAsync(dto => dto.Id.Equals(blobQuestion.Id) && dto.OriginalFormCategoryQuestionServerId.Equals(blobQuestion.OriginalFormCategoryQuestionServerId));

                        if (question != null)
                        {
                            question.FinalizeQuestionImages = isPostSuccess;
                            await _formSubmissionQuestionRepository.UpdateAsync(question);
                        }

                        if (!isPostSuccess)
                        {
                            dicPayload["FormName"] = formSubmissionModel.Token.ToString();
                            dicPayload["Reason"] = "UpdatedFormSubmissionImage API's response is false. Here, 'FinalizeQuestionImages' as TRUE";
                            dicPayload["QuestionType"] = blobQuestion.FormSubmissionAnswer.AnswerValueType;
                            dicPayload["URL"] = URLHelper.GetUpdatedFormSubmissionImageUrl();
                            dicPayload["Payload"] = JsonConvert.SerializeObject(blobQuestion);
                            dicPayload["FinalizeQuestionImages"] = "true";
                            dicPayload["FormSubmissionID"] = $"{formSubmissionAssociationModel.FormId}";
                            throw new Exception();
                        }
                    }
                }

                DebugLog.WriteTitle("=> UpdatedFinalizeFormSubmission/Post API");

                if (isPostSuccess)
                {
                    var formSubmissionFinalizeModel = new
                    {
                        formSubmissionModel.DateCreatedMobile,
                        formSubmissionModel.UserId,
                        Id = formSubmissionAssociationModel.FormId,
                        formSubmissionModel.LastUpdatedDateMobile,
                        formSubmissionModel.DateSubmittedMobile,
                        formSubmissionModel.IsSubmitted,
                        formSubmissionModel.FormSubmissionPdf_Id,
                        formSubmissionModel.EntityId,
                        formSubmissionModel.EntityType,
                        formSubmissionModel.IsRouted,
                        formSubmissionModel.RouteFormToUser,
                        formSubmissionModel.UserRouteGroupID,
                        formSubmissionModel.RouteGroupID,
                        formSubmissionModel.Notes,
                        formSubmissionModel.Token
                    };
                    var apiResponseMessage = await _formSubmissionApi.FinalizeForm(formSubmissionFinalizeModel);
                    token = apiResponseMessage;

                    DebugLog.WriteLine($"Response : {token}");

                    var resultMessage = false;
                    if (bool.TryParse(token, out resultMessage) && !resultMessage)
                    {
                        dicPayload["FormName"] = formSubmissionModel.Token.ToString();
                        dicPayload["Reason"] = $"UpdatedFinalizeFormSubmission API's response is false.";
                        dicPayload["Payload"] = JsonConvert.SerializeObject(formSubmissionFinalizeModel);
                        dicPayload["URL"] = URLHelper.GetUpdatedFinalizeFormSubmissionUrl();
                        dicPayload["FormSubmissionID"] = $"{formSubmissionAssociationModel.FormId}";

                        throw new Exception();
                    }
                }
                else
                {
                    DebugLog.WriteLine($"Server did not accept all image questions. Please try submission again or contact administrator!");
                    token = "false";

                    throw new Exception($"Server did not accept all image questions. Please try submission again or contact administrator!");
                }
            }
            catch (Exception ex)
            {
                token = "false";

                _insightsService.ReportException(ex, dicPayload);
            }

            var updateFormSubmissionModel = await _formSubmissionRepository.FirstOrDefaultAsync(x => x.Id == formSubmissionModel.Id);

            if (bool.TryParse(token, out var resultUpdateFormSubmission) && resultUpdateFormSubmission && updateFormSubmissionModel != null)
            {
                var _tokenList = new List<string>();
                var entityServerId = 0;

                if (updateFormSubmissionModel.EntityType.Equals("UserForm"))
                {
                    UserForm userForm = await _userFormRepository.FirstOrDefaultAsync(a => a.Id == updateFormSubmissionModel.EntityId);
                    if (userForm != null)
                    {
                        entityServerId = userForm.ServerId;
                        _tokenList = await GetListOfQuestionTokens(userForm.FormId);
                    }
                }
                else
                {
                    JobForm jobForm = await _jobFormRepository.FirstOrDefaultAsync(a => a.Id == updateFormSubmissionModel.EntityId);
                    if (jobForm != null)
                    {
                        entityServerId = jobForm.ServerId;
                        _tokenList = await GetListOfQuestionTokens(jobForm.FormId);
                    }
                }

                updateFormSubmissionModel.FormSubmissionId = formSubmissionAssociationModel != null ? formSubmissionAssociationModel.FormId : 0;
                updateFormSubmissionModel.IsPublished = true;
                updateFormSubmissionModel.FormReference = String.Empty;

                DebugLog.WriteTitle($"Updated the Formsubmission Status |=> {updateFormSubmissionModel.Status.ToString()} to {FormSubmissionStatus.Submitted.ToString()}");

                updateFormSubmissionModel.Status = FormSubmissionStatus.Submitted.ToString();
                await _formSubmissionRepository.UpdateAsync(updateFormSubmissionModel);
                await SaveLastSubmittedDate(updateFormSubmissionModel.EntityType, entityServerId);

                var formSubmissionCategories = await _formSubmissionCategoryRepository.FindAsync(a => a.FormSubmissionId == updateFormSubmissionModel.Id);

                if (formSubmissionCategories != null)
                {
                    updateFormSubmissionModel.FormSubmissionCategories = formSubmissionCategories.OrderBy(a => a.SortOrder).ToList();

                    foreach (var formSubmissionCategory in updateFormSubmissionModel.FormSubmissionCategories)
                    {
                        var questions = await LoadQuestionsForFormSubmission(formSubmissionCategory.OriginalCategoryId, formSubmissionCategory.FormSubmissionId);

                        if (formSubmissionCategory.FormSubmissionQuestions == null)
                        {
                            formSubmissionCategory.FormSubmissionQuestions = questions.ToList();
                        }
                        else
                        {
                            formSubmissionCategory.FormSubmissionQuestions.OrderBy(a => a.SortOrder);
                        }
                    }
                }

                var formReference = await _formReferenceHelper.GenerateFormReference(updateFormSubmissionModel, _tokenList);
                updateFormSubmissionModel.FormReference = formReference;

                await _formSubmissionRepository.UpdateAsync(updateFormSubmissionModel);
                await UpdateFormsubmissionCategory(formSubmissionAssociationModel);

                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
                {
                    if (BackgroundTaskID != 0)
                    {
                        _iOSAppBackgroundService.IOSEndBackgroundTask(BackgroundTaskID);
                    }
                }

                return resultUpdateFormSubmission;
            }
            else
            {
                if (updateFormSubmissionModel != null)
                {
                    DebugLog.WriteTitle($"Updated the Formsubmission Status |=> {updateFormSubmissionModel.Status.ToString()} to {FormSubmissionStatus.Failed.ToString()}");
                    updateFormSubmissionModel.Status = FormSubmissionStatus.Failed.ToString();
                    await _formSubmissionRepository.UpdateAsync(updateFormSubmissionModel);
                }

                if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
                {
                    if (BackgroundTaskID != 0)
                    {
                        _iOSAppBackgroundService.IOSEndBackgroundTask(BackgroundTaskID);
                    }
                }

                return false;
            }
        }

        public async Task<bool> ResetFormSubmissionDataIfNeeded(int id)
        {
            try
            {
                var formSubmissionModel = await _formSubmissionRepository.FirstOrDefaultAsync(dto => dto.Id == id);

                if (formSubmissionModel != null)
                {
                    formSubmissionModel.IsPublished = false;
                    formSubmissionModel.IsSubmitted = false;
                    formSubmissionModel.Status = FormSubmissionStatus.Saved.ToString();

                    await _formSubmissionRepository.UpdateAsync(formSubmissionModel);

                    var invalidCategories = await _formSubmissionCategoryRepository.FindAsync(dto => dto.FormSubmissionId == id);

                    if (invalidCategories != null && invalidCategories.Count > 0)
                    {
                        if (formSubmissionModel != null)
                        {
                            formSubmissionModel.FormSubmissionCategories = invalidCategories.OrderBy(a => a.SortOrder).ToList();

                            foreach (var category in formSubmissionModel.FormSubmissionCategories)
                            {
                                var questions = await LoadQuestionsForFormSubmission(category.OriginalCategoryId, category.FormSubmissionId);

                                if (category.FormSubmissionQuestions == null)
                                {
                                    category.FormSubmissionQuestions = questions.ToList();
                                }
                                else
                                {
                                    category.FormSubmissionQuestions.OrderBy(a => a.SortOrder);
                                }
                            }
                            DebugLog.WriteLine($"Reset FormSubmission ID | {formSubmissionModel.FormSubmissionId} => 0");
                            formSubmissionModel.FormSubmissionId = 0;
                            formSubmissionModel.FormReference = string.Empty;
                            await _formSubmissionRepository.UpdateAsync(formSubmissionModel);

                            var _fieldsTokenList = new List<string>();
                            if (formSubmissionModel.EntityType == "UserForm")
                            {
                                UserForm userForm = await _userFormRepository.FirstOrDefaultAsync(a => a.Id == formSubmissionModel.EntityId);
                                _fieldsTokenList = await GetListOfQuestionTokens(userForm.FormId);
                            }
                            else
                            {
                                JobForm jobForm = await _jobFormRepository.FirstOrDefaultAsync(a => a.Id == formSubmissionModel.EntityId);
                                _fieldsTokenList = await GetListOfQuestionTokens(jobForm.FormId);
                            }
                            var refenceformSubmission = formSubmissionModel;
                            var formReference = await _formReferenceHelper.GenerateFormReference(formSubmissionModel, _fieldsTokenList);
                            refenceformSubmission.FormReference = formReference;
                            await _formSubmissionRepository.UpdateAsync(formSubmissionModel);
                        }

                        foreach (var invalidCategory in invalidCategories)
                        {
                            DebugLog.WriteLine($"Reset MobileCategoryId | {invalidCategory.MobileCategoryId} => 0");
                            DebugLog.WriteLine($"Reset WebCategoryId | {invalidCategory.WebCategoryId} => 0");

                            invalidCategory.MobileCategoryId = 0;
                            invalidCategory.WebCategoryId = 0;

                            await _formSubmissionCategoryRepository.UpdateAsync(invalidCategory);

                            IList<FormSubmissionAnswer> invalidAnswers;
                            var questions = await _formSubmissionQuestionRepository.FindAsync(dto => dto.FormSubmissionCategoryId == invalidCategory.Id);

                            var questionIds = new List<int>();
                            foreach (var question in questions)
                            {
                                questionIds.Add(question.Id);
                            }

                            invalidAnswers = await _formSubmissionAnswerRepository.FindAsync(dto => questionIds.Contains(dto.FormSubmissionQuestionId) && (dto.AnswerValueType.Equals("ImageUpload") || dto.AnswerValueType.Equals("Signature")));

                            foreach (var answer in invalidAnswers)
                            {
                                var answerInvalid = await _formSubmissionQuestionRepository.FirstOrDefaultAsync(dto => dto.Id == answer.FormSubmissionQuestionId);

                                if (answerInvalid != null)
                                {
                                    var answerValue = answer.AnswerValue;

                                    DebugLog.WriteLine("Answer Value : " + answerValue);

                                    if (!string.IsNullOrEmpty(answerValue) && answer.AnswerValueType.Equals("ImageUpload"))
                                    {
                                        if (answerInvalid.FinalizeQuestionImages)
                                        {
                                            DebugLog.WriteLine($"Reset FinalizeQuestionImages");
                                            answerInvalid.FinalizeQuestionImages = false;
                                            await _formSubmissionQuestionRepository.UpdateAsync(answerInvalid);
                                        }

                                        var answers = answerValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                                        if (answers != null && answers.Count > 0)
                                        {
                                            foreach (var ans in answers)
                                            {
                                                int intBlob = Convert.ToInt32(ans);

                                                var listOfBlobs = await _formAnswerImageRepository.FirstOrDefaultAsync(dto => dto.Id == intBlob && dto.IsPublished);

                                                if (listOfBlobs != null)
                                                {
                                                    DebugLog.WriteLine($"ImageUpload | Reset IsPublished");
                                                    listOfBlobs.IsPublished = false;
                                                    await _formAnswerImageRepository.UpdateAsync(listOfBlobs);
                                                }
                                            }
                                        }
                                    }
                                    else if (!string.IsNullOrEmpty(answerValue))
                                    {
                                        int intBlob = Convert.ToInt32(answerValue);

                                        var listOfBlobs = await _formAnswerImageRepository.FirstOrDefaultAsync(dto => dto.Id == intBlob && dto.IsPublished);

                                        if (listOfBlobs != null)
                                        {
                                            DebugLog.WriteLine($"Signature | Reset IsPublished");
                                            listOfBlobs.IsPublished = false;
                                            await _formAnswerImageRepository.UpdateAsync(listOfBlobs);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine($"{ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// method that resets the flag of the form submission answers associated with blobs if response is false
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<bool> ResetImageUploadStatus(int id)
        {
            try
            {
                if (await _formSubmissionRepository.FirstOrDefaultAsync(dto => dto.Id == id) != null)
                {
                    var invalidCategories = await _formSubmissionCategoryRepository.FindAsync(dto => dto.FormSubmissionId == id);

                    if (invalidCategories != null && invalidCategories.Count > 0)
                    {
                        foreach (var category in invalidCategories)
                        {
                            IList<FormSubmissionAnswer> invalidAnswers;
                            var questions = await _formSubmissionQuestionRepository.FindAsync(dto => dto.FormSubmissionCategoryId == category.Id);

                            var questionIds = new List<int>();
                            foreach (var question in questions)
                            {
                                questionIds.Add(question.Id);
                            }

                            invalidAnswers = await _formSubmissionAnswerRepository.FindAsync(dto => questionIds.Contains(dto.FormSubmissionQuestionId) && (dto.AnswerValueType.Equals("ImageUpload") || dto.AnswerValueType.Equals("Signature")));

                            foreach (var answer in invalidAnswers)
                            {
                                var answerInvalid = await _formSubmissionQuestionRepository.FirstOrDefaultAsync(dto => dto.Id == answer.FormSubmissionQuestionId);

                                if (answerInvalid != null)
                                {
                                    var answerValue = answer.AnswerValue;

                                    if (!string.IsNullOrEmpty(answerValue))
                                    {
                                        DebugLog.WriteLine($"{answerValue.First().ToString()}");

                                        if (answerValue.First().ToString().Equals(","))
                                        {
                                            answerValue = answerValue.Substring(1);
                                        }
                                    }

                                    DebugLog.WriteLine("Answer Value : " + answerValue);

                                    if (!string.IsNullOrEmpty(answerValue) && answer.AnswerValueType.Equals("ImageUpload"))
                                    {
                                        if (answerInvalid.FinalizeQuestionImages)
                                        {
                                            DebugLog.WriteLine($"Reset FinalizeQuestionImages");
                                            answerInvalid.FinalizeQuestionImages = false;
                                            await _formSubmissionQuestionRepository.UpdateAsync(answerInvalid);
                                        }

                                        var answers = answerValue.Split(',').ToList();

                                        if (answers != null && answers.Count > 0)
                                        {
                                            foreach (var ans in answers)
                                            {
                                                int intBlob = Convert.ToInt32(ans);

                                                var listOfBlobs = await _formAnswerImageRepository.FirstOrDefaultAsync(dto => dto.Id == intBlob && dto.IsPublished);

                                                if (listOfBlobs != null)
                                                {
                                                    DebugLog.WriteLine($"ImageUpload | Reset IsPublished");
                                                    listOfBlobs.IsPublished = false;
                                                    await _formAnswerImageRepository.UpdateAsync(listOfBlobs);
                                                }
                                            }
                                        }
                                    }
                                    else if (!string.IsNullOrEmpty(answerValue))
                                    {
                                        int intBlob = Convert.ToInt32(answerValue);

                                        var listOfBlobs = await _formAnswerImageRepository.FirstOrDefaultAsync(dto => dto.Id == intBlob && dto.IsPublished);

                                        if (listOfBlobs != null)
                                        {
                                            DebugLog.WriteLine($"Signature | Reset IsPublished");
                                            listOfBlobs.IsPublished = false;
                                            await _formAnswerImageRepository.UpdateAsync(listOfBlobs);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine($"{ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// method to update categoryId in form submission tables
        /// </summary>
        /// <param name="formSubmissionResponse"></param>
        /// <returns></returns>
        private async Task UpdateFormsubmissionCategory(FormSubmissionAssociationModel formSubmissionResponse)
        {
            try
            {
                if (formSubmissionResponse != null && formSubmissionResponse.Categories != null)
                {
                    var formsubmissionModel = await _formSubmissionRepository.FirstOrDefaultAsync(dto => dto.FormSubmissionId == formSubmissionResponse.FormId);

                    if (formsubmissionModel != null)
                    {
                        var submissionCategories = await _formSubmissionCategoryRepository.FindAsync(dto => dto.FormSubmissionId == formsubmissionModel.Id);

                        if (submissionCategories != null)
                        {
                            for (int j = 0; j < submissionCategories.Count; j++)
                            {
                                var formSubmissionCategory = submissionCategories[j];

                                if (formSubmissionResponse != null && formSubmissionResponse.Categories != null && formSubmissionResponse.Categories.Count > j)
                                {
                                    var association = formSubmissionResponse?.Categories[j];

                                    if (association != null)
                                    {
                                        formSubmissionCategory.MobileCategoryId = association.MobileCategoryId;
                                        formSubmissionCategory.WebCategoryId = association.WebCategoryId;
                                        await _formSubmissionCategoryRepository.UpdateAsync(formSubmissionCategory);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine($"{ex.Message}");
                DebugLog.WriteLine($"{ex.InnerException?.Message}");
                _insightsService.ReportException(ex, DebugLog.ReturnData(ex.Message));
            }
        }

        /// <summary>
        /// method to delete a duplicate question from a category in a form submission, incl its answer
        /// </summary>
        /// <param name="question"></param>
        /// <returns></returns>
        public async Task DeleteDuplicateQuestions(FormSubmissionQuestion question)
        {
            var answer = await _formSubmissionAnswerRepository.FirstOrDefaultAsync(a => a.FormSubmissionQuestionId == question.Id);

            if (answer != null)
            {
                await _formSubmissionAnswerRepository.DeleteAsync(answer);
            }

            await _formSubmissionQuestionRepository.DeleteAsync(question);
        }

        /// <summary>
        /// method that sets the form submission to deleted
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Task</returns>
        public async Task<bool> DeleteFormSubmission(int id)
        {
            var formSubmission = await _formSubmissionRepository.FirstOrDefaultAsync(a => a.Id == id);

            if (formSubmission != null)
            {
                formSubmission.IsDeleted = true;
                await _formSubmissionRepository.UpdateAsync(formSubmission);
            }

            return true;
        }

        public async Task<bool> ValidateFormSubmission(FormSubmission formSubmission)
        {
            ValidatorFactory validatorFactory = new ValidatorFactory();

            bool hasErrors = false;

            List<FormSubmissionQuestion> formSubmissionQuestions = new List<FormSubmissionQuestion>();

            foreach (var category in formSubmission.FormSubmissionCategories)
            {
                var questions = await LoadQuestionsForFormSubmission(category.OriginalCategoryId, formSubmission.Id);

                if (category.FormSubmissionQuestions == null)
                {
                    category.FormSubmissionQuestions = questions.ToList();
                }

                if (category.FormSubmissionQuestions != null)
                {
                    foreach (var question in category.FormSubmissionQuestions.Where(a => a.QuestionActionEvent == null))
                    {
                        var validator = validatorFactory.GetValidator(question, formSubmission);

                        if (validator != null)
                        {
                            var error = string.Empty;
                            question.HasError = !validator.IsValid(question, out error);
                            question.ErrorMessage = question.HasError ? error : "";
                            formSubmissionQuestions.Add(question);
                        }
                    }
                }
            }


            if (formSubmissionQuestions != null && formSubmissionQuestions.Count > 0)
            {
                hasErrors = formSubmissionQuestions.Any(x => x.HasError);
            }

            return hasErrors;
        }

        public async Task<bool> ValidateCategory(FormSubmissionCategory formSubmissionCategory)
        {
            ValidatorFactory validatorFactory = new ValidatorFactory();

            bool hasErrors = false;
            var questions = await LoadQuestionsForFormSubmission(formSubmissionCategory.OriginalCategoryId, formSubmissionCategory.FormSubmissionId);

            if (formSubmissionCategory.FormSubmissionQuestions == null)
            {
                formSubmissionCategory.FormSubmissionQuestions = questions.ToList();
            }

            if (formSubmissionCategory.FormSubmissionQuestions != null)
            {
                foreach (var question in formSubmissionCategory.FormSubmissionQuestions.Where(a => a.QuestionActionEvent == null))
                {
                    IValidator validator = validatorFactory.GetValidator(question, null);

                    if (validator != null)
                    {
                        var error = string.Empty;

                        if (!validator.IsValid(question, out error))
                        {
                            hasErrors = question.HasError = true;
                            question.ErrorMessage = error;
                        }
                        else
                        {
                            question.HasError = false;
                            question.ErrorMessage = "";
                        }
                    }
                }
            }

            return hasErrors;
        }

        public async Task<bool> AllowedToDelete(int formSubmissionId)
        {
            Form? form = null;

            var formSubmission = await _formSubmissionRepository.FirstOrDefaultAsync(a => a.Id == formSubmissionId);

            if (formSubmission != null && formSubmission.EntityType == "UserForm")
            {
                var userForm = await _userFormRepository.FirstOrDefaultAsync(a => a.ServerId == formSubmission.EntityId);

                if (userForm != null)
                {
                    form = await _formRepository.FirstOrDefaultAsync(a => a.Id == userForm.FormId);
                }
            }
            else if (formSubmission != null && formSubmission.EntityType == "JobForm")
            {
                var jobForm = await _jobFormRepository.FirstOrDefaultAsync(a => a.ServerId == formSubmission.EntityId);

                if (jobForm != null)
                {
                    form = await _formRepository.FirstOrDefaultAsync(a => a.Id == jobForm.FormId);
                }
            }

            if (form == null)
            {
                return false;
            }

            if (!form.AllowDeletion.HasValue)
            {
                return true;
            }
            return form.AllowDeletion.Value;
        }

        public async Task<bool> IsAJobForm(int id)
        {
            var form = await _formSubmissionRepository.FirstOrDefaultAsync(a => a.Id == id);

            if (form != null && form.EntityType == "JobForm")
            {
                var jobForm = await _jobFormRepository.FirstOrDefaultAsync(a => a.ServerId == form.EntityId);

                if (jobForm != null)
                {
                    var job = await _jobRepository.FirstOrDefaultAsync(a => a.Id == jobForm.JobId);
                    if (job != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public async Task UpdateFormSubmissionStatus(FormSubmissionStatus submissionStatus, FormSubmissionStatus toSubmissionStatus)
        {
            try
            {
                List<FormSubmission> formSubmissionModel = (await _formSubmissionRepository.AllAsync()).Where(dto => string.IsNullOrEmpty(dto.Status) || (dto.Status != null && dto.Status.Equals(submissionStatus.ToString()))).ToList();

                foreach (var item in formSubmissionModel)
                {
                    item.Status = toSubmissionStatus.ToString();
                    await _formSubmissionRepository.UpdateAsync(item);
                }
            }
            catch (Exception ex)
            {
                #if DEBUG
                var error = ex.StackTrace;
                DebugLog.WriteTitle($"{error}");
                #endif
            }
        }

        /// <summary>
        /// Keeps the date the current user last submitted each user or job form, which My Forms and
        /// the job's forms show.
        /// </summary>
        private async Task SaveLastSubmittedDate(string formType, int formId)
        {
            var userName = _settingService.GetPreferences(AppPreferences.Username);
            var submitted = await _submittedFormsRepository.FirstOrDefaultAsync(x => x.FormId == formId && x.FormTypes == formType && x.UserName == userName)
                ?? new SubmittedForms { FormId = formId, FormTypes = formType, UserName = userName };
            submitted.LastSubmittedDate = DateTime.Now.ToString("MM'/'dd'/'yyyy");
            await (submitted.Id == 0 ? _submittedFormsRepository.InsertAsync(submitted) : _submittedFormsRepository.UpdateAsync(submitted));
        }

        public async Task<List<string>> GetListOfQuestionTokens(int formId)
        {
            try
            {
                List<string> FormattedTokenList = new List<string>();

                var formReferences = await _formReferenceService.GetFormReferencesByFormId(formId);
                foreach (var referenceService in formReferences)
                {
                    foreach (var token in referenceService.ReferenceTokens.Trim().Split('['))
                    {
                        if (!string.IsNullOrEmpty(token))
                        {
                            if (token.Contains("-"))
                            {
                                string[] result = token.Split('-');
                                FormattedTokenList.Add(result[1].Replace("]", string.Empty).Trim());
                            }
                            else
                            {
                                FormattedTokenList.Add(token.Replace("]", string.Empty).Trim());
                            }
                        }
                    }
                }
                return FormattedTokenList;
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }
    }
}
