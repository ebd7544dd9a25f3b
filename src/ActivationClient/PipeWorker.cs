/*
 * Starts a separate worker process that runs YARA rules over a path, and collects its result
 * through a one-use named pipe. RunWorkerAsync creates an inbound pipe with a unique name and a
 * low mandatory label. It starts the process with the pipe name and paths as arguments, waits for
 * it to connect and checks that the connecting process ID is the one it started. It then reads
 * every byte while waiting for the process to exit, parses the bytes as camelCase JSON and maps
 * them to a WorkerResult. A nonzero exit code, a timeout or any exception produces a failed result
 * with a diagnostic instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;

namespace ActivationClient
{
    /// <summary>
    /// Represents a single YARA match returned by the worker.
    /// </summary>
    internal sealed record RuleHit(
        string RuleName,
        string Tags,
        string Meta,
        string MatchedText);

    /// <summary>
    /// Represents the result returned by the worker process.
    /// </summary>
    internal sealed record WorkerResult(
        bool Succeeded,
        bool WorkerProcessCompleted,
        int ValidRuleFiles,
        int InvalidRuleFiles,
        IReadOnlyList<RuleHit> Hits,
        string Diagnostic);

    internal static class PipeWorker
    {
        /// <summary>
        /// Upper bound on the worker's reply, 4 MiB (4,194,304 bytes), enforced by ReadAllAsync
        /// before each chunk is buffered.
        /// </summary>
        private const int MaximumResultBytes = 4 * 1024 * 1024;

        /// <summary>
        /// Shape of the JSON the worker writes; property names are matched in camelCase through
        /// ResultJsonOptions.
        /// </summary>
        private sealed record RunOutcome(
                bool Success,
                int ValidRuleFiles,
                int InvalidRuleFiles,
                IReadOnlyList<RuleHit> Hits,
                string? Error);

        private static readonly JsonSerializerOptions ResultJsonOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        };

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetNamedPipeClientProcessId(
            SafePipeHandle pipe,
            out uint clientPid);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern SafeProcessHandle OpenProcess(
            uint access,
            bool inheritHandle,
            int processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetExitCodeProcess(
            SafeProcessHandle process,
            out uint exitCode);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ConvertStringSecurityDescriptorToSecurityDescriptor(
            string stringSecurityDescriptor,
            uint revision,
            out IntPtr securityDescriptor,
            out uint securityDescriptorSize);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetSecurityDescriptorSacl(
            IntPtr securityDescriptor,
            out bool saclPresent,
            out IntPtr sacl,
            out bool saclDefaulted);

        /// <summary>
        /// Unlike the other imports, this returns the Win32 error code directly instead of setting
        /// the last error, so the caller checks the return value.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern uint SetSecurityInfo(
            IntPtr handle,
            int objectType,
            uint securityInformation,
            IntPtr owner,
            IntPtr group,
            IntPtr dacl,
            IntPtr sacl);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// Every failure path returns a WorkerResult rather than throwing, including a failure to
        /// start, a wrong client, a timeout and malformed JSON; only exceptions raised before the
        /// try block, such as pipe creation, reach the caller.
        /// </summary>
        internal static async Task<WorkerResult> RunWorkerAsync(
                string processPath,
                string rulesPath,
                string scanPath,
                string arguments,
                CancellationToken cancellationToken)
        {
            // The "N" format gives 32 hex digits without hyphens, so each run gets a distinct pipe
            // and only one worker can attach to it.
            string pipeName = $"SyviRio.YaraWorker.{Guid.NewGuid():N}";

            // The pipe is created before the worker starts so it already exists when the worker
            // tries to connect.
            NamedPipeServerStream pipeServer = CreateProtectedPipeServer(pipeName);

            Process? worker = null;
            SafeProcessHandle? workerHandle = null;

            try
            {
                ProcessStartInfo startInfo = new()
                {
                    FileName = processPath,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = AppContext.BaseDirectory,
                    ErrorDialog = false,
                };

                // Positional order matters: the worker receives the switch, pipe name, rules path,
                // scan path and extra arguments in exactly this order.
                startInfo.ArgumentList.Add("--yara-worker");
                startInfo.ArgumentList.Add(pipeName);
                startInfo.ArgumentList.Add(rulesPath);
                startInfo.ArgumentList.Add(scanPath);
                startInfo.ArgumentList.Add(arguments);

                worker = new Process
                {
                    StartInfo = startInfo,
                    EnableRaisingEvents = false,
                };

                if (!worker.Start())
                {
                    return EmptyFailure("The YARA worker process could not be started.");
                }

                // The handle is only used by GetWorkerExitDiagnostic; if OpenProcess fails it
                // returns an invalid handle, which that method checks before use.
                workerHandle = OpenProcess(
                    0x00100000, // SYNCHRONIZE
                    false,
                    worker.Id);

                using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(
                        cancellationToken);

                // One three-minute budget covers connecting, reading and waiting for exit
                // together; cancellation by the caller or by this timer both end in the "timed
                // out" result.
                timeout.CancelAfter(TimeSpan.FromMinutes(3));

                await pipeServer.WaitForConnectionAsync(timeout.Token).ConfigureAwait(false);

                // Rejects a pipe client whose process ID differs from the started worker, so
                // another process that opens the pipe name first cannot supply the result.
                if (!GetNamedPipeClientProcessId(
                        pipeServer.SafePipeHandle,
                        out uint clientProcessId) ||
                    clientProcessId != unchecked((uint)worker.Id))
                {
                    throw new InvalidOperationException(
                        "The YARA worker connected with an unexpected process identity.");
                }

                // Reading starts before waiting for exit so the pipe keeps being drained;
                // otherwise a worker writing more than the pipe buffer could block and never exit,
                // and the wait would run until the timeout.
                ConfiguredTaskAwaitable<byte[]> readTask = ReadAllAsync(pipeServer, timeout.Token)
                        .ConfigureAwait(false);

                await worker.WaitForExitAsync(timeout.Token).ConfigureAwait(false);

                // ReadAllAsync completes once the worker closes its end, which happens at the
                // latest when it exits.
                byte[] payload = await readTask;

                string workerPayload = Encoding.UTF8.GetString(payload);

                RunOutcome result = JsonSerializer.Deserialize<RunOutcome>(
                        workerPayload,
                        ResultJsonOptions) ?? throw new InvalidOperationException(
                        "The YARA worker returned an empty result.");

                // With a nonzero exit the rule-file counts are kept but hits are dropped, and the
                // diagnostic reports the exit code instead of the worker's own error.
                if (worker.ExitCode != 0)
                {
                    return new WorkerResult(
                        false,
                        WorkerProcessCompleted: false,
                        result.ValidRuleFiles,
                        result.InvalidRuleFiles,
                        Array.Empty<RuleHit>(),
                        $"YARA worker exited with code {worker.ExitCode}.");
                }

                return new WorkerResult(
                    result.Success,
                    WorkerProcessCompleted: true,
                    result.ValidRuleFiles,
                    result.InvalidRuleFiles,
                    result.Hits,
                    result.Error ?? string.Empty);
            }
            catch (OperationCanceledException)
            {
                // Kills the worker so a timed-out run does not leave it scanning in the
                // background.
                TerminateWorker(worker);

                return new WorkerResult(
                    false,
                    false,
                    0,
                    0,
                    Array.Empty<RuleHit>(),
                    "YARA worker timed out.");
            }
            catch (Exception ex)
            {
                TerminateWorker(worker);

                // Example diagnostic: "YARA worker failed: JsonException: ..." followed by the
                // exit status from GetWorkerExitDiagnostic.
                string diagnostic = $"YARA worker failed: {ex.GetType().Name}: {ex.Message}";

                return new WorkerResult(
                    false,
                    false,
                    0,
                    0,
                    Array.Empty<RuleHit>(),
                    $"{diagnostic} {GetWorkerExitDiagnostic(worker, workerHandle)}");
            }
            finally
            {
                // Disposing the pipe also unblocks any pending read if the try block ended early.
                pipeServer.Dispose();
                workerHandle?.Dispose();
                worker?.Dispose();
            }
        }

        /// <summary>
        /// Reads the complete JSON result stream from the worker pipe.
        /// The pipe must be in byte transmission mode.
        /// </summary>
        private static async Task<byte[]> ReadAllAsync(Stream stream, CancellationToken cancellationToken)
        {
            using MemoryStream ms = new();
            // Reads in 16 KiB chunks, matching the pipe's inbound buffer size.
            byte[] buffer = new byte[16 * 1024];

            while (true)
            {
                int bytesRead = await stream
                        .ReadAsync(buffer, cancellationToken)
                        .ConfigureAwait(false);

                // Zero bytes means the worker closed its end of the pipe, which marks the end of
                // the message.
                if (bytesRead == 0)
                    break;

                // The check runs before writing, so exactly 4 MiB is accepted: 256 full chunks
                // reach 4,194,304 bytes, and any further nonzero read throws.
                if (ms.Length + bytesRead > MaximumResultBytes)
                    throw new IOException("The YARA worker returned more data than expected.");

                ms.Write(buffer, 0, bytesRead);
            }

            // An empty reply is treated as an error rather than passed on as empty JSON.
            if (ms.Length == 0)
                throw new IOException("The YARA worker returned no data.");

            return ms.ToArray();
        }

        private static NamedPipeServerStream CreateProtectedPipeServer(string pipeName)
        {
            // Inbound only, a single instance, byte mode and asynchronous I/O; the inbound buffer
            // is 16 KiB and the outbound one 0, since the server never writes.
            NamedPipeServerStream pipeServer = new NamedPipeServerStream(
                    pipeName,
                    PipeDirection.In,
                    maxNumberOfServerInstances: 1,
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous,
                    16 * 1024,
                    0);

            try
            {
                SetPipeMandatoryLabel(pipeServer.SafePipeHandle.DangerousGetHandle());
                return pipeServer;
            }
            catch
            {
                // Disposes the pipe if labelling fails, so no unprotected pipe is left open.
                pipeServer.Dispose();
                throw;
            }
        }

        private static void SetPipeMandatoryLabel(IntPtr pipeHandle)
        {
            // The SDDL string holds only a SACL with a mandatory label entry: low integrity (LW)
            // with the no-write-up policy (NW), so clients at low integrity or above pass the
            // integrity check for writing.
            if (!ConvertStringSecurityDescriptorToSecurityDescriptor(
                "S:(ML;;NW;;;LW)",
                1,
                out IntPtr descriptor,
                out _))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                // The SACL pointer points inside the descriptor, so it stays valid only until
                // LocalFree in the finally block.
                if (!GetSecurityDescriptorSacl(
                        descriptor,
                        out bool hasSacl,
                        out IntPtr sacl,
                        out _) ||
                    !hasSacl ||
                    sacl == IntPtr.Zero)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // Only the label part of the security is replaced; the owner, group and DACL
                // arguments are null and are left unchanged.
                uint result = SetSecurityInfo(
                        pipeHandle,
                        objectType: 6, // SE_KERNEL_OBJECT
                        securityInformation: 0x00000010u, // LABEL_SECURITY_INFORMATION
                        IntPtr.Zero,
                        IntPtr.Zero,
                        IntPtr.Zero,
                        sacl);

                if (result != 0)
                {
                    throw new Win32Exception(unchecked((int)result));
                }
            }
            finally
            {
                // Frees the descriptor allocated by the SDDL conversion, whether or not labelling
                // succeeded.
                LocalFree(descriptor);
            }
        }

        private static void TerminateWorker(Process? worker)
        {
            try
            {
                if (worker?.HasExited == false)
                {
                    // Kills the whole process tree, so any children the worker started are ended
                    // too.
                    worker.Kill(entireProcessTree: true);
                }

                // Waits up to 5 seconds for exit; any error, such as a process that was never
                // started, is swallowed because this runs inside error handlers.
                worker?.WaitForExit((int)TimeSpan.FromSeconds(5).TotalMilliseconds);
            }
            catch
            {
                // The worker may have already exited.
            }
        }

        /// <summary>
        /// Returns true when the worker exits within the timeout, or when there is no process to
        /// wait on; it returns false for a null worker or a timeout.
        /// </summary>
        private static bool TryWaitForWorkerExit(Process? worker, TimeSpan timeout)
        {
            try
            {
                return worker?.WaitForExit((int)timeout.TotalMilliseconds) == true;
            }
            catch (InvalidOperationException)
            {
                return true;
            }
        }

        private static string GetWorkerExitDiagnostic(
       Process? worker,
       SafeProcessHandle? workerHandle)
        {
            // Prefers the native handle, whose exit code is reported in 8-digit hex, for example
            // exit code 1 becomes "0x00000001".
            if (workerHandle is not null &&
                !workerHandle.IsInvalid &&
                !workerHandle.IsClosed &&
                GetExitCodeProcess(workerHandle, out uint exitCode))
            {
                // 259 is STILL_ACTIVE, the value GetExitCodeProcess reports while the process has
                // not exited.
                if (exitCode != 259)
                {
                    return $@"YARA worker exit code was 0x{exitCode:X8}";
                }

                return "YARA worker was still running.";
            }

            // Falls back to the Process object when the handle is missing, invalid or unreadable.
            if (worker is null)
            {
                return "YARA worker process object was unavailable.";
            }

            try
            {
                return worker.HasExited
                    ? $@"YARA worker exit code was {worker.ExitCode}"
                    : "YARA worker was still running.";
            }
            catch (InvalidOperationException)
            {
                // HasExited throws InvalidOperationException when no process is associated with
                // the object.
                return "YARA worker was not started.";
            }
        }

        /// <summary>
        /// Builds the failure shape used when nothing ran: zero counts, no hits and
        /// WorkerProcessCompleted false.
        /// </summary>
        private static WorkerResult EmptyFailure(string diagnostic)
        {
            return new WorkerResult(
                    false,
                    false,
                    0,
                    0,
                    Array.Empty<RuleHit>(),
                    diagnostic);
        }
    }
}
