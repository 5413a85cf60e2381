/*
 * Lets the user pick one answer for a form question from a list-table of strings, with a search
 * box that narrows the list. Init takes the question passed in, titles the page from its text and
 * loads the items for that question's id into both Items and FilteredItems. Changing SearchText
 * refilters through UpdateSuggestions. Tapping an item writes it as the question's answer,
 * completes ResultTask with a saved result and closes the page.
 */
using BelraRo.Base;
using BelraRo.Core;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using BelraRo.Enums;
using BelraRo.Helpers;
using BelraRo.Interfaces;
using BelraRo.Resources;
using BelraRo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;

namespace BelraRo.ViewModels
{
    public class ListTableSelectionViewModel : BaseFormsSubmissionViewModel
    {
        #region Private Members
        /// <summary>
        /// Stays 0 when Init receives no argument, and that 0 is then passed as the id for the item
        /// lookup.
        /// </summary>
        private int QuestionId;
        readonly IListTableService _listTableService;
        FormSubmissionQuestion _question;
        string _emptyViewErrorText;
        List<string> _filteredItems;
        private List<string> _items;
        private string _searchText;
        #endregion

        #region Public properties
        public FormSubmissionQuestion Question
        {
            get { return _question; }
            set
            {
                if (Equals(_question, value))
                    return;
                _question = value;
                OnPropertyChanged(nameof(Question));
            }
        }

        public string EmptyViewErrorText { get => _emptyViewErrorText; set { if (string.Equals(_emptyViewErrorText, value, StringComparison.Ordinal)) { return; } _emptyViewErrorText = value; OnPropertyChanged(nameof(EmptyViewErrorText)); } }

        public List<string> FilteredItems
        {
            get
            {
                return _filteredItems;
            }
            set
            {
                if (Equals(_filteredItems, value))
                    return;
                _filteredItems = value;
                OnPropertyChanged(nameof(FilteredItems));
            }
        }


        public ICommand TableListItemTapped { get; }

        public List<string> Items
        {
            get
            {
                return _items;
            }
            set
            {
                if (Equals(_items, value))
                    return;
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                if (string.Equals(_searchText, value, StringComparison.Ordinal))
                {
                    return;
                }
                else
                {
                    _searchText = value;
                    OnPropertyChanged(nameof(SearchText));
                    UpdateSuggestions();
                }
            }
        }
        #endregion

        public ListTableSelectionViewModel(IApp app,
            IDialogsService dialogsService,
            INavigationService navigationService,
            IListTableService listTableService,
            IInsightsService insightsService,
            IFormSubmissionService formSubmissionService) : base(app, dialogsService, navigationService, insightsService, formSubmissionService)
        {
            _listTableService = listTableService;

            TableListItemTapped = new Command<ItemTappedEventArgs>(TableListItemTappedCommandMethod);

        }

        void TableListItemTappedCommandMethod(ItemTappedEventArgs obj)
        {
            // Result and ResultTask are inherited. The answer is written onto Question before the
            // task is completed, so whatever receives Result sees the new value.
            string SelectedImageAnswer = (string)obj.Item;
            Question.FormSubmissionAnswer.AnswerValue = SelectedImageAnswer;
            Result.Status = AddEditResultStatus.Saved;
            Result.Model = Question;
            ResultTask.TrySetResult(Result);
            Navigation.PopAsync();
        }
        public override async void Init(object args)
        {
            base.Init(args);
            if (args != null)
            {
                Question = args as FormSubmissionQuestion;

                QuestionId = Question.OriginalFormCategoryQuestionServerId;
                // Shows the single placeholder "New Answer" while the items load. The awaited
                // lookup below replaces it.
                FilteredItems = new List<string>() { "New Answer" };
            }
            if (Question != null)
            {
                // Colons are removed from the question text for the title, so "Site name:" becomes
                // "Site name".
                Title = Question.Question.Replace(":", "");
            }
            DebugLog.WriteLine("Question ID | " + QuestionId.ToString());
            // Both properties point at the same list here. UpdateSuggestions later assigns copies
            // to FilteredItems, so filtering never changes Items.
            FilteredItems = Items = await _listTableService.GetListTableItems(QuestionId);
            EmptyViewErrorText = AppResources.ListTableEmptyViewText;

        }

        private void UpdateSuggestions()
        {
            if (Items == null)
                return;
            if (!string.IsNullOrEmpty(SearchText))
            {
                // Matching ignores case and leading or trailing spaces on both sides. Nothing is
                // filtered until Items is loaded.
                var filteredarr = Items.Where(x => x.ToLower().Trim().Contains(SearchText.ToLower().Trim())).ToList();
                // FilteredItems gets a new list every time, so its reference-equality check never
                // matches and the change is always raised, even when the matches are the same.
                FilteredItems = new List<string>(filteredarr);
            }
            else if (Items != null && Items.Count > 0)
            {
                // An empty search restores a copy of the full list.
                FilteredItems = new List<string>(Items);
            }
            else
            {
                // Reached only when the search is empty and Items has no entries. FilteredItems is
                // left as it is and only the empty-view message changes.
                EmptyViewErrorText = AppResources.ListTableSearchErrorText;
            }
        }
    }
}
