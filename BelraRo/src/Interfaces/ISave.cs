/*
 * Takes a stream to save and returns a string result.
 */
using System.IO;

namespace BelraRo.Interfaces
{
	public interface ISave
	{
		string Save(Stream stream);
	}
}
