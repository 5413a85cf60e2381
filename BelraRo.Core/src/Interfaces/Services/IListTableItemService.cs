/*
 * Declares asynchronous syncs of list table items: all of them, by row version, or for one list
 * table server id.
 */
using System.Threading.Tasks;

namespace BelraRo.Core.Interfaces.Services
{
    public interface IListTableItemService
    {
        Task SyncListTableItems();

        Task SyncTableListItemsByRowVersion(long rowVersion = 0);

        Task SyncListTableItemsFromMotherShipByListTableServerId(int id);
    }
}
