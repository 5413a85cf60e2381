/*
 * Stores inventory header detail rows and can fill that table with generated test rows.
 * InsertDummyData resolves the header repository from the app's Autofac container at call time,
 * reads every stored header and inserts ItemCount random detail rows under each one. Headers must
 * therefore already exist, for example from InvMobileHeaderRepository.InsertDummyData, or the
 * method adds nothing.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using SQLite;

namespace BelraRo.Core.Repositories
{
    public class InvMobileHeaderDetailsRepository : BaseRepository<InvMobile_HeaderDetails>, IInvMobileHeaderDetailsRepository
    {
        public InvMobileHeaderDetailsRepository(IAppDatabase context) : base(context)
        {
        }

        public async Task InsertDummyData()
        {
            // With no container built yet the method returns without inserting anything.
            if (AppContextHelper.AppContainer == null)
                return;

            // The header repository is resolved at call time rather than injected through the
            // constructor.
            var inventories = await AppContextHelper.AppContainer.Resolve<IInvMobileHeaderRepository>().AllAsync();
            for (var i = 0; i < inventories.Count; i++)
            {
                var inventoryCountSheet = inventories[i];
                // Null entries in the list are skipped.
                if (inventoryCountSheet == null)
                    continue;

                // The header's ItemCount sets how many rows it gets: ItemCount 4 yields four
                // detail rows, ItemCount 0 yields none.
                for (var j = 0; j < inventoryCountSheet.ItemCount; j++)
                {
                    // Each row is tried on its own, so one failed insert is logged and the loop
                    // moves on to the next row.
                    try
                    {
                        // Each row gets a fresh GUID as its id and is linked to its header by
                        // InvMobileHeaderId; the other foreign ids are fixed at 1 while
                        // quantities, barcode, names and comments are random.
                        var item = new InvMobile_HeaderDetails
                        {
                            InvMobileHeaderId = inventoryCountSheet.InvMobileHeaderId,
                            InvMobileHeaderDetailsId = Guid.NewGuid().ToString(),
                            InvItemId = 1,
                            InvItemUomId = 1,
                            InvLocationAreaId = 1,
                            InvMobileHeaderDetailsStatusId = 1,
                            InvReferenceId = 1,
                            ItemNumber = $"#{Utils.GetRandomString(5)}",
                            ItemName = $"Product {Utils.GetRandomString(5)}",
                            Barcode = Utils.GetRandomNumber(1000, 9999).ToString(),
                            QtyOnHand = Utils.GetRandomNumber(0, 100),
                            QtyRequested = Utils.GetRandomNumber(0, 50),
                            QtyCount = Utils.GetRandomNumber(0, 100),
                            QtyConfirmed = Utils.GetRandomNumber(0, 75),
                            Comments = Utils.GetLoremIpsum(20, 25, 3, 4, 1),
                            UnitCost = Utils.GetRandomNumber(0, 25),
                            TaxAmount = Utils.GetRandomNumber(0, 10),
                            Amount = Utils.GetRandomNumber(0, 1000),
                            IsActive = true,
                            DateCreated = DateTime.Now,
                            AuditDate = DateTime.Now,
                            AuditPersonnelKey = string.Empty,
                            Uom = "Unit",
                            Area = Utils.GetRandomString(10),
                            Status = InventoryCountSheetStatus.New.ToString()
                        };
                        await InsertAsync(item);
                    }
                    catch (Exception ex)
                    {
                        // Only the message is logged and the exception is not rethrown, so the
                        // caller sees no failure.
                        DebugLog.WriteLine(ex.Message);
                    }
                }
            }
        }
    }
}
