/*
 * Exposes app-wide shared state: login status, root page, dependency container, sync and
 * submission flags, and inventory scanning context; only IsUserLogged and Container are read-only.
 */
using System;
using System.Collections.Generic;
using Autofac;
using BelraRo.Core.Models;
using BelraRo.Enum;
using Xamarin.Forms;

namespace BelraRo
{
	public interface IApp
	{
		bool IsUserLogged { get; }
		Page MainPage { get; set; }

		IContainer Container { get; }

		string SyncProgress { get; set; }
		bool IsSyncInProgress { get; set; }
		bool IsSubmissionInProgress { get; set; }

		/// <summary>
		/// These are plain delegate properties, not events, so any holder can overwrite or clear
		/// existing handlers by assignment.
		/// </summary>
		EventHandler UpdateDashboard { get; set; }
		EventHandler ProgressUpdated { get; set; }

		List<BelraRo.Core.Models.FormSubmission> SubmittingFormIds { get; set; }

		bool IsAutoSyncInitiated { get; set; }
		SystemUser CurrentUser { get; set; }

		AppMode ApplicationMode { get; set; }

		string TableListDataType { get; set; }
		string ScannedBarcode { get; set; }

		InvMobile_Item SelectedInvMobileItem { get; set; }

		int CountSheetItemStage { get; set; }

		List<InvMobile_Item> InvMobileItemsAssociateWithBarcode { get; set; }

		InvMobile_LocationArea SubsequentInvLocationArea { get; set; }
	}
}
