/*
 * Has the same callback shape as the rejection popup, plus DisplayContext, which takes a title.
 */
using System;
using BelraRo.Core.Models;

namespace BelraRo.Interfaces
{
    public interface IRouteCommentPopup
    {
        void ShowPopup(Action<string, bool> action);
		void DisplayContext(string title);
	}
}
