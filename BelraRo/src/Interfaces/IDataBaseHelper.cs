/*
 * Single member that maps a database name to a path string.
 */
namespace BelraRo.Interfaces
{
	public interface IDatabaseHelper
	{
		string DBPath(string dbName);

	}
}
