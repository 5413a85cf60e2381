/*
 * Backs a page where the user picks one answer for a table-list form question from a searchable
 * list of candidate values. Init takes the question, seeds the search text from any existing
 * answer and loads suggestions. Each change to SearchText reloads the candidates and filters them.
 * Candidates come first from cascade values; if that call returns null, they come from the
 * question's table-list data, optionally limited to the current job. Tapping an item writes it
 * into the answer, completes the shared ResultTask as Saved and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Extensions;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Enum;
using BelraRo.Interfaces;
using Xamarin.Forms;
namespace BelraRo.ViewModels
{
  public class TableListSelectionViewModel : BaseFormsSubmissionViewModel
  {
    #region "Fields"

    List<SqlQueryResult> resultList;

    string emptyViewErrorText;

    List<string> filteredItems;

    /// <summary>
    /// Server id of the original category question; it keys both the cascade query and the
    /// table-list entity lookup.
    /// </summary>
    int QuestionId;

    FormSubmissionQuestion question;

    /// <summary>
    /// Copied from the question's IsSearchByCurrentJob. It is one of two conditions for passing a
    /// job number to the table-list query.
    /// </summary>
    bool isChecked;

    #endregion

    #region "Services, DataStores, Models"
    readonly IFormCategoryQuestionsQueryService _formCategoryQustionQueryService;
    readonly ISettingService _settingService;
    readonly ITableEntryService _tableEntryService;
    readonly IQuestionTableListRepository _questionTableListRepository;
    readonly IJobRepository _jobRepository;
    readonly IJobFormRepository _jobFormRepository;
    readonly ISystemUserRepository _systemUserRepository;
    #endregion

    #region "Properties"
    public List<SqlQueryResult> ResultList
    {
      get => resultList;
      set
      {
        if (Equals(ResultList, value))
        {
          return;
        }

        resultList = value;
        OnPropertyChanged(nameof(ResultList));
      }
    }

    public string EmptyViewErrorText
    {
      get => emptyViewErrorText;
      set
      {
        if (string.Equals(emptyViewErrorText, value, StringComparison.Ordinal))
        {
          return;
        }

        emptyViewErrorText = value;
        OnPropertyChanged(nameof(EmptyViewErrorText));
      }
    }

    public List<string> FilteredItems
    {
      get => filteredItems;
      set
      {
        if (Equals(FilteredItems, value))
        {
          return;
        }

        filteredItems = value;
        OnPropertyChanged(nameof(FilteredItems));
      }
    }
    public FormSubmissionQuestion Question
    {
      get => question;
      set
      {
        if (Equals(question, value))
        {
          return;
        }

        question = value;
        OnPropertyChanged(nameof(Question));
      }
    }
    public bool IsChecked
    {
      get => isChecked;
      set
      {
        if (isChecked == value)
        {
          return;
        }

        isChecked = value;
        OnPropertyChanged(nameof(IsChecked));
      }
    }
    #endregion

    #region "Constructor"
    public TableListSelectionViewModel(IApp app, IDialogsService dialogsService, INavigationService navigationService ,IInsightsService insightsService, IFormSubmissionService formSubmissionService,
      IFormCategoryQuestionsQueryService formCategoryQustionQueryService,
      ISettingService settingService, ITableEntryService tableEntryService,
      IQuestionTableListRepository questionTableListRepository, IJobRepository jobRepository, IJobFormRepository jobFormRepository,
      ISystemUserRepository systemUserRepository) : base(app, dialogsService, navigationService, insightsService, formSubmissionService)
    {
      _formCategoryQustionQueryService = formCategoryQustionQueryService;
      _settingService = settingService;
      _tableEntryService = tableEntryService;
      _questionTableListRepository = questionTableListRepository;
      _jobRepository = jobRepository;
      _jobFormRepository = jobFormRepository;
      _systemUserRepository = systemUserRepository;
    } 
    #endregion

    string searchText;
    /// <summary>
    /// Backing property that raises change notifications for both this name and SearchText, so
    /// bindings to either refresh.
    /// </summary>
    string _searchText
    {
      get => searchText;
      set
      {
        if (string.Equals(searchText, value, StringComparison.Ordinal))
        {
          return;
        }

        searchText = value;
        OnPropertyChanged(nameof(SearchText));
        OnPropertyChanged(nameof(_searchText));
      }
    }

    public string SearchText
    {
      get => _searchText;
      set
      {
        // Unchanged text returns early, so an identical value does not start another reload.
        if (string.Equals(SearchText, value, StringComparison.Ordinal))
        {
          return;
        }
        _searchText = value;
        // Clearing the text marks the pending result as Deleted. A later tap still overwrites this
        // status with Saved.
        if (string.IsNullOrEmpty(value) || string.IsNullOrWhiteSpace(value))
        {
          Result.Status = Enums.AddEditResultStatus.Deleted;
        }
        // Started without awaiting, so the setter returns at once and FilteredItems is replaced
        // when the query finishes.
        _ = UpdateSuggestions().ConfigureAwait(true);
        OnPropertyChanged(nameof(SearchText));
      }
    }
         
    /// <summary>
    /// Each read builds a new Command. The tapped item's string becomes the answer value.
    /// </summary>
    public System.Windows.Input.ICommand TableListItemTapped => new Command<ItemTappedEventArgs>(

     obj =>
     {      
      Device.BeginInvokeOnMainThread(async () =>
      {
        string selectedValue = (string)obj.Item;
        Question.FormSubmissionAnswer.AnswerValue = selectedValue;
        Result.Status = Enums.AddEditResultStatus.Saved;
        Result.Model = Question;
        // TrySetResult does not throw if the task has already completed, for example after a
        // second tap.
        ResultTask.TrySetResult(Result);
        await Navigation.PopAsync();
      });
    });

    public override async void Init(object args)
    {
      base.Init(args);
      if (args != null)
      {
        // Question must be set before SearchText below, because the SearchText setter triggers
        // UpdateSuggestions, which reads Question and QuestionId.
        Question = args as FormSubmissionQuestion;
        if (Question != null)
        {
          IsChecked = Question.IsSearchByCurrentJob;
          QuestionId = Question.OriginalFormCategoryQuestionServerId;
          // Placeholder list shown until the first query replaces it; UpdateSuggestions sets
          // FilteredItems to null first.
          FilteredItems = new List<string>() { "New Answer" };
          if (!string.IsNullOrEmpty(Question.FormSubmissionAnswer.AnswerValue))
          {
            SearchText = Question.FormSubmissionAnswer.AnswerValue;
          }
        }
      }

      // Colons are stripped from the question text to form the page title, e.g. "Site:" becomes
      // "Site".
      Title = Question?.Question?.Replace(":", "");
      await UpdateSuggestions();
    }

    async Task UpdateSuggestions()
    {

      var questionTableListEntities = await _questionTableListRepository.AllAsync();
      var sortOrder = 0;
      if (Question != null)
      {
        sortOrder = Question.SortOrder;
      }

      // If several entities share the QuestionId, the last one in repository order is used.
      var questionTableListEntity = questionTableListEntities?.LastOrDefault(a => a.QuestionId == QuestionId);
      FilteredItems = null;

      // Only a null result falls through to the table-list source; an empty list is kept as the
      // result list.
      List<SqlQueryResult> fetchedItems = await _formCategoryQustionQueryService.GetCascadeValues(CurrentFormSubmission, CurrentFormSubmissionCategory, QuestionId, sortOrder);
      if (fetchedItems != null)
      {
        ResultList = fetchedItems;
      }
      else
      {
        try
        {
          DebugLog.WriteLine("Let's get Table Items From QuestionTableList Data");
          DebugLog.WriteLine("Question ID | " + QuestionId.ToString());
          var userName = _settingService.GetPreferences(Core.Enums.AppPreferences.Username);
          // User names are compared case-insensitively against the stored Username preference.
          // With no matching user, ResultList keeps its previous value.
          var loggedInSystemUser = await _systemUserRepository.FirstOrDefaultAsync(x=> x.UserName.ToLower() == userName.ToLower());
          if (loggedInSystemUser != null)
          {
            // SearchByJob is awaited before IsChecked is tested, and when both hold GetJobNumber
            // runs a second time. Otherwise an empty string is passed as the job number.
            ResultList = _tableEntryService.GetTableItemsFromQuestionTableListEntity(questionTableListEntity, await SearchByJob() && IsChecked ? await GetJobNumber() : "", loggedInSystemUser.UserId);
          }
        }
        catch (Exception ex)
        {
          DebugLog.WriteLine(ex.Message);
          EmptyViewErrorText = "No data available!";
        }
      }


      try
      {
        if (!string.IsNullOrEmpty(SearchText))
        {
          // A lone wildcard character lists the first 500 results unfiltered.
          if ((string.Equals(SearchText, "*", StringComparison.Ordinal)) || (string.Equals(SearchText, "_", StringComparison.Ordinal)) || (string.Equals(SearchText, "?", StringComparison.Ordinal))) // Prevents crash if you enter a single underscore, *, or ?
          {
            FilteredItems = ResultList?.Select(a => a.Result).Take(500)
              .ToList();
          }
          else if (SearchText.Length > 1 && SearchText.Contains("*"))
          {
            // Splitting on '*' gives the pattern pieces: "*abc*" gives ["", "abc", ""], "*abc"
            // gives ["", "abc"], "ab*c" gives ["ab", "c"].
            string[] wildCardChar = SearchText.Split('*');
            //  starts and ends with "*"
            if (SearchText.IndexOf("*", StringComparison.CurrentCulture) == 0 && SearchText.EndsWith("*", StringComparison.CurrentCulture))
            {
              // The pattern "*abc*" keeps results containing "abc", case-insensitively, up to 100.
              FilteredItems = ResultList?.Where(a => a.Result.ToLower().Contains(wildCardChar[1].ToLower())).Take(100)
                  .OrderBy(a => a.ToString().ToLowerInvariant().StartsWith(SearchText, StringComparison.CurrentCulture))
                            .Select(a => a.Result).ToList();
            }
            else if (SearchText.IndexOf("*", StringComparison.CurrentCulture) == 0)
            {
              // The pattern "*abc" keeps results ending with "abc", up to 100.
              FilteredItems = ResultList?.Where(a => a.Result.ToLower().EndsWith(wildCardChar[1].ToLower(), StringComparison.CurrentCulture)).Take(100)
                  .OrderBy(a => a.ToString().ToLowerInvariant().StartsWith(SearchText, StringComparison.CurrentCulture))
                            .Select(a => a.Result).ToList();
            }
            else
            {
              // When '*' is not first, only the text before the first '*' is used as a prefix, so
              // "ab*c" keeps results starting with "ab".
              FilteredItems = ResultList?.Where(a => a.Result.ToLower().StartsWith(wildCardChar[0].ToLower(), StringComparison.CurrentCulture)).Take(100)
                .OrderBy(a => a.ToString().ToLowerInvariant().StartsWith(SearchText, StringComparison.CurrentCulture))
                          .Select(a => a.Result).ToList();
            }
          }
          else if (SearchText.Length >= 1 && !string.Equals(SearchText, "*", StringComparison.Ordinal))
          {
            // Any other non-empty text is a case-insensitive substring match, capped at 100 before
            // ordering.
            FilteredItems = ResultList?.Where(a => a.Result.ToLower().Contains(SearchText.ToLower())).Take(100)
              .OrderBy(a => a.ToString().ToLowerInvariant().StartsWith(SearchText, StringComparison.CurrentCulture))
                          .Select(a => a.Result).ToList();
          }
          else
          {
            FilteredItems = ResultList?.Where(a => a.Result.ToLower().IndexOf(SearchText?.ToLower(), StringComparison.CurrentCulture) >= 0).Take(100)
              .OrderBy(a => a.ToString().ToLowerInvariant().StartsWith(SearchText, StringComparison.CurrentCulture))
                          .Select(a => a.Result)
                          .ToList();
          }
        }
        else
        {
          FilteredItems = ResultList?.Select(a => a.Result).ToList();
        }

        //Sort alphabetically
        if (FilteredItems != null && FilteredItems.Count > 0)
        {
          // The final order is always alphabetical via List.Sort, applied after the cap. The 100
          // kept entries are therefore the first matches in source order, not the first
          // alphabetically.
          FilteredItems.Sort();
        }

        if (FilteredItems.Count == 0)
        {
          // This distinguishes an empty source from a search that matched nothing.
          if (ResultList.Count == 0)
          {
            EmptyViewErrorText = "No data available!";
            return;
          }

          EmptyViewErrorText = "No data available for searched term!";
        }
      }
      catch (Exception ex)
      {
        DebugLog.WriteLine(ex.Message);
        // Filtering failures are reported to insights and shown as the generic empty message
        // instead of propagating.
        Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
        EmptyViewErrorText = "No data available!";
      }
    }

    /// <summary>
    /// Returns null for user forms or when any link in the chain is missing. Otherwise it resolves
    /// the job form by the submission's EntityId, then the job by its server id, then re-reads that
    /// job by local Id.
    /// </summary>
    private async Task<string> GetJobNumber()
    {
      if (CurrentFormSubmission.EntityType.Equals(FormTypes.UserForm.ToString()))
      {
        return null;
      }

      var jobForm = await _jobFormRepository.FirstOrDefaultAsync(a => a.ServerId == CurrentFormSubmission.EntityId);
      if (jobForm != null)
      {
        var _matchedJob = await _jobRepository.FirstOrDefaultAsync(a => a.ServerId == jobForm.JobId);
        if (_matchedJob != null)
        {
          var job = await _jobRepository.FirstOrDefaultAsync(a => a.Id == _matchedJob.Id);
          if (job != null)
          {
            return job.JobNumber;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// True exactly when GetJobNumber finds a job number.
    /// </summary>
    private async Task<bool> SearchByJob()
    {
      var jobNumber = await GetJobNumber();
      if (jobNumber != null)
      {
        return true;
      }
      return false;
    }

    public override async void OnClosing()
    {
      if (Device.RuntimePlatform == Device.Android)
      {
        // On Android only, base closing is delayed by 200 ms. OnClosing is async void, so callers
        // do not wait for the delay.
        await Task.Delay(200);
      }
      base.OnClosing();
    }
  }
}
