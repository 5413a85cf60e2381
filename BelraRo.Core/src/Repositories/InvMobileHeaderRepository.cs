/*
 * Stores inventory headers and can seed seven generated count-sheet headers for testing. Each
 * header gets a random ItemCount, which InvMobileHeaderDetailsRepository.InsertDummyData later
 * reads to decide how many detail rows to create, so this seeding must run first.
 */
using System;
using System.Threading.Tasks;
using BelraRo.Core.Enums;
using BelraRo.Core.Helpers;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Models;
using SQLite;

namespace BelraRo.Core.Repositories
{
    public class InvMobileHeaderRepository : BaseRepository<InvMobile_Header>, IInvMobileHeaderRepository
    {
        public InvMobileHeaderRepository(IAppDatabase context) : base(context)
        {
        }

        public async Task InsertDummyData()
        {
            // i runs from 1 to 7 and appears in each Name, such as "Item 3 " followed by three
            // random characters.
            for (var i = 1; i <= 7; i++)
            {
                try
                {
                    // Becomes ItemCount, the number of detail rows the details seeder generates
                    // for this header.
                    var inventoryCount = Utils.GetRandomNumber(0, 10);
                    var loremIpsum = Utils.GetLoremIpsum(25, 40, 5, 7, 1);
                    // One GUID is reused as creator, current user and audit key, separate from the
                    // header's own new GUID id.
                    var guid = Guid.NewGuid().ToString();

                    // Type is CountSheet and status New; dates are in UTC, while the details
                    // seeder uses local time.
                    var item = new InvMobile_Header
                    {
                        InvMobileHeaderId = Guid.NewGuid().ToString(),
                        UserIdCreated = guid,
                        UserIdAssignedTo = string.Empty,
                        UserIdCurrentUser = guid,
                        UserIdRequester = string.Empty,
                        InvMobileHeaderTypeStatusId = 0,
                        InvMobileHeaderTypeId = (int)HeaderType.CountSheet,
                        InvLocationId = 0,
                        InvReferenceId = 0,
                        Name = $"Item {i} {Utils.GetRandomString(3)}",
                        ItemCount = inventoryCount,
                        Comments = loremIpsum,
                        RejectionComments = string.Empty,
                        IsActive = true,
                        AuditDate = DateTime.UtcNow,
                        AuditPersonnelKey = guid,
                        DateCreated = DateTime.UtcNow,
                        DateSubmitted = null,
                        DateProcessed = null,
                        ProcessInd = false,
                        Location = $"#{Utils.GetRandomString(6)}",
                        Status = InventoryCountSheetStatus.New.ToString()
                    };
                    await InsertAsync(item);
                }
                catch (Exception ex)
                {
                    // A failed insert is logged and the loop continues, so fewer than seven
                    // headers may be stored.
                    DebugLog.WriteLine(ex.Message);
                }
            }
        }
    }
}
