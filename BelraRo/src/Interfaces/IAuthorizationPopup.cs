/*
 * Popup contract that takes a UserHistory and a callback taking a UserHistory.
 */
using System;
using BelraRo.Core.Models;

namespace BelraRo.Interfaces
{
    public interface IAuthorizationPopup
    {
        void ShowPopup(UserHistory history, Action<UserHistory> action);
    }
}
