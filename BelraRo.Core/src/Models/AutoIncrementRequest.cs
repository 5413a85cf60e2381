/*
 * Plain data holder for a question auto-increment id, with token, device type, user name, form
 * token and request time.
 */
using System;

namespace BelraRo.Core.Models
{
    public class AutoIncrementRequest
    {
        public AutoIncrementRequest()
        {
        }

        public int QuestionAutoIncrementId { get; set; }

        public string Token { get; set; }

        public string DeviceType { get; set; }

        public DateTime DateRequested { get; set; }

        public string UserName { get; set; }

        public string FormToken { get; set; }
    }
}
