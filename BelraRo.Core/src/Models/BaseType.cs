/*
 * Adds ServerId and an HTTP StatusCode to derived models; [Ignore] keeps the status out of SQLite
 * tables.
 */
using System.Net;
using BelraRo.Core.Interfaces;
using SQLite;

namespace BelraRo.Core.Models
{
    public class BaseType : IServerEntity
    {
        [Ignore] public HttpStatusCode StatusCode { get; set; }

        public int ServerId { get; set; }
    }
}
