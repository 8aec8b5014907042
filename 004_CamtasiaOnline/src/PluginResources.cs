namespace CommonManagedRes
{
	/// <summary>
	/// The plug-in's user interface strings. {0} and {1} are filled by the callers.
	/// </summary>
	internal static class PluginResources
	{
		public static string ButtonTextCancel => "Cancel";
		public static string ButtonTextOk => "OK";
		public static string ButtonTextSend => "Send";
		public static string ButtonTextSignInNoAccel => "Sign In";
		public static string CancelButtonTextNoAccel => "Cancel";
		public static string ErrorConnectingToServerTitle => "Error connecting to {0}";
		public static string ErrorNoInternet => "No internet connection was found. Connect to the internet and click OK to try again.";
		public static string SignInRequired => "Sign in required";
		public static string CamtasiaOnline_ButtonTextLearnMore => "Learn More";
		public static string CamtasiaOnline_ErrorCommunicatingHeader => "Unable to communicate with {0}";
		public static string CamtasiaOnline_NotSignedInMessage => "Sign in to share to {0}.";
		public static string CamtasiaOnline_ShareToNewProject => "Share to a new project";
		public static string CamtasiaOnline_ShareWindowTitle => "Share to {0}";
		public static string CamtasiaOnline_UploadFailed => "The upload failed. Please try again.";
		public static string CamtasiaOnline_VideoTooLargeGB => "The video is larger than the {0} GB that {1} accepts.";
		public static string CamtasiaOnline_VideoTooLargeGeneric => "The video is larger than {0} accepts.";
		public static string CamtasiaOnline_VideoTooLargeHeader => "Video too large";
	}
}
