/*
 * A user or group entry stored in SQLite, with flags marking user groups and public groups.
 */
using BelraRo.Core.Interfaces;
using SQLite;
using System;

namespace BelraRo.Core.Models
{
    public class SystemUser: BaseType, IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string UserName { get; set; }
        public string UserId { get; set; }
        public bool IsActive { get; set; }
        public bool IsUserGroup { get; set; }
        public bool IsPublicGroup { get; set; }
        public int GroupID { get; set; }
        public string FullName { get; set; }
        public string EmployeeCode { get; set; }
        public byte[] RwVersion { get; set; }
        /// <summary>
        /// Computed on read and ignored by SQLite. FullName "Full Name " with UserName " user1"
        /// gives "Full Name (user1)"; with a null or empty UserName the result is only "Full Name".
        /// </summary>
        [Ignore]
        public string RoutedUserName => !string.IsNullOrEmpty(UserName) ? String.Format("{0} ({1})", FullName?.Trim(), UserName?.Trim()) : String.Format("{0}", FullName?.Trim());
    }
}
