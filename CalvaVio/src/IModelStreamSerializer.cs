using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CalvaVio
{
	/// <summary>
	/// serializes and deserializes data using streams
	/// </summary>
	public interface IModelStreamSerializer
	{
		/// <summary>
		/// Every method works on a stream the caller supplies.
		/// </summary>
		Task Serialize<T>(T model, Stream stream);
		Task SerializeList<T>(List<T> model, Stream stream);
		/// <summary>
		/// T is decided by the caller; the stream is expected to hold that type.
		/// </summary>
		Task<T> Deserialize<T>(Stream stream);
		Task <List<T>> DeserializeList<T>(Stream stream);
	}
}
