/*
 * Action kinds Primary, Reset, Delete and None, numbered zero to three in order.
 */
using System;

namespace BelraRo.Enum
{
	public enum ClientActionType
	{
		Primary,
		Reset,	
		Delete,
		None
	}
}
