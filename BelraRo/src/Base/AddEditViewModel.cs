/*
 * Provides a base for add/edit screens over a model type T and reports the outcome to the caller
 * through ResultTask. Init takes the model from the navigation argument, sets edit mode from its
 * Id and keeps a JSON snapshot of it. SaveChangesAsync stores the model through
 * SaveLocalChangesAsync, records a Saved result, and then either pops the page or completes
 * ResultTask directly. OnClosing and FinishAsSaved also complete the task, and because
 * TrySetResult only takes effect once, whichever completion runs first is the one the caller
 * receives.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Enums;
using BelraRo.Helpers;
using BelraRo.Interfaces;
using BelraRo.Models;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace BelraRo.Base
{
    public abstract class AddEditViewModel<T> : BaseViewModel where T : class, IIdentifiable
    {
        public virtual string SaveErrorMessage => "General error";
        protected T _originalModel;
        protected string _originalModelJson;

        public bool IsEditMode
        {
            get => _isEditMode;
            set
            {
                if (_isEditMode == value)
                    return;
                _isEditMode = value;
                OnPropertyChanged(nameof(IsEditMode));
            }
        }

        private bool _isEditMode;

        public bool PopAfterSave
        {
            get => _popAfterSave;
            set
            {
                if (_popAfterSave == value)
                    return;
                _popAfterSave = value;
                OnPropertyChanged(nameof(PopAfterSave));
            }
        }

        private bool _popAfterSave;

        protected AddEditResult<T> Result
        {
            get => _result;
            set
            {
                if (Equals(Result, value))
                    return;
                _result = value;
                OnPropertyChanged(nameof(Result));
            }
        }

        private AddEditResult<T> _result;

        public TaskCompletionSource<AddEditResult<T>> ResultTask
        {
            get => _resultTask;
            protected set
            {
                if (Equals(ResultTask, value))
                    return;
                _resultTask = value;
                OnPropertyChanged(nameof(ResultTask));
            }
        }

        private TaskCompletionSource<AddEditResult<T>> _resultTask;

        protected IBaseRepository<T> Repository;

        /// <summary>
        /// PopAfterSave starts true, and Result and ResultTask are created here so that saving or
        /// closing never meets a null.
        /// </summary>
        protected AddEditViewModel(IApp app, IDialogsService dialogsService,
            INavigationService navigationService, IInsightsService insightsService) : base(app, dialogsService,
            navigationService, insightsService)
        {
            PopAfterSave = true;
            Result = new AddEditResult<T>();
            ResultTask = new TaskCompletionSource<AddEditResult<T>>();
        }

        private T _model;

        public virtual T Model
        {
            get => _model;
            set
            {
                if (Equals(_model, value))
                    return;

                // When either side is null the reference is simply replaced. When both are set,
                // the existing instance is passed to CompareObjectHelper.Compare instead of being
                // swapped.
                if (_model == null || value == null)
                {
                    SetProperty(ref _model, value);
                }
                else
                {
                    try
                    {
                        CompareObjectHelper.Compare(ref _model, value, null);
                    }
                    catch (Exception ex)
                    {
                        // If the comparison throws, the error is reported and the setter falls
                        // back to replacing the reference, so the new value is still applied.
                        ReportError(ex, "Model CompareObject error", true, nameof(Model));
                        SetProperty(ref _model, value);
                    }
                }
            }
        }

        public virtual async Task SaveChangesAsync()
        {
            await SaveLocalChangesAsync();
            Result.Status = BelraRo.Enums.AddEditResultStatus.Saved;
            Result.Model = Model;
            // With PopAfterSave the task is not completed here, and OnClosing delivers the already
            // updated Saved result. Otherwise the page stays open and the caller gets the result
            // right away.
            if (PopAfterSave)
                await Navigation.PopAsync();
            else
                ResultTask.TrySetResult(Result);
        }


        public override void OnClosing()
        {
            base.OnClosing();

            // If a save already completed the task, this call does nothing. Closing without saving
            // delivers Result in whatever state it currently holds.
            ResultTask.TrySetResult(Result);
        }

        public virtual async Task SaveLocalChangesAsync()
        {
            // Inserts only when the Id's string form is empty. A model with an Id is not written
            // here, and overrides may add more.
            if (string.IsNullOrEmpty(Model.Id.ToString()))
            {
                await Repository.InsertAsync(Model);
            }
        }

        public virtual Task<bool> Validate()
        {
            return Task.FromResult(true);
        }

        public override void Init(object args)
        {
            // Arguments that are not a T go to the base Init.
            if (args is T parameter)
            {
                Model = parameter;
                // Uses the same empty-Id test as SaveLocalChangesAsync, so a model with an Id
                // opens in edit mode and is not inserted again.
                IsEditMode = !string.IsNullOrEmpty(Model.Id.ToString());
                if (Model != null)
                {
                    // Ignoring reference loops makes the serializer skip cyclic references instead
                    // of throwing, so models with back-references can still be captured.
                    _originalModelJson =
                        JsonConvert.SerializeObject(Model, new JsonSerializerSettings()
                        {
                            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                        });
                }
            }
            else
                base.Init(args);
        }

        /// <summary>
        /// Marks the result as Saved and completes the task without calling the repository or
        /// navigating.
        /// </summary>
        protected void FinishAsSaved()
        {
            Result.Status = AddEditResultStatus.Saved;
            Result.Model = Model;
            ResultTask.TrySetResult(Result);
        }
    }
}
