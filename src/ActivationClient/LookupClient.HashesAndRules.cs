using System.Security.Cryptography;
using System.Text;

namespace ActivationClient
{
    internal sealed partial class LookupClient
    {
        /// <summary>
        /// The local SHA-256 reputation of a digest; null when the caller cancelled.
        /// </summary>
        private async Task<LookupResult?> LookupHashAsync(string sha256, CancellationToken cancellation)
        {
            if (cancellation.IsCancellationRequested)
            {
                return null;
            }

            try
            {
                return await sha256Lookup.LookupSha256Async(NormalizeSha256(sha256), TimeSpan.FromSeconds(10), cancellation).ConfigureAwait(true);
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
            {
                return null;
            }
        }

        /// <summary>
        /// Publishes a finished result to the pending list and saves it as a report. The report is
        /// kept under an id made from its source, observations and time, so the same result saved
        /// twice in one instant is one report.
        /// </summary>
        internal async Task<ReportSaveResult> SubmitVerdictAsync(string source, ThreatAssessment assessment, CancellationToken cancellation)
        {
            ThrowIfDisposed();
            ArgumentNullException.ThrowIfNull(assessment);
            DateTimeOffset now = DateTimeOffset.UtcNow;
            string message = assessment.Evidence.Count > 0 ? assessment.Evidence[0].Summary : assessment.Verdict.ToString();
            InsertOutcome session = publisher.Publish(new WorkflowMessage(source, message, assessment.Verdict, now));
            string reportId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
                string.Join("\n", new[] { source, now.ToString("O") }.Concat(assessment.Evidence.Select(observation => observation.RootObservationId)))))).ToLowerInvariant();
            try
            {
                var record = new ReportRecord(1, reportId, source, now, assessment);
                bool persisted = await evidenceArchive.SaveAsync(record, cancellation).ConfigureAwait(true);
                return new ReportSaveResult(session, persisted, persisted ? string.Empty : "The report was already saved.");
            }
            catch (Exception exception) when (exception is InvalidDataException or InvalidOperationException or IOException or UnauthorizedAccessException)
            {
                return new ReportSaveResult(session, false, exception.Message);
            }
        }

        /// <summary>
        /// Lists the detection library's rule files; a strict run first sets aside the files that
        /// fail validation.
        /// </summary>
        private EntryListResult ListRuleFiles(bool strict, CancellationToken token)
        {
            var categories = new[] { IndicatorCategory.PlainHashes, IndicatorCategory.CustomHashes, IndicatorCategory.CustomSignatures, IndicatorCategory.CustomYaraRules, IndicatorCategory.RemovedFiles };
            if (strict)
            {
                foreach (IndicatorCategory category in categories.Where(category => category is IndicatorCategory.CustomHashes or IndicatorCategory.CustomSignatures or IndicatorCategory.CustomYaraRules))
                {
                    token.ThrowIfCancellationRequested();
                    ruleStore.SummarizeRules(category);
                }
            }

            var items = new List<FileSnapshot>();
            foreach (IndicatorCategory category in categories)
            {
                token.ThrowIfCancellationRequested();
                items.AddRange(ruleStore.ListRules(category).Select(entry => new FileSnapshot(entry.Name, entry.Kind.ToString(), entry.Length, entry.ModifiedAtUtc, entry.AbsolutePath)));
            }

            return new EntryListResult(items, $"{items.Count} rule files");
        }
    }
}
