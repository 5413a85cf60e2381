/*
 * Displays a form question as a warning cell; when bound to a FormSubmissionQuestion, it keeps it
 * and switches off description, duplication, vendor, required and deletion flags.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BelraRo.Core.Models;

namespace BelraRo.Views.AnswerTypes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WarningCell : CustomViewCell
	{
		public WarningCell()
		{
			try
			{
				InitializeComponent();
			}
			catch (Exception ex)
			{
				// Load errors are logged rather than rethrown, so the cell is still constructed.
				Core.DebugLog.WriteLine(ex.Message);
			}
		}

		protected override void OnBindingContextChanged()
		{
			try
			{
				base.OnBindingContextChanged();

				// Any other binding context, including null, leaves Question unassigned and no
				// flags changed.
				if (BindingContext is FormSubmissionQuestion question)
				{
					Question = question;
					Question.AllowDescription = false;
					Question.AllowDuplication = false;
					Question.AllowVendor = false;
					Question.IsRequired = false;
					Question.ToBeDeleted = false;
				}
			}
			catch (Exception ex)
			{
				Core.DebugLog.WriteLine(ex.Message);
			}
		}
	}
}
