/*
 * Declares loading, playing and unloading of sounds, each one addressed by a file path.
 */
namespace CalvaVio
{
	public interface ISoundPlayerService
	{
		void Load(string path);

		void Play(string path);

		void Unload(string path);
	}
}
