/*
 * Login popup contract, identical in shape to IAuthorizationPopup: a history plus a callback.
 */
using System;
using BelraRo.Core.Models;

namespace BelraRo.Interfaces
{
    public interface ILoginPupup
    {
        void ShowPopup(UserHistory history, Action<UserHistory> action);
    }
}
