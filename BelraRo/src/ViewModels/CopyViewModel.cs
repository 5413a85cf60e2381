/*
 * Lists the submitted forms that share an entity with a given form, and copies the chosen one into
 * the form being filled. Init stores the FormSubmission it receives, then loads the submissions
 * that have Submitted status and the same EntityId and EntityType, newest DateSubmitted first.
 * Each one becomes a SubmittedFormsModel row that carries the view model's CopyCommand. Copying
 * needs internet access. It fetches the chosen submission again and moves its questions into the
 * matching categories of the base class's CurrentFormSubmission, using this form's row ids. It
 * clears some answer types, duplicates uploaded files, saves only when the stored form is in
 * progress, and then navigates back.
 */
using BelraRo.Core;
using BelraRo.Core.Enum;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Models;
using BelraRo.Models;
using BelraRo.Base;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Helpers;
using BelraRo.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace BelraRo.ViewModels
{
	public class CopyViewModel : BaseFormsSubmissionViewModel
	{
		private readonly IFormSubmissionRepository _formSubmissionRepository;

		readonly IDialogsService _dialogsService;
		ObservableCollection<SubmittedFormsModel> submittedForms;
		/// <summary>
		/// Set only by Init, and only when its argument is a FormSubmission; the list query and the
		/// save check both read it.
		/// </summary>
		FormSubmission currentFormSubmissionObject;
		public ObservableCollection<SubmittedFormsModel> SubmittedForms
		{
			get
			{
				return submittedForms;
			}
			set
			{
				// This is a reference check, so assigning the same collection instance raises no
				// change notification.
				if (Equals(SubmittedForms, value))
					return;
				submittedForms = value;
				OnPropertyChanged(nameof(SubmittedForms));
			}
		}

		private string _emptyViewErrorText;
		public string EmptyViewErrorText
		{
			get
			{
				return _emptyViewErrorText;
			}
			set
			{
				if (string.Equals(_emptyViewErrorText, value, StringComparison.Ordinal))
					return;

				_emptyViewErrorText = value;
				OnPropertyChanged(nameof(EmptyViewErrorText));
			}
		}

		public System.Windows.Input.ICommand CopyCommand
		{
			get;
		}

		public CopyViewModel
		(
			IApp app,
			IDialogsService dialogsService,
			INavigationService navigationService,
			IInsightsService insightsService,
			IFormSubmissionService formSubmissionService,
			IFormSubmissionRepository formSubmissionRepository
		)
			: base(app, dialogsService, navigationService, insightsService, formSubmissionService)
		{
			Title = BelraRo.Resources.AppResources.CopyTitle;
			_formSubmissionRepository = formSubmissionRepository;
			_formSubmissionService = formSubmissionService;
			_dialogsService = dialogsService;

			CopyCommand = new Command(async (obj) => { await CopyActionCommand(obj); });
		}

		/// <summary>
		/// The steps run in order: base initialisation, storing the form, the empty-view text, then
		/// the load. Errors from the load are caught inside GetSubmitteddForms, so none escape this
		/// async void method.
		/// </summary>
		public async override void Init(object args)
		{
			base.Init(args);
			if (args is FormSubmission formSubmission)
			{
				currentFormSubmissionObject = formSubmission;
			}

			EmptyViewErrorText = BelraRo.Resources.AppResources.NoFormsEmptyViewText;
			await GetSubmitteddForms();
		}

		private async Task GetSubmitteddForms()
		{
			try
			{
				var status = FormSubmissionStatus.Submitted.ToString();
				// Status is stored as text, so it is compared with the enum's name. The result is
				// ordered by DateSubmitted, newest first.
				var formSubmissions = (await _formSubmissionRepository.FindAsync(a => a.Status.Equals(status) && a.EntityId == currentFormSubmissionObject.EntityId && a.EntityType == currentFormSubmissionObject.EntityType)).ToList().OrderByDescending(x => x.DateSubmitted).ToList();
				// An existing collection is cleared rather than replaced, so bindings keep the
				// same instance when the list reloads.
				if (SubmittedForms != null)
					SubmittedForms.Clear();
				else
					SubmittedForms = new ObservableCollection<SubmittedFormsModel>();
				// Each row is awaited in turn, so rows are added in the sorted order.
				foreach (var formSubmission in formSubmissions)
				{
					await AddForms(formSubmission);
				}
			}
			catch (Exception ex)
			{
				DebugLog.WriteLine(ex.Message);
				Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
			}
		}

		async Task AddForms(FormSubmission formSubmissionObj)
		{
			try
			{
				var lastUpdate = "Last Submitted Date";
				SubmittedFormsModel submittedFormModel = new SubmittedFormsModel()
				{
					FormSubmissionId = formSubmissionObj.Id,
					Title = await _formSubmissionService.GetFormNameFromFormSubmission(formSubmissionObj),
					LastUpdated = string.Format("{0} : {1}", lastUpdate, formSubmissionObj.LastUpdatedDate.ToString()),
					CopyText = BelraRo.Resources.AppResources.Copy,
					CopyCommand = CopyCommand
				};
				if (!string.IsNullOrEmpty(formSubmissionObj.FormReference))
				{
					submittedFormModel.FormReference = string.Format(BelraRo.Resources.AppResources.FormReferenceData, formSubmissionObj.FormReference);
					submittedFormModel.IsFormReferenceVisible = true;
				}

				SubmittedForms.Add(submittedFormModel);
				OnPropertyChanged(nameof(SubmittedForms));
			}
			catch (Exception ex)
			{
				DebugLog.WriteLine(ex.Message);
				Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
			}
		}

		async Task CopyActionCommand(object obj)
		{
			try
			{
				var networkStatus = Connectivity.NetworkAccess;
				// Without internet access, nothing else is done: the alert is shown on the main
				// thread and the method returns.
				if (networkStatus != NetworkAccess.Internet)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						_dialogsService.Alert(BelraRo.Resources.AppResources.OfflineModeMessage, BelraRo.Resources.AppResources.Alert, BelraRo.Resources.AppResources.OK);
					});
					return;
				}
				SubmittedFormsModel submittedForm = (SubmittedFormsModel)obj;
				var obtainedFormSubmission = await _formSubmissionService.GetFormSubmission(submittedForm.FormSubmissionId);
				// If any of these four are null, the method ends quietly, with no loading
				// indicator and no message.
				if(obtainedFormSubmission != null && obtainedFormSubmission.FormSubmissionCategories != null && CurrentFormSubmission != null && CurrentFormSubmission.FormSubmissionCategories != null)
				{
					Dialogs.ShowLoading(BelraRo.Resources.AppResources.PleaseWait);
					foreach (var submissionCategory in obtainedFormSubmission.FormSubmissionCategories)
					{
						// Categories are paired by OriginalCategoryId, and the first match in the
						// current form is used.
						var currentCatetoryObj = CurrentFormSubmission.FormSubmissionCategories.FirstOrDefault(a => a.OriginalCategoryId == submissionCategory.OriginalCategoryId);
						if (currentCatetoryObj == null)
							continue;
						// The previous form's question objects, loaded afresh above, are taken over:
						// each one gets the row of this form's question for the same original
						// question, or none, so saving writes this form's rows and never the
						// earlier submission's. Categories with no matching OriginalCategoryId keep
						// their own questions.
						var ownQuestions = currentCatetoryObj.FormSubmissionQuestions?.ToList() ?? new List<FormSubmissionQuestion>();
						currentCatetoryObj.FormSubmissionQuestions = submissionCategory.FormSubmissionQuestions;

						foreach (var submissionQuestion in currentCatetoryObj.FormSubmissionQuestions)
						{
							var ownQuestion = ownQuestions.FirstOrDefault(q => q.OriginalFormCategoryQuestionServerId == submissionQuestion?.OriginalFormCategoryQuestionServerId);
							// Removing the matched question lets duplicates pair one to one. For
							// example, if this form has questions 11 (server id A) and 12 (server
							// id B), and the source has two questions with server id A, the first
							// source question takes Id 11. The second finds no A left and gets Id
							// 0. Removing a null match does nothing.
							ownQuestions.Remove(ownQuestion);
							if (submissionQuestion != null)
							{
								submissionQuestion.Id = ownQuestion?.Id ?? 0;
								submissionQuestion.FormSubmissionCategoryId = currentCatetoryObj.Id;
							}
							if (submissionQuestion?.FormSubmissionAnswer != null)
							{
								submissionQuestion.FormSubmissionAnswer.Id = ownQuestion?.FormSubmissionAnswer?.Id ?? 0;
								// The answer follows its question's new Id, whether reused or 0.
								submissionQuestion.FormSubmissionAnswer.FormSubmissionQuestionId = submissionQuestion.Id;
							}
							if (submissionQuestion != null && submissionQuestion.FormSubmissionAnswer != null && !string.IsNullOrEmpty(submissionQuestion.FormSubmissionAnswer.AnswerValueType))
							{
								// Answers of these four types are emptied rather than copied.
								// ImageUpload also resets FinalizeQuestionImages.
								if (submissionQuestion.FormSubmissionAnswer.AnswerValueType.Equals("Signature") ||
								   submissionQuestion.FormSubmissionAnswer.AnswerValueType.Equals("ImageUpload") ||
								   submissionQuestion.FormSubmissionAnswer.AnswerValueType.Equals("RoutedSignature") ||
								   submissionQuestion.FormSubmissionAnswer.AnswerValueType.Equals("AutoIncrement"))
								{
									submissionQuestion.FormSubmissionAnswer.AnswerValue = string.Empty;
									if (submissionQuestion.FormSubmissionAnswer.AnswerValueType.Equals("ImageUpload"))
									{
										submissionQuestion.FinalizeQuestionImages = false;
									}
								}
								else if (submissionQuestion.FormSubmissionAnswer.AnswerValueType.Equals("FileUpload") && !string.IsNullOrEmpty(submissionQuestion.FormSubmissionAnswer.AnswerValue))
								{
									// Each file is copied under a new name, as a picked file is, so the copy's
									// files get upload records of their own and are sent with it.
									submissionQuestion.FormSubmissionAnswer.AnswerValue = string.Join(",", submissionQuestion.FormSubmissionAnswer.AnswerValue.Split(',').Select(path =>
									{
										// The new file keeps the original's directory but always
										// ends in .pdf, whatever the source extension. If a source
										// file is missing, File.Copy throws and control goes to
										// the catch, so there is no save or navigation.
										var filePath = Path.Combine(Path.GetDirectoryName(path), Guid.NewGuid().ToString().Replace("-", "") + ".pdf");
										File.Copy(path, filePath);
										return filePath;
									}));
								}
							}
						}
					}
					// The save happens only when the form given to Init has inprogress status.
					// Otherwise the copied answers stay in memory only, but the success alert and
					// navigation still run.
					if (!string.IsNullOrEmpty(currentFormSubmissionObject.Status))
					{
						if (currentFormSubmissionObject.Status.Equals(FormSubmissionStatus.inprogress.ToString()))
						{
							await _formSubmissionService.SaveFormSubmission(CurrentFormSubmission);
						}
					}

					// Reached only on success. An exception after ShowLoading goes to the catch,
					// which also hides the loading indicator.
					Dialogs.HideLoading();
					await Dialogs.AlertAsync(BelraRo.Resources.AppResources.SubmittedFormCopiedSuccessMessage, BelraRo.Resources.AppResources.Alert, null);
					// Returns to the previous page once the alert is dismissed.
					await Navigation.PopAsync();
				}
			}
			catch (Exception ex)
			{
				// This also runs for failures before the loading indicator is shown, such as a
				// command parameter that is not a SubmittedFormsModel.
				Dialogs.HideLoading();
				DebugLog.WriteLine(ex.Message);
				Insights.ReportException(ex, DebugLog.ReturnData(ex.Message));
			}

		}
	}
}
