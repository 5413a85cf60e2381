/*
 * Pulls each local user's form assignments from the server and merges them into the local
 * user-form table, matching rows by the server record id. Users must already have been synced into
 * the system-user repository; if there are none, the method only logs and stops. A server record
 * with no local row becomes a new active row. A record that already has a local row copies the
 * server's IsActive flag onto it.
 */
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using System;
using System.Linq;

namespace BelraRo.Core.Services
{
    public class SystemUserFormService : ServiceBase, ISystemUserFormService
    {
        private readonly IUserFormService _userFormService;
        private readonly ISystemUserRepository _systemUserRepository;
        private readonly IUserFormRepository _userFormRepository;

        public SystemUserFormService(IAppRepositoryManager appRepositoryManager,
            ISystemUserRepository systemUserRepository,
            IUserFormRepository userFormRepository,
            IUserFormService userFormService) : base(appRepositoryManager)
        {
            _systemUserRepository = systemUserRepository;
            _userFormRepository = userFormRepository;
            _userFormService = userFormService;
        }

        /// <summary>
        /// This is async void, so any failure cannot be awaited or caught by the caller; when there
        /// are no users it logs and returns.
        /// </summary>
        public async void SyncSystemUserFormsFromMothership()
        {
            var systemUsers = await _systemUserRepository.AllAsync().ConfigureAwait(false);
            if (!systemUsers.Any())
            {
                DebugLog.WriteLine("There are no users. Need to sync users first!");
                return;
            }

            // Users are handled one after another with one server request each, so the run time
            // grows with the number of users.
            foreach (var systemUser in systemUsers)
            {
                var forms = await _userFormService.GetUserFormsFromServer(systemUser.UserName).ConfigureAwait(false);
                foreach (var userForm in forms)
                {
                    // ServerId links a local row to its server record, and this lookup decides
                    // between insert and update.
                    var localUserForms = await _userFormRepository
                        .FirstOrDefaultAsync(a => a.ServerId == userForm.Id).ConfigureAwait(false);
                    if (localUserForms == null)
                    {
                        // Only the insert is guarded: its exception is logged and the loop moves
                        // on to the next form.
                        try
                        {
                            // A new row always starts active, whatever the server's IsActive value
                            // is; the server flag is copied only on a later sync, once the row
                            // exists.
                            var formModel = new UserForm()
                            {
                                FormId = userForm.FormId,
                                UserId = userForm.UserId,
                                IsActive = true,
                                ServerId = userForm.Id
                            };
                            await _userFormRepository.InsertAsync(formModel).ConfigureAwait(false);
                            continue;
                        }
                        catch (Exception e)
                        {
                            DebugLog.WriteLine(e.Message);
                            continue;
                        }
                    }

                    // Re-reads the existing row by ServerId to update its active flag. An
                    // exception here is not caught and ends the whole async void run.
                    var localForm = await _userFormRepository
                        .FirstOrDefaultAsync(a => a.ServerId == userForm.Id).ConfigureAwait(false);
                    localForm.IsActive = userForm.IsActive;
                    await _userFormRepository.UpdateAsync(localForm).ConfigureAwait(false);
                }
            }
        }
    }
}
