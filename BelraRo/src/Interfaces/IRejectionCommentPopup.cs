/*
 * Shows a popup whose callback receives a string and a boolean.
 */
using System;
using BelraRo.Core.Models;

namespace BelraRo.Interfaces
{
    public interface IRejectionCommentPopup
    {
        void ShowPopup(Action<string, bool> action);
    }
}
