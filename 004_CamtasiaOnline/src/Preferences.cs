/*
 * Saved settings holding the project id used by the last successful share.
 */
namespace CamtasiaOnline
{
	public sealed class Preferences
	{
		public string LastUsedProjectId
		{
			get;
			set;
		}
	}
}
