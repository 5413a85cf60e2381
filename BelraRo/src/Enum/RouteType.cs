/*
 * Route targets User, UserGroup and PublicGroup, numbered zero to two in order.
 */
namespace BelraRo.Enum
{
	public enum RouteType
	{
		User,
		UserGroup,
		PublicGroup
	}
}
