using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelraRo.Core.Services
{
    public class UserFormCategoryService : ServiceBase, IUserFormCategoryService
    {
        private readonly IUserFormCategoryApi _userFormCategoryApi;
        private readonly IUserFormCategoryRepository _userFormCategoryRepository;
        private readonly IUserFormRepository _userFormRepository;
        private readonly IAppDatabase _appDatabase;
        public UserFormCategoryService(IAppRepositoryManager appRepositoryManager, IAppDatabase appDatabase, IUserFormRepository userFormRepository, IUserFormCategoryRepository userFormCategoryRepository,
            IUserFormCategoryApi userFormCategoryApi) : base(appRepositoryManager)
        {
            _userFormCategoryApi = userFormCategoryApi;
            _userFormRepository = userFormRepository;
            _userFormCategoryRepository = userFormCategoryRepository;
            _appDatabase = appDatabase;
        }

        public async Task SyncUserFormCategories()
        {
            try
            {
                // Fetch all User forms and sequentially query all matched userform categories (One to Many)
                List<UserForm> userForms = await _userFormRepository.AllAsync();
                foreach (UserForm item in userForms)
                {
                    IList<UserFormCategory> ufcList = await _userFormCategoryApi.GetAllUserFormCategoriesByUserformServerId(item.ServerId);
                    // A failed fetch comes back empty, so a form's stored categories are cleared only when some came back.
                    if (ufcList.Count > 0)
                        foreach (var storedCategory in await _userFormCategoryRepository.FindAllAsync(a => a.UserFormId == item.ServerId))
                            await _userFormCategoryRepository.DeleteAsync(storedCategory);

                    await _userFormCategoryRepository.InsertAllAsync(ufcList.Select(a => new UserFormCategory
                        { FormCategoryId = a.FormCategoryId, ServerId = a.Id, UserFormId = a.UserFormId }));
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteLine(ex.Message);
            }
        }

        //As per the client release notes, there will be one global category and global content for all existing users
        //so now not passing UFId while fetching the data
        public async Task SyncUserFormCategories_V2()
        {
            try
            {
                // Fetch All UserForm Categories
                IList<UserFormCategory> userFormCategories = await _userFormCategoryApi.GetAllUserFormCategory_V2();
                //Delete All Records before saving the categories, only when the server returned some
                if (userFormCategories.Count > 0) await _userFormCategoryRepository.DeleteAllAsync();
                DebugLog.WriteLine("Count |  UserForm Category count : " + userFormCategories?.Count);
                #region 
                //API Response which is a IList of objects needs to iterate list of objects manipulate and save into local
                // The transaction's own connection is used synchronously, so the rows are saved inside it before it commits.
                await _appDatabase.GetOrCreateConnection().RunInTransactionAsync((obj) =>
                {
                    foreach (UserFormCategory item in userFormCategories)
                    {
                        try
                        {
                            // Search for an existing UserForm category and skip it if already present
                            var existingUFC = obj.Table<UserFormCategory>().FirstOrDefault(
                                                dto => dto.FormCategoryId == item.FormCategoryId
                                                    && dto.UserFormId == item.UserFormId
                                                    && dto.ServerId == item.Id
                                        );
                            if (existingUFC == null)
                            {
                                UserFormCategory ufc = new UserFormCategory
                                {
                                    FormCategoryId = item.FormCategoryId,
                                    ServerId = item.Id,
                                    UserFormId = item.UserFormId
                                };

                                //Insert data in local DB
                                obj.Insert(ufc);
                            }
                        }
                        catch (Exception e)
                        {
                            DebugLog.WriteLine(e.Message);
                        }
                    }
                });
                #endregion
            }
            catch (Exception e)
            {
                DebugLog.WriteLine(e.Message);
            }

        }
    }
}
