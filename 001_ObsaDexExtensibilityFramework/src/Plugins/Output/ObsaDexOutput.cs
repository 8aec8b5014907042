using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ObsaDex.ExtensibilityFramework.Plugins.Output
{
    public enum FileFormat
    {
        Mp4,
        Gif,
        Png,
        Jpg
    }

    public sealed class FileMetadata
    {
        public string FilePath { get; set; }
        public FileFormat Format { get; set; }
    }

    public interface IOutputListener
    {
        void ReportOutputProgress(int percent, int fileIndex);
    }

    public enum OutputResult
    {
        Success,
        Failed,
        Cancelled
    }

    public sealed class OutputResultInfo
    {
        public OutputResult Result { get; set; }
        public string FailureMessage { get; set; }
        public string ClipboardData { get; set; }
        public IEnumerable<string> OutputLocations { get; set; }
        public Action OpenOutputDestinationAction { get; set; }
    }

    /// <summary>
    /// Base of an output module: the host shares files through ShareAsync.
    /// </summary>
    public abstract class ObsaDexOutput : IFeatureModule
    {
        protected ObsaDexOutput(ObsaDexPlugin plugin, IAppContextProvider appContextProvider, string moduleId)
        {
            PluginId = plugin.Id;
            PluginContext = appContextProvider.GetContext<IPluginContext>();
        }

        protected IPluginContext PluginContext { get; }
        protected string PluginId { get; }

        public abstract bool CanCancel { get; }
        public abstract bool CanReportProgress { get; }
        public abstract bool CanOutputMultiple { get; }

        protected static OutputResultInfo CancelledResult => new OutputResultInfo { Result = OutputResult.Cancelled };

        protected static OutputResultInfo FailedResult(string message)
        {
            return new OutputResultInfo { Result = OutputResult.Failed, FailureMessage = message };
        }

        /// <summary>
        /// Returns false when the user declined the share.
        /// </summary>
        protected abstract Task<bool> PrepareOutputAsync(string suggestedFileName, IEnumerable<FileMetadata> files, bool promptlessOutput);

        protected abstract Task<OutputResultInfo> OutputAsync(IEnumerable<FileMetadata> files, IOutputListener listener, CancellationToken cancelToken);

        /// <summary>
        /// Prepares the share and outputs only when preparation went through; otherwise gives the
        /// cancelled result.
        /// </summary>
        public async Task<OutputResultInfo> ShareAsync(string suggestedFileName, IReadOnlyList<FileMetadata> files, bool promptlessOutput, IOutputListener listener, CancellationToken cancelToken)
        {
            if (!await PrepareOutputAsync(suggestedFileName, files, promptlessOutput).ConfigureAwait(true))
            {
                return CancelledResult;
            }
            return await OutputAsync(files, listener, cancelToken).ConfigureAwait(true);
        }
    }
}
