/*
 * Holds form references locally: the two readers return stored references sorted by FormId, and
 * SyncFormReferences replaces the whole table with what the reference API returns. It may then run
 * the reference helper's update once after a database upgrade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Helpers;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;


namespace BelraRo.Core.Services
{
    public class FormReferenceService : ServiceBase, IFormReferenceService
    {
        private readonly IFormReferenceApi _formReferenceApi;
        private readonly IFormReferenceRepository _formReferenceRepository;
        private readonly IFormReferenceHelper _formReferenceHelper;
        public FormReferenceService(IAppRepositoryManager appRepositoryManager,
            IFormReferenceRepository formReferenceRepository,
            IFormReferenceApi formReferenceApi,
            IFormReferenceHelper formReferenceHelper) : base(appRepositoryManager)
        {
            _formReferenceApi = formReferenceApi;
            _formReferenceRepository = formReferenceRepository;
            _formReferenceHelper = formReferenceHelper;
        }
        public async Task<IEnumerable<FormReference>> GetFormReferences()
        {
            try
            {
                var references = await _formReferenceRepository.AllAsync();
                return references.OrderBy(a => a.FormId).ToList();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                // Returns null on failure, so callers must tell this apart from an empty list.
                return null;
            }
        }
        public async Task<List<FormReference>> GetFormReferencesByFormId(int formId)
        {
            try
            {
                var references = await _formReferenceRepository.FindAsync(x => x.FormId == formId);
                return references.OrderBy(a => a.FormId).ToList();
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
                return null;
            }
        }
        public async Task SyncFormReferences(string query)
        {
            try
            {
                var formReferences = await _formReferenceApi.GetFormReferences(query);
                // The table is wiped only when records arrived; because the API returns an empty
                // list on failure, a failed fetch leaves the old references in place.
                if (formReferences != null && formReferences.Count() > 0)
                {
                    _ = await _formReferenceRepository.DeleteAllAsync();
                }
                if (formReferences == null || (formReferences != null && !formReferences.Any()))
                {
                    DebugLog.WriteLine("Form Reference | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }
                DebugLog.WriteLine("Form Reference | TOTAL COUNT | " + formReferences.Count().ToString());
                foreach (var item in formReferences)
                {
                    try
                    {
                        // Only FormId and ReferenceTokens are carried over into the stored row.
                        var formRef = new FormReference()
                        {
                            FormId = item.FormId,
                            ReferenceTokens = item.ReferenceTokens
                        };
                        _ = await _formReferenceRepository.InsertAsync(formRef);
                    }
                    catch (Exception ex)
                    {
                        // A failed insert skips that one reference; the others are still stored.
                        DebugLog.WriteLine(ex.Message);
                    }
                }
                // The upgrade flag is read only after a sync that returned records. Example: flag
                // true and zero records means the early return keeps it true for the next sync. If
                // UpdateFormReference throws, the flag is not cleared either, since the catch
                // skips the next line.
                if (Xamarin.Essentials.Preferences.Get(AppPreferences.IsUpgradeDatabase.ToString(), false))
                {
                    await _formReferenceHelper.UpdateFormReference();
                }
                Xamarin.Essentials.Preferences.Set(AppPreferences.IsUpgradeDatabase.ToString(),false);

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
