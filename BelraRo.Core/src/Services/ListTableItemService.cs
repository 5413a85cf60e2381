/*
 * Copies list table items from the server API into the local repositories by two routes.
 * SyncListTableItems walks every stored list table and, for each, fetches its items and inserts
 * those whose value is not yet stored for that table. SyncTableListItemsByRowVersion instead
 * fetches items changed after a saved row-version marker, inserts or updates them, saves the last
 * version it recorded under the name "ListTableItem", and may call itself again. The two instance
 * fields carry state between those repeated calls.
 */
using System;
using System.Threading.Tasks;
using BelraRo.Core.Interfaces;
using BelraRo.Core.Interfaces.Api;
using BelraRo.Core.Interfaces.Repository;
using BelraRo.Core.Interfaces.Services;
using BelraRo.Core.Models;
using SQLite;
using System.Linq;
using System.Collections.Generic;

namespace BelraRo.Core.Services
{
    public class ListTableItemService : ServiceBase, IListTableItemService
    {
        private readonly IListTableItemApi _listTableItemApi;
        private readonly IRowVersionsRepository _rowVersionsRepository;
        private readonly IListTableItemRepository _listTableItemRepository;
        private readonly IListTableRepository _listTableRepository;

        /// <summary>
        /// The marker the current row-version fetch starts from. It is set at the top of each call
        /// and compared with the newly saved marker to decide whether to call again.
        /// </summary>
        private long _rowVersion;
        /// <summary>
        /// Not reset at the start of a call. It is cleared only when the fetch returns exactly one
        /// item at the current marker, and set when it returns more than one. Any other result
        /// keeps the value from an earlier call.
        /// </summary>
        private bool repeatCall;

        public ListTableItemService(
            IAppRepositoryManager appRepositoryManager,
            IRowVersionsRepository rowVersionsRepository,
            IListTableItemRepository listTableItemRepository,
            IListTableRepository listTableRepository,
            IListTableItemApi listTableItemApi) : base(appRepositoryManager)
        {
            _rowVersionsRepository = rowVersionsRepository;
            _listTableItemRepository = listTableItemRepository;
            _listTableRepository = listTableRepository;
            _listTableItemApi = listTableItemApi;
        }

        public async Task SyncListTableItems()
        {
            // Each table's items are rebuilt from scratch by the per-table sync below, once its
            // fetch has returned items.
            List<ListTable> tables = await this._listTableRepository.AllAsync();
            // Tables are synced one after another, each awaited. Nothing here catches errors, so a
            // throw from one table's sync stops the loop.
            foreach (var table in tables)
            {
                await SyncListTableItemsFromMotherShipByListTableServerId(table.ServerId);
            }
        }

        public async Task SyncTableListItemsByRowVersion(long rowVersion = 0)
        {
            try
            {
                // The parameter is only tested against zero. A nonzero value makes the fetch start
                // from the stored LastRwVersion, not from the value passed. Zero, or no stored
                // record, starts from zero, which means a full reload.
                var localTableRecord = await _rowVersionsRepository.FirstOrDefaultAsync(
                    x => x.TableName.Equals("ListTableItem"));

                ////get all records after row version
                if (localTableRecord != null && rowVersion != 0)
                {
                    _rowVersion = localTableRecord.LastRwVersion;
                }
                else
                { _rowVersion = 0; }

                DebugLog.WriteLine("ListTableItem | ROW VERSION | FOR API CALL | " + _rowVersion);

                var ListTableItems = await _listTableItemApi.GetListTableItemsByRowVersion(_rowVersion);
                // Example: with marker 500 and one returned item at version 500, nothing is new
                // and repeatCall is cleared. One item at another version leaves repeatCall as it
                // was.
                if (ListTableItems != null && ListTableItems.Count() == 1)
                {
                    byte[] rowVer = ListTableItems.FirstOrDefault().RwVersion;
                    if(rowVer != null)
                    { 
                        // BitConverter reads the first eight bytes in the machine's byte order. A
                        // shorter array throws, which the outer handler catches, ending the call.
                        long apiRowVersion = BitConverter.ToInt64(rowVer, 0);
                        if (apiRowVersion == _rowVersion)
                        {
                            repeatCall = false;
                        }
                    }
                }
                else if (ListTableItems != null && ListTableItems.Count() > 1)
                {
                    // More than one item marks this run for another call at the end, provided the
                    // saved marker moves.
                    repeatCall = true;
                }

                List<long> rwVersions = new List<long>();

                if (_rowVersion == 0 && ListTableItems != null && ListTableItems.Count > 0)
                {
                    // A fetch from zero that returns items wipes every local item before they are
                    // saved again. A null or empty result at zero keeps the existing rows.
                    await _listTableItemRepository.DeleteAllAsync();
                }

                if (ListTableItems == null || (ListTableItems != null && !ListTableItems.Any()))
                {
                    DebugLog.WriteLine("ListTableItems | NO RECORDS... SO GO FOR NEXT API CALL...");
                    // Returning here skips saving the marker, so the next call starts from the
                    // same place.
                    return;
                }
                DebugLog.WriteLine("ListTableItems | TOTAL COUNT | " + ListTableItems.Count().ToString());

                //get all ListTableItems from localDB
                List<ListTableItem> ListTableItemsList = await _listTableItemRepository.AllAsync();

                //loop thro ListTableItems from API
                if (ListTableItems != null && ListTableItems.Any())
                {
                    bool rowFailed = false;
                    foreach (var listTableItem in ListTableItems)
                    {
                        try
                        {
                            var ListTableItemModel = new ListTableItem()
                            {
                                ListTableId = listTableItem.ListTableId,
                                ServerId = listTableItem.Id,
                                Value = listTableItem.Value,
                                SortOrder = listTableItem.SortOrder,
                                RwVersion = listTableItem.RwVersion
                            };

                            //matching records by rowVersion
                            var existingRecord = ListTableItemsList.Find(x => (x.RwVersion != null && ListTableItemModel.RwVersion != null)
                            && BitConverter.ToInt64(x.RwVersion, 0) == BitConverter.ToInt64(listTableItem.RwVersion, 0) || x.ServerId == listTableItem.Id);
                            //if already exisits, Get RwVersion, Compare between existing vs coming from Serve
                            //if exisitng is lt comming from Server, then update the record in local DB
                            if (existingRecord != null)
                            {
                                // Because && binds tighter than ||, the match above means either
                                // equal versions (both present) or the same ServerId. Only a
                                // differing version causes an update, with the local Id copied so
                                // that row is overwritten. A match where either version is missing
                                // is left unchanged.
                                if (existingRecord.RwVersion != null && ListTableItemModel.RwVersion != null)
                                {
                                    if (BitConverter.ToInt64(ListTableItemModel.RwVersion, 0) != BitConverter.ToInt64(existingRecord.RwVersion, 0))
                                    {
                                        ListTableItemModel.Id = existingRecord.Id;
                                        await _listTableItemRepository.UpdateAsync(ListTableItemModel);
                                    }
                                }
                            }
                            else
                            {
                                // No local row shares the version or ServerId, so the item is
                                // added as new.
                                await _listTableItemRepository.InsertAsync(ListTableItemModel);
                            }

                            if (ListTableItemModel.RwVersion != null && !rowFailed)
                            {
                                // Only items with a version, saved after no failed item, add to
                                // the list, so the stored marker stays before a failed item.
                                long rwVersion = BitConverter.ToInt64(ListTableItemModel.RwVersion, 0);
                                rwVersions.Add(rwVersion);
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLog.WriteLine(ex.Message);
                            // The loop carries on and still saves the items that follow, but this
                            // flag keeps their versions out of the list checked above.
                            rowFailed = true;
                        }
                    }
                }

                long lastRwVersion = 0;
                // Last() gives the version of the last recorded item in API order, not the
                // largest. With 501, 502 and 503 recorded in that order, the marker becomes 503.
                if (rwVersions.Count > 0)
                {
                    //get the last rowversion from the list
                    //update it in RowVersions Table for future purpose
                    lastRwVersion = rwVersions.Last();

                    DebugLog.WriteLine("ListTableItem | Last Row Version | : " + lastRwVersion);
                }

                if (lastRwVersion != 0)
                {
                    // The marker is saved only when at least one item's version was recorded.
                    await _rowVersionsRepository.AddOrUpdateRowVersion(
                        "ListTableItem", lastRwVersion);
                }

                rwVersions.Clear();
                rwVersions = null;
                // Another call runs only if this pass asked for one and the marker moved. It
                // passes a nonzero value, so it starts from the stored record.
                if (repeatCall && lastRwVersion != 0 && lastRwVersion != _rowVersion)
                {
                    await SyncTableListItemsByRowVersion(lastRwVersion);
                }
            }
            catch(Exception ex)
            {
                // Any failure outside the item loop is logged and swallowed, so callers see a
                // completed task either way.
                DebugLog.WriteLine(ex.Message);
            }
        }
       

        //list of items for selected ListTable Server Id
        public async Task SyncListTableItemsFromMotherShipByListTableServerId(int id)
        {
            // The V2 endpoint is tried first; the other endpoint is used only when its result
            // looks empty of ids.
            var ListTableItemEntities = await _listTableItemApi.GetAllListTableItemsByIdV2(id);
            if (ListTableItemEntities.Count > 0)
            {
                // A failed fetch comes back empty, so the stored items are cleared only here.
                foreach (var storedItem in await _listTableItemRepository.FindAllAsync(a => a.ListTableId == id))
                    await _listTableItemRepository.DeleteAsync(storedItem);
                // If every fetched item has Id 0, the items are fetched again through the other
                // endpoint and that result replaces the list. This happens after the stored items
                // were deleted.
                var item = ListTableItemEntities.All(a => a.Id == 0);
                if (item)
                {
                    ListTableItemEntities = await _listTableItemApi.GetAllListTableItemsById(id);
                }
            }

            // With no items fetched this loop does nothing, so the table's stored items stay.
            foreach (var listTableEntity in ListTableItemEntities)
            {
                // The local table is looked up by server id once per item. Its local Id, not the
                // server id, is what new items store as ListTableId. Items are skipped when no
                // such table exists.
                var localListTableRecord = await _listTableRepository.FirstOrDefaultAsync(a => a.ServerId == id);
                if (localListTableRecord != null)
                {
                    var listTableItems = await _listTableItemRepository.AllAsync();
                    var existingRecord = await _listTableItemRepository.FirstOrDefaultAsync(
                        a => a.Value == listTableEntity.Value && a.ListTableId == localListTableRecord.Id);
                    // Matching is by Value within the local table, and existing rows are never
                    // updated here. Example: fetched values A, B, A with neither stored inserts A
                    // and B once each.
                    if (existingRecord == null)
                    {
                        await _listTableItemRepository.InsertAsync(new ListTableItem()
                        {
                            ListTableId = localListTableRecord.Id,//Local DB ListTable Reference Id
                            ServerId = listTableEntity.Id, //MS Sql Id
                            Value = listTableEntity.Value,
                            SortOrder = listTableEntity.SortOrder,
                            RwVersion = listTableEntity.RwVersion
                        });
                    }
                }
            }
        }
    }
}
