/*
 * Declares a delegate type for handlers that take a sender and EventArgs.
 */
using System;
namespace BelraRo.Base
{
	public delegate void PageClosedEventHandler(object sender, EventArgs e);		
}
