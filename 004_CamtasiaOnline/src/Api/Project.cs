/*
 * JSON models for the project lists returned by the library endpoints, plus a shared default
 * entry.
 */
using System.Collections.Generic;
using CommonManagedRes;
using Newtonsoft.Json;

namespace CamtasiaOnline.Api
{
	internal class Project
	{
		[JsonProperty("id")]
		public string Id
		{
			get;
			set;
		}

		[JsonProperty("name")]
		public string Name
		{
			get;
			set;
		}

		[JsonProperty("authorizationLevel")]
		public string AuthorizationLevel
		{
			get;
			set;
		}

		/// <summary>
		/// One shared instance whose Id "0" marks sharing to a new project; the upload and output
		/// code compare ids against it.
		/// </summary>
		public static Project DefaultProject
		{
			get;
		} = new Project()
		{
			Id = "0",
			Name = PluginResources.CamtasiaOnline_ShareToNewProject
		};
	}

	internal class ProjectList
	{
		[JsonProperty("projects")]
		public List<Project> Projects
		{
			get;
			set;
		}
	}
}
