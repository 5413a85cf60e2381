/*
 * A Xamarin.Forms list cell that passes a FormSubmissionQuestion binding context to Question and,
 * on appearing, keeps the parent's view model if it is one of two inventory count sheet types.
 * Each override logs exception messages to DebugLog instead of throwing.
 */
using System;
using BelraRo.Core;
using BelraRo.Core.Models;
using BelraRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LockedAnswerTypeCell : CustomViewCell
    {
        /// <summary>
        /// Set only in OnAppearing, when the parent's binding context has this type; otherwise it
        /// stays null.
        /// </summary>
        AddInventoryCountSheetItemViewModel addInventoryCountSheetItemVM;

        CreateInventoryCountSheetViewModel createInventoryCountSheetVM;

        BelraRo.Controls.EnhancedListView enhancedListView;

        public LockedAnswerTypeCell()
        {
            try
            {
                // A XAML load failure is logged and swallowed, so construction still completes.
                InitializeComponent();
            }
            catch (Exception exc)
            {
                DebugLog.WriteLine(exc.Message);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // Both checks run independently; a parent context of neither type leaves both
                // fields as earlier appearances set them.
                if (Parent != null && Parent.BindingContext is AddInventoryCountSheetItemViewModel)
                {
                    addInventoryCountSheetItemVM = Parent.BindingContext as AddInventoryCountSheetItemViewModel;
                }
                if (Parent != null && Parent.BindingContext is CreateInventoryCountSheetViewModel)
                {
                    createInventoryCountSheetVM = Parent.BindingContext as CreateInventoryCountSheetViewModel;
                }
            }
            catch (Exception exc)
            {
                DebugLog.WriteLine(exc.Message);
            }
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                // Any other context type, or null, leaves Question at its previous value instead
                // of clearing it.
                FormSubmissionQuestion question = BindingContext as FormSubmissionQuestion;

                if (question != null)
                {
                    Question = question;
                }
            }
            catch (Exception exc)
            {
                DebugLog.WriteLine(exc.Message);
            }
        }
    }
}
