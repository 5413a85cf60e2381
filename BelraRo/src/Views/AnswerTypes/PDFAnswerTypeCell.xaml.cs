/*
 * A Xamarin.Forms list cell that lets the user attach PDF files to a form question and keeps the
 * question's answer text in step with the list. When the binding context becomes a
 * FormSubmissionQuestion, its comma-joined AnswerValue is split into SelectedFiles. Picking a file
 * copies its bytes to a new .pdf in external storage and appends that path. Deleting a file asks
 * for confirmation first. After each change, AnswerValue is rewritten from the list, and change
 * notices for SelectedFiles, ListViewHeight and MoreFilesText are raised so the three bound values
 * agree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Autofac;
using BelraRo.Core;
using BelraRo.Core.Models;
using BelraRo.Interfaces;
using BelraRo.ViewModels;
using Plugin.FilePicker;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views.AnswerTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PDFAnswerTypeCell : CustomViewCell
    {
        /// <summary>
        /// Set in the constructor from DependencyService; it supplies the folder that picked PDFs
        /// are copied into.
        /// </summary>
        private IFileHelperService fileHelperService;
        public ObservableCollection<string> SelectedFiles
        {
            get => selectedFiles;
            set
            {
                // Only replacing the whole collection passes through here, so methods that add or
                // remove items in place raise the three notifications themselves.
                if (Equals(SelectedFiles, value)) return;
                selectedFiles = value;
                OnPropertyChanged(nameof(MoreFilesText));
                OnPropertyChanged(nameof(ListViewHeight));
                OnPropertyChanged(nameof(SelectedFiles));
            }
        }

        public string MoreFilesText
        {
            get
            {
                // Sets how many thumbnails show before the "+N" tile: 2 on phones and 5 on
                // tablets. For example, 7 files give "+5" on a phone and "+2" on a tablet, while 2
                // files on a phone give an empty string.
                var countLimit = 2;
                if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                {
                    countLimit = 5;
                }
                if (SelectedFiles != null && SelectedFiles.Count > countLimit)
                {
                    return "+" + (SelectedFiles.Count - countLimit);
                }

                return string.Empty;
            }
        }

        public int ListViewHeight
        {
            get
            {
                // The list gets a fixed 150 units of height once it holds any file; a height of 0
                // hides it when empty.
                if (SelectedFiles != null && SelectedFiles.Count > 0)
                {
                    return 150;
                }

                return 0;
            }
        }

        Command<string> _deleteAnImage;
        System.Windows.Input.ICommand _showPdfCommand;
        ObservableCollection<string> selectedFiles;
        public PDFAnswerTypeCell()
        {
            try
            {
                InitializeComponent();
                fileHelperService = DependencyService.Get<IFileHelperService>();
                // Resolves the dialog service from the app's container and removes the path only
                // if the user confirms and the path is still listed. ForceUpdateSize lets the cell
                // resize to the shorter list.
                _deleteAnImage = new Command<string>(async (path) =>
                {
                    var result = await (Application.Current as IApp)?.Container.Resolve<IDialogsService>().QuestionAsync("Delete this file", null, "Delete", "Cancel");
                    if (path != null && result == true && SelectedFiles.Contains(path))
                    {
                        SelectedFiles.Remove(path);
                        ForceUpdateSize();
                    }
                    // Runs even after Cancel, so AnswerValue is rebuilt from the current list
                    // either way.
                    Question.FormSubmissionAnswer.AnswerValue = string.Join(",", SelectedFiles);
                    OnPropertyChanged(nameof(SelectedFiles));
                    OnPropertyChanged(nameof(ListViewHeight));
                    OnPropertyChanged(nameof(MoreFilesText));
                });
                _showPdfCommand = new Command<string>(async (path) =>
                {
                    await (Application.Current as IApp)?.Container.Resolve<INavigationService>().NavigateToAsync<PdfViewerViewModel>(path);
                });
                // Starts with an empty list so the bindings and the picker have a collection
                // before any binding context arrives.
                SelectedFiles = new ObservableCollection<string>();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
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
                    // For example, "a.pdf,b.pdf" becomes two entries. A null or empty answer gives
                    // an empty list.
                    if (!string.IsNullOrEmpty(Question.FormSubmissionAnswer.AnswerValue))
                    {
                        SelectedFiles = new ObservableCollection<string>(Question.FormSubmissionAnswer.AnswerValue.Split(',').ToList());
                    }
                    else
                    {
                        SelectedFiles = new ObservableCollection<string>();
                    }
                }
                // Raised even when the context is not a question, so bound views refresh against
                // the current list.
                OnPropertyChanged(nameof(SelectedFiles));
                OnPropertyChanged(nameof(ListViewHeight));
                OnPropertyChanged(nameof(MoreFilesText));
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
        private async void SelectFilePressed(object sender,EventArgs e)
        {
            try
            {
                // Offers only PDF files; the picker returns null when the user cancels.
                var file = await CrossFilePicker.Current.PickFile(new string[] { "application/pdf" });
                if (file is not null)
                {
                    // A GUID with its hyphens removed gives 32 hex characters plus ".pdf", so each
                    // pick gets its own file name.
                    var filePath = Path.Combine(fileHelperService.GetExternalStorage(), Guid.NewGuid().ToString().Replace("-", "") + ".pdf");
                    File.WriteAllBytes(filePath, file.DataArray);
                    SelectedFiles.Add(filePath);
                    Question.FormSubmissionAnswer.AnswerValue = string.Join(",", SelectedFiles);
                    OnPropertyChanged(nameof(SelectedFiles));
                    OnPropertyChanged(nameof(ListViewHeight));
                    OnPropertyChanged(nameof(MoreFilesText));
                    // Called after the notifications so the cell is measured with the new
                    // ListViewHeight.
                    ForceUpdateSize();
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
        public System.Windows.Input.ICommand DeleteAnImage { get { return _deleteAnImage; } }
        public System.Windows.Input.ICommand ShowPdfCommand { get { return _showPdfCommand; } }
        /// <summary>
        /// The "+N" tile lists every file; the one chosen is opened or deleted as its thumbnail does.
        /// </summary>
        public System.Windows.Input.ICommand ShowAllImagesCommand => new Command(async () =>
        {
            var dialogs = (Application.Current as IApp)?.Container.Resolve<IDialogsService>();
            // Shows every file by name only; Cancel or dismissing the menu gives a name that
            // matches no entry.
            var name = await dialogs.ActionMenu("Files", "Cancel", null, SelectedFiles.Select(Path.GetFileName).ToArray());
            // Maps the chosen name back to its full path. The first match is used, and null skips
            // the second menu.
            var path = SelectedFiles.FirstOrDefault(file => Path.GetFileName(file) == name);
            // Offers Open as a normal option and Delete as the destructive button; both results
            // then reuse the per-file commands.
            var action = path != null ? await dialogs.ActionMenu(name, "Cancel", "Delete", new[] { "Open" }) : null;
            (action == "Open" ? _showPdfCommand : action == "Delete" ? _deleteAnImage : null)?.Execute(path);
        });
        /// <summary>
        /// Follows the same steps as the delete command: confirm, remove if listed, then rewrite
        /// AnswerValue and notify.
        /// </summary>
        private async void DeleteImage(string path)
        {
            var result = await (Application.Current as IApp)?.Container.Resolve<IDialogsService>().QuestionAsync("Delete this file", null, "Delete", "Cancel");
            if (path != null && result == true && SelectedFiles.Contains(path))
            {
                SelectedFiles.Remove(path);
                ForceUpdateSize();
            }
            Question.FormSubmissionAnswer.AnswerValue = string.Join(",", SelectedFiles);
            OnPropertyChanged(nameof(SelectedFiles));
            OnPropertyChanged(nameof(ListViewHeight));
            OnPropertyChanged(nameof(MoreFilesText));
        }
    }
}
