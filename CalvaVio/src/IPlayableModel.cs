/*
 * Requires a read-only local path for the item, and marks it with JsonIgnore.
 */
using Newtonsoft.Json;

namespace CalvaVio
{
	public interface IPlayableModel
	{
		[JsonIgnore]
		string LocalPlayablePath { get; }
	}
}
