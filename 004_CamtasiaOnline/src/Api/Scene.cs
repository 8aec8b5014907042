/*
 * JSON model of an uploaded scene: its id and the id of its owning project.
 */
using Newtonsoft.Json;

namespace CamtasiaOnline.Api
{
	internal sealed class Scene
	{
		[JsonProperty("projectId")]
		public string ProjectId
		{
			get;
			set;
		}

		[JsonProperty("id")]
		public string Id
		{
			get;
			set;
		}
	}
}
