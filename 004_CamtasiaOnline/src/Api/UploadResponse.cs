/*
 * JSON body of the last upload chunk, wrapping the created scene.
 */
using Newtonsoft.Json;

namespace CamtasiaOnline.Api
{
	internal sealed class UploadResponse
	{
		[JsonProperty("scene")]
		public Scene Scene
		{
			get;
			set;
		}
	}
}
