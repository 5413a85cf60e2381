/*
 * Runs one-time data migrations on the local store, with each method named for the version step it
 * handles. Each method resolves the repositories, services and helpers it needs from
 * AppContextHelper.AppContainer when it runs. If that container is null, the method returns
 * without doing anything. Every exception is caught, and only its message is written to DebugLog,
 * so a failed step never throws to its caller. The steps that only fill empty fields leave records
 * that are already filled alone, so running them again writes nothing new.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using BelraRo.Core.Enum;
using BelraRo.Core.Enums;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using Xamarin.Essentials;

namespace BelraRo.Core.Helpers
{
    public class DatabaseUpgradeHelper : IDatabaseUpgradeHelper
    {
        public DatabaseUpgradeHelper()
        {
        }

        /// <summary>
        /// Fills in empty Status values from the two flags. Published and submitted becomes
        /// Submitted. Unpublished becomes Saved, whether submitted or not. Published but
        /// unsubmitted rows are never queried, so their Status stays as it was.
        /// </summary>
        public async Task UpdateFormSubmissionDataFrom0to1()
        {
            try
            {
                DebugLog.WriteLine("");
                if (AppContextHelper.AppContainer == null) return;
                var _formSubmissionRepository = AppContextHelper.AppContainer.Resolve<IFormSubmissionRepository>();

                // set status as submitted of Submitted
                var items = await _formSubmissionRepository.FindAsync(
                    (dto) => dto.IsPublished && dto.IsSubmitted 
                );
                if (items != null && items.Count > 0)
                {
                    foreach (var item in items)
                    {
                        // Only an empty Status is overwritten, so any value that is already set is
                        // kept.
                        if (string.IsNullOrEmpty(item.Status))
                        {
                            item.Status = FormSubmissionStatus.Submitted.ToString();
                            // Each row is saved on its own. A failure partway through keeps the
                            // rows already updated and jumps to the catch, which skips every later
                            // row and both of the later queries.
                            await _formSubmissionRepository.UpdateAsync(item);
                        }
                    }
                }
                
                // set status as saved of saved form
                items = await _formSubmissionRepository.FindAsync(
                    (dto) => !dto.IsPublished && !dto.IsSubmitted
                );
                if (items != null && items.Count > 0)
                {
                    foreach (var item in items)
                    {
                        if (string.IsNullOrEmpty(item.Status))
                        {
                            item.Status = FormSubmissionStatus.Saved.ToString();
                            await _formSubmissionRepository.UpdateAsync(item);
                        }
                    }
                }
                
                // set status as saved of resubmitted form
                items = await _formSubmissionRepository.FindAsync(
                    (dto) => !dto.IsPublished && dto.IsSubmitted
                );
                if (items != null && items.Count > 0)
                {
                    foreach (var item in items)
                    {
                        if (string.IsNullOrEmpty(item.Status))
                        {
                            item.Status = FormSubmissionStatus.Saved.ToString();
                            await _formSubmissionRepository.UpdateAsync(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
        
        /// <summary>
        /// With internet access, this re-syncs every form reference and then runs
        /// UpdateFormReference. Offline, it only stores true under the IsUpgradeDatabase
        /// preference.
        /// </summary>
        public async Task UpdateFormSubmissionDataFrom1to2()
        {
            try
            {
                if (AppContextHelper.AppContainer == null) return;

                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var _formReferenceService = AppContextHelper.AppContainer.Resolve<IFormReferenceService>();
                    // The sync is awaited to completion before UpdateFormReference starts.
                    await _formReferenceService.SyncFormReferences("Select * from FormReference");
                    var _formReferenceHelper = AppContextHelper.AppContainer.Resolve<IFormReferenceHelper>();
                    await _formReferenceHelper.UpdateFormReference();
                }
                else
                {
                    Preferences.Set(AppPreferences.IsUpgradeDatabase.ToString(), true);
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Delegates the whole step to IClientHelper.UpdateSyncSettingsData. Any exception it
        /// throws is logged here rather than passed on.
        /// </summary>
        public async Task UpdateSyncSettingsDataFrom2to3()
        {
            try
            {
                if (AppContextHelper.AppContainer == null) return;

                var _clientHelper = AppContextHelper.AppContainer.Resolve<IClientHelper>();
                await _clientHelper.UpdateSyncSettingsData();
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception.Message);
            }
        }
        
        /// <summary>
        /// Loads every answer and gives each ImageUpload answer that has an empty TabName the value
        /// "Tab-1".
        /// </summary>
        public async Task UpdateFormSubmissionAnswerDataFrom3to4()
        {
            try
            {
                if (AppContextHelper.AppContainer == null) return;
                var _formSubmissionAnswerRepository = AppContextHelper.AppContainer.Resolve<IFormSubmissionAnswerRepository>();

                // set missing tab name of image uploads as first tab
                var items = await _formSubmissionAnswerRepository.AllAsync();
                if (items != null && items.Count > 0)
                {
                    foreach (var item in items)
                    {
                        // The Equals comparison is ordinal and case-sensitive, so "imageupload"
                        // does not match. A null AnswerValueType throws here, and the catch then
                        // ends the pass for all remaining answers.
                        if (item.AnswerValueType.Equals("ImageUpload") && string.IsNullOrEmpty(item.TabName))
                        {
                            item.TabName = "Tab-1";
                            await _formSubmissionAnswerRepository.UpdateAsync(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Calls both syncs with row version 0. User route groups are synced and awaited first,
        /// then route groups. If the first sync throws, the second one never runs.
        /// </summary>
        public async Task UpdateFormSubmissionAnswerDataFrom4to5()
        {
            try
            {
                if (AppContextHelper.AppContainer == null) return;
                var _routeGroupService = AppContextHelper.AppContainer.Resolve<IRouteGroupService>();
                var _userRouteGroupService = AppContextHelper.AppContainer.Resolve<IUserRouteGroupService>();
                await _userRouteGroupService.SyncUserRouteGroupByRowVersion(0);
                await _routeGroupService.SyncRouteGroupByRowVersion(0);
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
