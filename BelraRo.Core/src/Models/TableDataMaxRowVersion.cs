/*
 * The server-reported maximum row version for each table, as raw bytes read by AppSyncHelper.
 */
namespace BelraRo.Core.Models
{
    public class TableDataMaxRowVersion
    {
        public string TableName { get; set; }

        public byte[] MaxRwVersion { get; set; }
    }
}
