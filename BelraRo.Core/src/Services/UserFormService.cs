/*
 * Keeps local user-to-form links in step with the server and serves them to the app. GetUserForms
 * joins the active local rows for the user saved in preferences with the forms from the form
 * service. SyncAllUserForms clears the table and rebuilds it with one API call per local user,
 * turning server form ids into local form ids. SyncUserFormsByRowVersions pulls only rows newer
 * than a cursor stored under the table name "UserForm", saves each one, moves the cursor forward
 * and calls itself again while the server keeps returning batches. The recursive calls share the
 * _rowVersion and repeatCall fields.
 */
using BelraRo.Core.Enums;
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
    public class UserFormService : ServiceBase, IUserFormService
    {
        private readonly IUserFormApi _userFormApi;
        private readonly ISettingService _settingService;
        private readonly IFormService _formService;
        private readonly IUserFormRepository _userFormRepository;
        private readonly ISystemUserRepository _systemUserRepository;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly IFormRepository _formRepository;
        /// <summary>
        /// Set to true when a batch has more than one row. Set back to false only when a single
        /// returned row carries exactly the cursor version. Because it is an instance field, any
        /// other result leaves the value from the previous call in place.
        /// </summary>
        private bool repeatCall = false;
        /// <summary>
        /// Reloaded from the stored row-version record at the start of every sync call, or set to 0
        /// when there is none. The method's rowVersion argument is never read.
        /// </summary>
        private long _rowVersion = 0;

        public UserFormService(IAppRepositoryManager appRepositoryManager,
            IUserFormRepository userFormRepository,
            ISystemUserRepository systemUserRepository,
            IRowVersionsRepository rowVersionsRepository,
            IFormRepository formRepository,
            ISettingService settingService,
            IFormService formService,
            IUserFormApi userFormApi) : base(appRepositoryManager)
        {
            _settingService = settingService;
            _userFormApi = userFormApi;
            _userFormRepository = userFormRepository;
            _systemUserRepository = systemUserRepository;
            _rowVersionsRepository = rowVersionsRepository;
            _formRepository = formRepository;
            _formService = formService;
        }

        public async Task<IEnumerable<UserForm>> GetUserFormsFromLocal()
        {
            // Returns the active rows of every user, not only the signed-in one.
            var userForms = await _userFormRepository.FindAsync(a => a.IsActive);
            return userForms;
        }

        public async Task<IEnumerable<UserFormViewModel>> GetUserForms()
        {
            var userName = _settingService.GetPreferences(AppPreferences.Username);
            if (userName != null)
            {
                // Both sides are lowered, so a saved "Alice" matches a stored "alice".
                var user = await _systemUserRepository.FirstOrDefaultAsync(a => a.UserName.ToLower() == userName.ToLower());
                if (user != null)
                {
                    var userForms = await _userFormRepository.FindAsync(a => a.IsActive && a.UserId == user.UserId);
                    var forms = await _formService.GetForms();
                    List<UserFormViewModel> userFormModels = new List<UserFormViewModel>();
                    foreach (var userForm in userForms)
                    {
                        // UserForm.FormId is compared with the local form Id, which is the id
                        // SyncAllUserForms writes. A link whose form is not found is left out of
                        // the result.
                        var form = forms.FirstOrDefault(a => a.Id == userForm.FormId);
                        if (form != null)
                        {
                            var userFormViewModel = new UserFormViewModel()
                            {
                                Form = form,
                                UserForm = userForm,
                            };
                            userFormModels.Add(userFormViewModel);
                        }
                    }
                    return userFormModels;
                }
            }
            // Returned when no user name is saved or no local user matches it.
            return new List<UserFormViewModel>();
        }

        public async Task<IEnumerable<UserForm>> GetUserFormsFromServer(string userName)
        {
            var userForms = await _userFormApi.GetUserForms(userName);
            return userForms;
        }

        public async Task SyncAllUserForms()
        {
            try
            {
                // The table is emptied before any server call. If an exception ends the sync
                // later, only the rows inserted up to that point remain.
                await _userFormRepository.DeleteAllAsync();
                var users = await _systemUserRepository.AllAsync();
                var forms = await _formRepository.AllAsync();

                foreach (var user in users)
                {
                    var userName = user.UserName;
                    if (!string.IsNullOrEmpty(userName))
                    {
                        var userForms = await _userFormApi.GetUserForms(userName);
                        foreach (var userForm in userForms)
                        {
                            // A failing row is logged and skipped, and the loop moves on. A
                            // failure outside this block, such as the API call for a user, ends
                            // the whole sync through the outer catch.
                            try
                            {
                                // The server gives the server form id. For example, FormId 42
                                // finds the local form with ServerId 42 and Id 7, and 7 is stored
                                // as FormId.
                                var form = forms.FirstOrDefault(a => a.ServerId == userForm.FormId);
                                if (form != null)
                                {
                                    var userFormModel = new UserForm
                                    {
                                        Id = userForm.Id,
                                        FormId = form.Id,
                                        EmailAddresses = userForm.EmailAddresses,
                                        IsActive = userForm.IsActive,
                                        UserId = userForm.UserId,
                                        ServerId = userForm.Id,
                                    };
                                    await _userFormRepository.InsertAsync(userFormModel);
                                }
                            } catch (Exception e)
                            {
                                DebugLog.WriteLine(e.Message);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        public async Task SyncUserFormsByRowVersions(long rowVersion = 0L)
        {
            try
            {
                var rowVersionModel = await _rowVersionsRepository.FirstOrDefaultAsync(x => x.TableName.Equals("UserForm"));
                if (rowVersionModel != null)
                    _rowVersion = rowVersionModel.LastRwVersion;
                else _rowVersion = 0;

                DebugLog.WriteLine("UserForm | ROW VERSION | FOR API CALL | " + _rowVersion.ToString());
                var userFormsList = await _userFormApi.GetUserFormsByRowVersions(_rowVersion);
                // With exactly one row whose version equals the cursor, the server only echoed the
                // row at the cursor. For example, cursor 500 and a single row at 500 clears
                // repeatCall, so no further call is made.
                if (userFormsList != null && userFormsList.Count() == 1)
                {
                    var rwVersion = userFormsList.FirstOrDefault().RwVersion;
                    if (rwVersion != null && BitConverter.ToInt64(rwVersion, 0) == _rowVersion)
                    {
                        repeatCall = false;
                    }
                }
                else if (userFormsList != null && userFormsList.Count() > 1)
                {
                    repeatCall = true;
                }
                List<long> rwVersions = new List<long>();
                // A cursor of 0 means no sync state is stored, so a non-empty result replaces the
                // whole table.
                if (_rowVersion == 0 && userFormsList != null && userFormsList.Count() > 0)
                {
                    await _userFormRepository.DeleteAllAsync();
                }
                // On a null or empty result the method returns before the cursor is written, so
                // the stored cursor stays as it was.
                if (userFormsList == null || (userFormsList != null && !userFormsList.Any()))
                {
                    DebugLog.WriteLine("UserForm | NO RECORDS... SO GO FOR NEXT API CALL...");
                    return;
                }

                DebugLog.WriteLine("UserForm | TOTAL COUNT | " + userFormsList.Count().ToString());
                // All local rows are read once. Each incoming row is matched against this snapshot
                // by Id.
                var userFormData = await _userFormRepository.AllAsync();
                bool rowFailed = false;
                foreach (var item in userFormsList)
                {
                    try
                    {
                        // Here FormId is copied from the server row as is, with no translation to
                        // a local form id.
                        var userFormModel = new UserForm
                        {
                            Id = item.Id,
                            FormId = item.FormId,
                            EmailAddresses = item.EmailAddresses,
                            IsActive = item.IsActive,
                            IsRoutable = item.IsRoutable,
                            UserId = item.UserId,
                            ServerId = item.Id,
                            RwVersion = item.RwVersion
                        };
                        var existingUserFormModel = userFormData.Find(x => x.Id == userFormModel.Id);
                        if (existingUserFormModel != null)
                        {
                            // A row is updated only when both versions exist and differ. If either
                            // version is null, the existing local row stays as it is.
                            if (existingUserFormModel.RwVersion != null && userFormModel.RwVersion != null)
                            {
                                // BitConverter reads the first 8 bytes of the version in the
                                // machine's byte order.
                                var currentUserFormRwVersion = BitConverter.ToInt64(userFormModel.RwVersion, 0);
                                var existingUserFormRwVersion = BitConverter.ToInt64(existingUserFormModel.RwVersion, 0);
                                if (currentUserFormRwVersion != existingUserFormRwVersion)
                                {
                                    await _userFormRepository.UpdateAsync(userFormModel);
                                }
                            }
                        }
                        else
                        {
                            await _userFormRepository.InsertAsync(userFormModel);
                        }
                        if (userFormModel.RwVersion != null && !rowFailed)
                        {
                            // A row adds its version only while no earlier row failed to save, so
                            // the cursor stays before a row that was not saved.
                            var version = BitConverter.ToInt64(userFormModel.RwVersion, 0);
                            rwVersions.Add(version);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLog.WriteLine(ex.Message);
                        // The row stays in the batch's loop. Every later row is still saved, but
                        // none of them adds its version.
                        rowFailed = true;
                    }
                }
                long lastRwVersion = 0;
                if (rwVersions.Count > 0)
                {
                    // The cursor becomes the version of the last row saved in server order, not
                    // the largest value in the list.
                    lastRwVersion = rwVersions.Last();
                    DebugLog.WriteLine("UserForm | Last Row Version | : " + lastRwVersion.ToString());
                }
                // A zero cursor is never stored, for example when no row had a version or the
                // first row failed.
                if (lastRwVersion != 0)
                {
                    await _rowVersionsRepository.AddOrUpdateRowVersion("UserForm", lastRwVersion);
                }
                rwVersions.Clear();
                rwVersions = null;
                // Example: cursor 100 and a batch of three rows at 101, 102 and 103 saves 103 and
                // sets repeatCall. The next call then reloads 103 from the store. It stops when no
                // version was collected or the cursor did not move.
                if (repeatCall == true && lastRwVersion != 0 && lastRwVersion != _rowVersion)
                {
                    await SyncUserFormsByRowVersions(lastRwVersion);
                }

            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        public async Task DeleteAllInActiveRecords()
        {
            try
            {
                // FindAsync's result is used here as a list with a Count, and each inactive row is
                // deleted one at a time.
                var inActiveUserForms = await _userFormRepository.FindAsync(x => x.IsActive == false);
                if (inActiveUserForms != null && inActiveUserForms.Count > 0)
                {
                    foreach (var item in inActiveUserForms)
                    {
                        await _userFormRepository.DeleteAsync(item);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }
    }
}
