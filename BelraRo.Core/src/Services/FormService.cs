/*
 * Keeps the local form and form-category tables in step with the server. SyncFormsByRowVersions is
 * the main path. It picks a starting row version: the stored one, else the server's lowest, else
 * 0. It then fetches forms from that version, inserts new forms and updates changed ones by Id,
 * and relinks active forms to their active categories when differential sync is supported. Finally
 * it saves the last row version seen under "Form" and calls itself again after a batch of more
 * than one form. The _rowVersion and repeatCall fields carry state between these rounds and
 * between calls on the same instance.
 */
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class FormService : ServiceBase, IFormService
    {
        private readonly IFormApi _formApi;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly IFormRepository _formRepository;
        private readonly IFormCategoryRepository _formCategoryRepository;
        private readonly IFormFormCategoryRepository _formFormCategoryRepository;
        /// <summary>
        /// Set true when a round returns more than one form, which asks for another round. Set
        /// false only when the server returns a single form whose version equals the one sent. It
        /// is not reset at the start of a call, so a value from an earlier round or call carries
        /// over.
        /// </summary>
        private bool repeatCall = false;
        /// <summary>
        /// Row version sent to the server; 0 asks for the full set. It keeps its value between
        /// calls, and when differential sync is off nothing here changes it, so it stays at 0 or at
        /// whatever an earlier call left.
        /// </summary>
        private long _rowVersion = 0;
        public FormService(IAppRepositoryManager appRepositoryManager, 
                           IFormRepository formRepository, IRowVersionsRepository rowVersionsRepository,
                          IFormCategoryRepository formCategoryRepository, IFormFormCategoryRepository formFormCategoryRepository,
                          IFormApi formApi) : base(appRepositoryManager)
        {
            _formApi = formApi;
            _formRepository = formRepository;
            _rowVersionsRepository = rowVersionsRepository;
            _formCategoryRepository = formCategoryRepository;
            _formFormCategoryRepository = formFormCategoryRepository;
        }

        /// <summary>
        /// Returns the local forms straight from the repository, with no filtering on IsActive.
        /// </summary>
        public async Task<IEnumerable<Form>> GetForms()
        {
            var items = await _formRepository.AllAsync();
            return items;
        }
        public async Task<IEnumerable<FormCategory>> GetFormCategories()
        {
            var items = await _formCategoryRepository.AllAsync();
            return items;
        }
        /// <summary>
        /// Passes the server result through unchanged, so a null or empty list reaches the caller
        /// as is.
        /// </summary>
        public async Task<IEnumerable<Form>> GetFormsFromServer(long rowVersion = 0)
        {
            var items = await _formApi.GetAllActiveForms(rowVersion);
            return items;
        }
        /// <summary>
        /// The rowVersion argument is not read; the version sent comes from _rowVersion. Every
        /// exception is logged and swallowed, so callers see a failed sync the same as an empty
        /// one. Worked round: stored version 500, server returns versions 510, 520, 530. All three
        /// rows are upserted, 530 is saved and repeatCall is true, so the method runs again and
        /// loads its start from the table just updated.
        /// </summary>
        public async Task SyncFormsByRowVersions(long rowVersion = 0)
        {
            try
            {
                bool isSupportDifferentialSync = VersionHelper.CanSupportDifferentialSync();
                if (isSupportDifferentialSync)
                {
                    // The stored "Form" entry is the resume point saved by the previous round.
                    var rowVersionsUpdated = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("Form"));
                    if (rowVersionsUpdated != null)
                    {
                        _rowVersion = rowVersionsUpdated.LastRwVersion;
                    }
                    else
                    {
                        // With nothing stored, the server's lowest row version becomes the start,
                        // its first eight bytes read as a long in the machine's byte order. A null
                        // reply leaves _rowVersion at its current value.
                        byte[] serverRowVersion = await _formApi.GetLowestRowVersion();
                        if(serverRowVersion != null)
                        {
                            _rowVersion = BitConverter.ToInt64(serverRowVersion, 0);
                        }
                    }
                    DebugLog.WriteLine("FORM | ROW VERSION | FOR API CALL | " + _rowVersion.ToString());
                }
                var forms = await GetFormsFromServer(_rowVersion);
                if (isSupportDifferentialSync)
                {
                    // A single form whose version equals the one just sent clears repeatCall and
                    // ends the chain of rounds. A single form with a different version leaves
                    // repeatCall as it was.
                    if (forms != null && forms.Count() == 1 && forms.FirstOrDefault().RwVersion != null)
                    {
                        var fetchedRowVersionValue = forms.FirstOrDefault().RwVersion;
                        if (fetchedRowVersionValue != null)
                        {
                            var fetchedRowVersionValueString = BitConverter.ToInt64(fetchedRowVersionValue, 0);
                            if (fetchedRowVersionValueString == _rowVersion)
                                // avoid duplication... if we are getting this values back...than stop the further api call..
                                // may be server not returning active records.. or already updated...
                                repeatCall = false;
                        }
                    }
                    else if(forms != null && forms.Count() > 1)
                    {
                        repeatCall = true;
                    }
                }
                // A version of 0 means a full fetch, so local forms are cleared first to drop rows
                // the server no longer returns, once the server returned some.
                if (_rowVersion == 0 && forms != null && forms.Any())
                {
                    await _formRepository.DeleteAllAsync();
                }
                // Null and empty results return before any local write, so the stored row version
                // is not advanced.
                if (forms == null || (forms != null && !forms.Any()))
                {
                    DebugLog.WriteLine("FORM | NO RECODRS... SO GO FOR NEXT API CALL...");
                    return;
                }
                DebugLog.WriteLine("FORM | TOTAL COUNT | " + forms.Count().ToString());
                List<long> rwVersions = new List<long>();
                // Local forms are read once before the loop, and each incoming form is matched
                // against this snapshot by Id.
                var formsList = await _formRepository.AllAsync();

                foreach (var form in forms)
                {
                    // Each form has its own try block, so one failing form is logged and the rest
                    // are still processed.
                    try
                    {
                        // ServerId copies the server Id, and Name and Description are trimmed,
                        // with null kept as null.
                        var formModel = new Form
                        {
                            Id = form.Id,
                            Description = form.Description?.Trim(),
                            IsActive = form.IsActive,
                            
                            Name = form.Name?.Trim(),
                            ServerId = form.Id,
                            ReferenceEnabled = form.ReferenceEnabled,
                            IsRoutable = form.IsRoutable,
                            Routable = form.Routable,
                            Token = form.Token,
                            AllowDeletion = form.AllowDeletion,
                            HideFormReference = form.HideFormReference,
                            RwVersion = form.RwVersion
                        };

                        var item = formsList.Find(x => x.Id == formModel.Id);
                        if (item != null)
                        {
                            //update the record in case row version not matched
                            if (item.RwVersion != null && formModel.RwVersion != null)
                            {
                                // The two versions are compared as longs from their first eight
                                // bytes. An equal pair skips the write, and a null on either side
                                // skips it too, leaving the stored row untouched.
                                var rowVersionLong = BitConverter.ToInt64(formModel.RwVersion, 0);
                                var itemRowVersionLong = BitConverter.ToInt64(item.RwVersion, 0);
                                if (rowVersionLong != itemRowVersionLong)
                                {
                                    await _formRepository.UpdateAsync(formModel);
                                }
                            }
                        }
                        else
                        {
                            // A form with no local match is inserted with its Id equal to the
                            // server Id.
                            await _formRepository.InsertAsync(formModel);
                        }

                        // Versions are collected in server order, including forms that were not
                        // written because their version already matched.
                        if (isSupportDifferentialSync && formModel.RwVersion != null)
                        {
                            var rowVersionLong = BitConverter.ToInt64(formModel.RwVersion, 0);
                            rwVersions.Add(rowVersionLong);
                        }

                        //check for form categories... and other form attributes...
                        if (isSupportDifferentialSync && form.FormCategories != null && form.FormCategories.Count > 0
                            && formModel.IsActive)
                        {
                            //remove all and re-insert according in to IsActive field of individual category...
                            await InsertOrUpdateFormFormCategories(form, form.FormCategories);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure skips the rest of that form's steps. If it happens after the
                        // version was added, that version still counts toward the saved last
                        // version.
                        DebugLog.WriteLine(ex.Message);
                    }
                }

                if (isSupportDifferentialSync)
                {
                    // calculate the last row version for post row version table update... if no record found for row version just do nothing...
                    long lastRwVersion = 0;
                    if (rwVersions.Count > 0)
                    {
                        // This is the version of the last form in the batch, not the largest. For
                        // example, versions arriving as 530 then 510 save 510.
                        lastRwVersion = rwVersions.Last();
                        DebugLog.WriteLine("FORM | Last Row Version | : " + lastRwVersion.ToString());
                    }
                    // When no versions were collected, lastRwVersion stays 0 and the stored
                    // version is left unchanged.
                    if (lastRwVersion != 0)
                    {
                        await _rowVersionsRepository.AddOrUpdateRowVersion("Form", lastRwVersion);
                    }
                    rwVersions.Clear();
                    rwVersions = null;

                    // Rounds continue only while repeatCall holds and a nonzero version was saved.
                    // The recursive call runs inside this try block, so its errors are logged here
                    // too.
                    if (repeatCall && lastRwVersion != 0)
                    {
                        //repeat api call again using last row version... 
                        await SyncFormsByRowVersions(lastRwVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Deletes local forms whose IsActive is false, one row at a time. An exception is logged
        /// and stops the remaining deletions.
        /// </summary>
        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                var items = await _formRepository.FindAsync(x => x.IsActive == false);
                if (items != null && items.Count > 0)
                {
                    foreach (var item in items)
                    {
                        await _formRepository.DeleteAsync(item);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Replaces one form's category links. All its existing FormFormCategory rows are deleted,
        /// the table is re-read, and one link is written per active category in the list, so
        /// inactive categories end up unlinked. A null form or list makes the first log line throw,
        /// and that error is logged.
        /// </summary>
        public async Task InsertOrUpdateFormFormCategories(Form form, List<FormCategory> categories)
        {
            try
            {
                DebugLog.WriteLine("Form | " + form.Id.ToString() + " and their total FormCategories | " + categories.Count.ToString());
                var formFormCategoryList = await _formFormCategoryRepository.AllAsync();
                var data = formFormCategoryList.Where(x => x.FormId == form.Id);
                if (data != null && data.Any())
                {
                    foreach (var item in data)
                    {
                        DebugLog.WriteLine("Delete FormCategories of FormId | " + form.Id.ToString());
                        await _formFormCategoryRepository.DeleteAsync(item);
                    }

                    // Re-reading after the deletes keeps the lookup below from matching rows that
                    // were just removed.
                    formFormCategoryList = await _formFormCategoryRepository.AllAsync();
                }

                var activecategories = categories.Where(x => x.IsActive == true);
                foreach (var formCategory in activecategories)
                {
                    try
                    {
                        var formFormCategoryModel = new FormFormCategory
                        {
                            CategoryId = formCategory.Id,
                            FormId = form.Id
                        };

                        // A matching link is updated, otherwise a new one is inserted. A failure
                        // on one category is logged and the loop moves on.
                        var item = formFormCategoryList.Find(x => ((x.CategoryId == formFormCategoryModel.CategoryId) && (x.FormId == formFormCategoryModel.FormId)) 
                                    || x.Id == formFormCategoryModel.Id);

                        //update or insert the data
                        if (item != null)
                        {
                            await _formFormCategoryRepository.UpdateAsync(formFormCategoryModel);
                        }
                        else
                        {
                            await _formFormCategoryRepository.InsertAsync(formFormCategoryModel);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Upserts each category by Id, links each one to the given form, and saves the last
        /// category version under "FormCategory". Unlike the form sync, inactive categories are
        /// stored and linked too. A category that already exists locally is rewritten without
        /// comparing versions.
        /// </summary>
        public async Task InsertOrUpdateFormCategory(Form form, List<FormCategory> categories)
        {
            try
            {
                List<long> rwVersions = new List<long>();
                var formCategoryList = await _formCategoryRepository.AllAsync();
                // check and insert only for non existing form categories...
                //use Add or update methodology...
                foreach (var formCategory in categories)
                {
                    try
                    {
                        var formCategoryModel = new FormCategory
                        {
                            Id = formCategory.Id,
                            AllowDuplication = formCategory.AllowDuplication,
                            AllowIssues = formCategory.AllowIssues,
                            IsActive = formCategory.IsActive,
                            Name = formCategory.Name,
                            SortOrder = formCategory.SortOrder,                            
                            ServerId = formCategory.Id,                            
                            Token = formCategory.Token,
                            RwVersion = formCategory.RwVersion
                        };
                        // Categories are matched by Id, so a changed category is updated in place.
                        var item = formCategoryList.Find(x => x.Id == formCategoryModel.Id);
                        
                        //update or insert the data
                        if (item != null)
                        {
                            await _formCategoryRepository.UpdateAsync(formCategoryModel);
                        }
                        else
                        {
                            await _formCategoryRepository.InsertAsync(formCategoryModel);
                        }

                        // As with forms, versions are kept in input order, and the last one
                        // collected becomes the saved version.
                        if (formCategoryModel.RwVersion != null)
                        {
                            var rowVersionLong = BitConverter.ToInt64(formCategoryModel.RwVersion, 0);
                            DebugLog.WriteLine("FormCategory | ROW VERSION : " + rowVersionLong.ToString());
                            rwVersions.Add(rowVersionLong);
                        }

                        //do form form category insertion/updation...
                        await InsertOrUpdateFormFormCategory(form, formCategory);
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                    }
                }

                long lastRwVersion = 0;
                if (rwVersions.Count > 0)
                {
                    lastRwVersion = rwVersions.Last();
                    DebugLog.WriteLine("FormCategory | Last Row Version | : " + lastRwVersion.ToString());
                }
                DebugLog.WriteLine("FormCategory count : " + categories.Count().ToString());
                if (lastRwVersion != 0)
                {
                    await _rowVersionsRepository.AddOrUpdateRowVersion("FormCategory", lastRwVersion);
                }
                rwVersions.Clear();
                rwVersions = null;
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Links one category to one form and reads the whole link table on every call. An existing
        /// form and category pair is updated, otherwise a new row is inserted.
        /// </summary>
        public async Task InsertOrUpdateFormFormCategory(Form form, FormCategory category)
        {
            try
            {
                var formFormCategoryList = await _formFormCategoryRepository.AllAsync();

                try
                {
                    var formFormCategoryModel = new FormFormCategory
                    {
                        CategoryId = category.Id,
                        FormId = form.Id
                    };

                    var item = formFormCategoryList.Find(x => x.CategoryId == formFormCategoryModel.CategoryId && x.FormId == formFormCategoryModel.FormId);

                    //update or insert the data
                    if (item != null)
                    {
                        await _formFormCategoryRepository.UpdateAsync(formFormCategoryModel);
                    }
                    else
                    {
                        await _formFormCategoryRepository.InsertAsync(formFormCategoryModel);
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.WriteLine(ex.Message);
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
