/*
 * A list cell for a table-list form question. Tapping it opens a table-list selection page and
 * writes the result back to the question and to the surrounding page's view model. When the cell
 * appears it caches its parent's binding context, which can be a form view model or one of two
 * inventory count-sheet view models, and these cached references decide what the cell shows and
 * whom it notifies. In job forms, a delayed main-thread step adds a second grid row holding
 * SearchByCurrentJobPortion and then forces the row to re-measure. A tap takes either the
 * inventory route or the general route, depending on the application mode.
 */
using Autofac;
using BelraRo.Controls;
using BelraRo.Core;
using BelraRo.Core.Models;
using BelraRo.Enum;
using BelraRo.Enums;
using BelraRo.Interfaces;
using BelraRo.Models;
using BelraRo.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TableListAnswerTypeCell : CustomViewCell
    {
        /// <summary>
        /// Set in OnAppearing from the parent's binding context and null when that context isn't a
        /// NewFormViewModel; LoadData does nothing while it is null, and the general selection
        /// route reports changes back to it.
        /// </summary>
        private NewFormViewModel parentContext;
        /// <summary>
        /// Assigned in OnAppearing only when the parent's context is of this type and never cleared
        /// here, so it keeps an earlier value if the parent changes; supplies the inventory
        /// selections passed to the selection page.
        /// </summary>
        private AddInventoryCountSheetItemViewModel addInventoryCountSheetItemVM;
        /// <summary>
        /// Cached the same way as the field above; after a saved inventory selection, its table
        /// data is reloaded.
        /// </summary>
        private CreateInventoryCountSheetViewModel createInventoryCountSheetVM;
        /// <summary>
        /// Found in LoadData on platforms other than Android and used to refresh the native table
        /// after the grid gains a row.
        /// </summary>
        private EnhancedListView enhancedListView;
        public TableListAnswerTypeCell()
        {
            // Exceptions from building or loading are only logged, so the cell is still created
            // even if setup fails.
            try
            {
                InitializeComponent();
                LoadData();
            }
            catch (Exception em)
            {
                DebugLog.WriteLine(em.Message);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Parent is cast to VisualElement to read its binding context; a parent of another
                // type throws, which is only logged and leaves the fields unchanged.
                if (this.Parent != null)
                {
                    parentContext = ((VisualElement)this.Parent).BindingContext as NewFormViewModel;
                }

                if (this.Parent != null && ((VisualElement)this.Parent).BindingContext is AddInventoryCountSheetItemViewModel)
                {
                    addInventoryCountSheetItemVM = ((VisualElement)this.Parent).BindingContext as AddInventoryCountSheetItemViewModel;
                }

                if (this.Parent != null && ((VisualElement)this.Parent).BindingContext is CreateInventoryCountSheetViewModel)
                {
                    createInventoryCountSheetVM = ((VisualElement)this.Parent).BindingContext as CreateInventoryCountSheetViewModel;
                }
            }
            catch (Exception em)
            {
                DebugLog.WriteLine(em.Message);
            }
        }

        public void LoadData()
        {
            try
            {
                // The constructor runs before OnAppearing, so parentContext is still null at this
                // point; the queued block waits 100 ms and goes on only if OnAppearing has set it
                // by then, otherwise this call never adds the job row.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(100);

                    if (parentContext == null)
                    {
                        return;
                    }
                    // Hidden by default and shown only for job forms below.
                    SearchByCurrentJobPortion.IsVisible = false;
                    // EntiryType is compared with the JobForm enum name without regard to case, by
                    // lowering both sides.
                    if (parentContext.EntiryType.ToLower().Equals(FormTypes.JobForm.ToString().ToLower()))
                    {
                        // Keeps the grid at two rows: when two rows exist, the second is removed
                        // before an Auto row is added, so the portion lands at row 1 instead of
                        // rows piling up on repeated calls (2 rows, remove to 1, add back to 2).
                        if (GridMain.RowDefinitions.Count == 2)
                        {
                            GridMain.RowDefinitions.RemoveAt(1);
                        }

                        GridMain.RowDefinitions.Add(new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Auto)
                        });
                        GridMain.Children.Add(SearchByCurrentJobPortion, 0, 1);

                        SearchByCurrentJobPortion.IsVisible = true;
                        // Defaults to checked; only a question whose IsSearchByCurrentJob is
                        // explicitly false unchecks it, so a null Question or a true flag leaves
                        // it checked.
                        CheckboxSearchJobByCurrentJob.IsChecked = true;

                        if (Question?.IsSearchByCurrentJob == false)
                        {
                            CheckboxSearchJobByCurrentJob.IsChecked
                                = Question.IsSearchByCurrentJob = false;
                        }

                        // The cell height must be recomputed after the row is added; Android uses
                        // the cell's own ForceUpdateSize, while other platforms ask the parent
                        // EnhancedListView to refresh its native table.
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ForceUpdateSize();
                            });
                        }
                        else
                        {
                            if (This.Parent is EnhancedListView)
                            {
                                enhancedListView = This.Parent as EnhancedListView;
                            }

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                enhancedListView?.ForceNativeTableUpdate(false);
                            });
                        }
                    }
                });
            }
            catch (Exception em)
            {
                DebugLog.WriteLine(em.Message);
            }
        }

        /// <summary>
        /// Tap handler that takes the bound question and picks the inventory or general selection
        /// route by application mode; a binding context that isn't a FormSubmissionQuestion does
        /// nothing.
        /// </summary>
        async void SelectFormTableList(object sender, EventArgs e)
        {
            try
            {
                if (this.BindingContext is FormSubmissionQuestion question)
                {
                    Question = question;

                    if ((Application.Current as IApp).ApplicationMode == AppMode.Inventory)
                    {
                        await NavigateToInvTableListSelectionViewModel();
                    }
                    else
                    {
                        await NavigateToTableListSelectionViewModel(); 
                    }
                }
            }
            catch (Exception em)
            {
                DebugLog.WriteLine(em.Message);
            }
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
                if (this.BindingContext is FormSubmissionQuestion question)
                {
                    Question = question;
                }

                // If the new context isn't a FormSubmissionQuestion, Question keeps its previous
                // value, and that earlier question still gets IsClear set.
                if (Question != null)
                {
                    Question.IsClear = true;
                }
            }
            catch (Exception em)
            {
                DebugLog.WriteLine(em.Message);
            }
        }

        private async Task NavigateToInvTableListSelectionViewModel()
        {
            try
            {
                if ((Application.Current as IApp)?.Container.Resolve<INavigationService>() is INavigationService navigationService)
                {
                    // In inventory mode, the answer's value type is stored on the app-wide
                    // TableListDataType before navigating.
                    if ((Application.Current as IApp).ApplicationMode == AppMode.Inventory)
                    {
                        DebugLog.WriteLine(Question.FormSubmissionAnswer.AnswerValueType);
                        (Application.Current as IApp).TableListDataType = Question.FormSubmissionAnswer.AnswerValueType;
                    }

                    DebugLog.WriteLine("Question ID: " + Question.OriginalFormCategoryQuestionServerId.ToString());
                    AddEditResult<FormSubmissionQuestion> result = null;
                    if ((Application.Current as IApp).ApplicationMode == AppMode.Inventory)
                    {
                        // Bundles the question with the header, item, unit and location selections
                        // of the cached add-item view model; each of these is null when that view
                        // model was never cached.
                        var invTableListSelectionData = new InvMobileSelectedData()
                        {
                            Question = Question,
                            SelectedInvMobilHeader = addInventoryCountSheetItemVM?.invMobileHeader,
                            SelectedInvMobilHeaderDetails = addInventoryCountSheetItemVM?.invMobileHeaderDetails,
                            SelectedInvMobileItem = addInventoryCountSheetItemVM?.selectedInvMobileItem,
                            SelectedInvMobileItemUom = addInventoryCountSheetItemVM?.selectedInvMobileItemUom,
                            SelectedInvMobileCustomUom = addInventoryCountSheetItemVM?.selectedInvMobileCustomUom,
                            SelectedInvMobileLocationArea = addInventoryCountSheetItemVM?.selectedInvMobileLocationArea
                        };

                        result = await navigationService.NavigateToAddEditModel<InvTableListSelectionViewModel, FormSubmissionQuestion>(invTableListSelectionData);
                    }

                    if (result != null && result.Status == AddEditResultStatus.Saved)
                    {
                        // The saved model replaces Question on the main thread; the parent reloads
                        // below use result.Extra, not this new Question.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Question = result.Model;
                        });

                        if ((Application.Current as IApp).ApplicationMode == AppMode.Inventory)
                        {
                            // Both the live parent binding context and the cached field are
                            // checked, so a view model cached by an earlier OnAppearing is
                            // reloaded only while it is still the parent's context.
                            if (((VisualElement)this.Parent).BindingContext is CreateInventoryCountSheetViewModel &&
                                createInventoryCountSheetVM != null)
                            {
                                createInventoryCountSheetVM.ReloadTableData(result.Extra);
                            }

                            if (((VisualElement)this.Parent).BindingContext is AddInventoryCountSheetItemViewModel &&
                                addInventoryCountSheetItemVM != null)
                            {
                                addInventoryCountSheetItemVM.ReloadTableData(result.Extra);
                            }
                        }
                    }
                    else if (result.Status == AddEditResultStatus.Deleted)
                    {
                        // A deleted selection clears the stored answer value on the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Question.FormSubmissionAnswer.AnswerValue = null;

                        });
                    }
                }
            }
            catch (Exception em)
            {
                DebugLog.WriteLine(em.Message);
            }
        }

        private async Task NavigateToTableListSelectionViewModel()
        {
            try
            {
                if ((Application.Current as IApp)?.Container.Resolve<INavigationService>() is INavigationService navigationService)
                {
                    if (Question != null)
                    {
                        // The checkbox state is copied into the question before the question is
                        // passed to the selection page, so the page receives the current
                        // search-by-job choice.
                        Question.IsSearchByCurrentJob = CheckboxSearchJobByCurrentJob.IsChecked;
                    }

                    DebugLog.WriteLine("Question ID: " + Question.OriginalFormCategoryQuestionServerId.ToString());
                    AddEditResult<FormSubmissionQuestion> result = null;
                    result = await navigationService.NavigateToAddEditModel<TableListSelectionViewModel, FormSubmissionQuestion>(Question);

                    if (result != null && result.Status == AddEditResultStatus.Saved)
                    {
                        // The parent form is updated with Question before Question is replaced by
                        // result.Model, which happens later on the main thread.
                        if (parentContext != null)
                        {
                            parentContext.UpdateTableListValuesIfNeeded(Question);
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Question = result.Model;
                        });
                    }
                    else if (result.Status == AddEditResultStatus.Deleted ||
                        result.Status == AddEditResultStatus.Cancelled)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (parentContext != null)
                            {
                                parentContext.UpdateTableListValuesIfNeeded(Question);
                            }

                            Question.FormSubmissionAnswer.AnswerValue = null;
                        });
                    }
                }
            }
            catch (Exception em)
            {
                DebugLog.WriteLine(em.Message);
            }
        }
    }
}
