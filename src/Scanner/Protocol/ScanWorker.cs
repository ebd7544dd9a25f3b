/*
 * Runs YARA scans in a separate process and reports results to the parent over a named pipe.
 * RunScan stays alive: it loads precompiled rules whose SHA-256 matches the argument and answers
 * up to 256 length-prefixed JSON requests. Each request is checked against the token and
 * generation given on the command line. RunBatch is one-shot: ScanBatch verifies and compiles a
 * JSON batch of rule sources and returns one ScanSummary. Both paths use ValidateFile and
 * ToRuleHit, and both keep at most 4096 hits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text.Json;
using dnYara;
using dnYara.Interop;
using Resources.Text;
using Sandboxing;

namespace Scanner.Protocol;

internal sealed class ScanWorker
{
	/// <summary>
	/// Throws when the path is missing or has the ReparsePoint attribute; the description only
	/// names the file in the message.
	/// </summary>
	internal static void ValidateFile(string path, string description)
	{
		if (!File.Exists(path))
		{
			throw new FileNotFoundException("YaraWorker: " + description + " not found.", path);
		}
		if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0)
		{
			throw new IOException("YaraWorker: " + description + " must not be a symlink or reparse point.");
		}
	}

	/// <summary>
	/// Matches name case-insensitively; the last element is never taken as a name. A value starting
	/// with "-" counts as missing and the search goes on from it, so ["--pipe", "--token", "ab"]
	/// gives false for "--pipe".
	/// </summary>
	internal static bool TryGetArgument(string[] args, string name, out string value)
	{
		value = "";
		int index = 0;
		while (true)
		{
			if (index < args.Length - 1)
			{
				if (args[index].Equals(name, StringComparison.OrdinalIgnoreCase))
				{
					if (args[index + 1].StartsWith("-", StringComparison.Ordinal))
					{
						index++;
						continue;
					}
					value = args[index + 1];
					return !string.IsNullOrWhiteSpace(value);
				}
				index++;
				continue;
			}
			return false;
		}
	}

	/// <summary>
	/// Accepts only non-blank, unrooted paths of at most 1024 characters with no NUL, and rejects
	/// any segment that is "." or equal to resource text 78.
	/// </summary>
	internal static bool IsSafeRelativePath(string path)
	{
		if (string.IsNullOrWhiteSpace(path) || path.Length > 1024 || path.IndexOf('\0') >= 0 || Path.IsPathRooted(path))
		{
			return false;
		}
		return !path.Split(new char[2]
		{
			Path.DirectorySeparatorChar,
			Path.AltDirectorySeparatorChar
		}, StringSplitOptions.RemoveEmptyEntries).Any((string value) => value == "." || value == ResourceStringTable.GetText(78));
	}

	/// <summary>
	/// Returns 11 when an argument is missing or the token or generation is not exactly 64 hex
	/// digits, 12 when setup or pipe I/O throws, and 0 when the parent closes the pipe or 256
	/// requests are done.
	/// </summary>
	internal static int RunScan(string[] args)
	{
		if (!TryGetArgument(args, "--pipe", out var pipeName) || !TryGetArgument(args, "--token", out var token) || !TryGetArgument(args, "--generation", out var generation) || !TryGetArgument(args, "--rules", out var rulesPath) || !TryGetArgument(args, "--sha256", out var rulesHash) || generation.Length != 64 || !generation.All(Uri.IsHexDigit) || token.Length != 64 || !token.All(Uri.IsHexDigit))
		{
			return 11;
		}
		try
		{
			if (!SandboxLauncher.IsAtLeastMediumIntegrity())
			{
				throw new UnauthorizedAccessException("Run the YaraWorker as administrator.");
			}
			ValidateFile(rulesPath, "Compiled rules");
			using FileStream fileStream = new FileStream(rulesPath, FileMode.Open, FileAccess.Read, FileShare.Read, 1048576, FileOptions.SequentialScan);
			if (!Convert.ToHexString(SHA256.HashData(fileStream)).Equals(rulesHash, StringComparison.OrdinalIgnoreCase))
			{
				throw new CryptographicException("Compiled rules hash mismatch.");
			}
			YARA_ERROR yaraError = Methods.yr_initialize();
			if (yaraError != YARA_ERROR.ERROR_SUCCESS)
			{
				throw new InvalidOperationException($"YARA initialization failed. {yaraError} ({(int)yaraError})");
			}
			fileStream.Position = 0L;
			using CompiledRules compiledRules = new CompiledRules(rulesPath);
			using NamedPipeClientStream namedPipeClientStream = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
			namedPipeClientStream.Connect((int)TimeSpan.FromSeconds(10L).TotalMilliseconds);
			int requestCount = 0;
			while (requestCount < 256)
			{
				requestCount++;
				// A null frame means the pipe ended cleanly between frames; a truncated or
				// oversized frame throws and gives exit code 12.
				byte[] frame = ReadFrame(namedPipeClientStream, 65536);
				if (frame == null)
				{
					return 0;
				}
				ScanRequest request;
				try
				{
					request = JsonSerializer.Deserialize<ScanRequest>(frame, new JsonSerializerOptions
					{
						PropertyNamingPolicy = JsonNamingPolicy.CamelCase
					});
				}
				catch (JsonException ex)
				{
					// A JSON error gets a response with an empty request ID, and the session goes
					// on.
					WriteFrame(namedPipeClientStream, JsonSerializer.SerializeToUtf8Bytes(new ScanResponse(2, "", generation, Success: false, Array.Empty<RuleHit>(), "Invalid worker request: " + ex.Message), new JsonSerializerOptions
					{
						PropertyNamingPolicy = JsonNamingPolicy.CamelCase
					}), 4194304);
					continue;
				}
				// The token and generation must match exactly, and the request ID must be a
				// 32-digit hex GUID so it can be echoed back; a failure still uses up one of the
				// 256 request slots.
				if (request == null || request.ProtocolVersion != 2 || !request.AuthenticationToken.Equals(token, StringComparison.Ordinal) || !request.Generation.Equals(generation, StringComparison.Ordinal) || !Guid.TryParseExact(request.RequestId, "N", out var _))
				{
					WriteFrame(namedPipeClientStream, JsonSerializer.SerializeToUtf8Bytes(new ScanResponse(2, request?.RequestId ?? "", generation, Success: false, Array.Empty<RuleHit>(), "Request authentication failed."), new JsonSerializerOptions
					{
						PropertyNamingPolicy = JsonNamingPolicy.CamelCase
					}), 4194304);
					continue;
				}
				ScanResponse response;
				try
				{
					ValidateFile(request.FilePath, "Scan target");
					CustomScanner customScanner = new CustomScanner(compiledRules, 1, 15);
					try
					{
						// Any exception from validation or scanning becomes a failed response with
						// the innermost exception's message, so the session goes on.
						List<RuleHit> hits = customScanner.ScanFile(request.FilePath, new ExternalVariables()).Take(4096).Select(ToRuleHit).ToList();
						response = new ScanResponse(2, request.RequestId, generation, Success: true, hits, "");
					}
					finally
					{
						customScanner.Release();
					}
				}
				catch (Exception ex)
				{
					response = new ScanResponse(2, request.RequestId, generation, Success: false, Array.Empty<RuleHit>(), ex.GetBaseException().Message);
				}
				// A response over 4 MiB makes WriteFrame throw, which ends the worker with exit
				// code 12.
				WriteFrame(namedPipeClientStream, JsonSerializer.SerializeToUtf8Bytes(response, new JsonSerializerOptions
				{
					PropertyNamingPolicy = JsonNamingPolicy.CamelCase
				}), 4194304);
			}
			return 0;
		}
		catch
		{
			return 12;
		}
	}

	/// <summary>
	/// Tags are joined with commas and metas with spaces as key=value pairs. The last field is
	/// "matched" when Matches is null or empty. Otherwise it gives the entry count and the total of
	/// their list counts around resource texts 74 and 75: entries of 3 and 1 matches give 2, text
	/// 74, 4, text 75.
	/// </summary>
	private static RuleHit ToRuleHit(ScanResult scanResult)
	{
		return new RuleHit(scanResult.MatchingRule.Identifier, (scanResult.MatchingRule.Tags != null && scanResult.MatchingRule.Tags.Count > 0) ? string.Join(",", scanResult.MatchingRule.Tags) : "", (scanResult.MatchingRule.Metas != null && scanResult.MatchingRule.Metas.Count > 0) ? string.Join(" ", scanResult.MatchingRule.Metas.Select((KeyValuePair<string, object> meta) => $"{meta.Key}={meta.Value}")) : "", (scanResult.Matches?.Count ?? 0) switch
		{
			0 => "matched", 
			var count => $"{count}{ResourceStringTable.GetText(74)}{scanResult.Matches?.Values.Sum((List<Match> matches) => matches.Count) ?? 0}{ResourceStringTable.GetText(75)}", 
		});
	}

	/// <summary>
	/// The one-shot worker that PipeWorker starts as
	/// "--yara-worker &lt;pipe&gt; &lt;rules batch&gt; &lt;scan target&gt; &lt;rules SHA-256&gt;": it checks the batch
	/// of rule sources against its hash, compiles each source on its own to count the valid and
	/// invalid ones, scans the target with the valid ones together, and writes one ScanSummary
	/// to the pipe. Exit code 0 on success, 11 for bad arguments, 12 when the scan failed.
	/// </summary>
	internal static int RunBatch(string[] args)
	{
		if (args.Length != 5 || args[4].Length != 64 || !args[4].All(Uri.IsHexDigit))
		{
			return 11;
		}
		JsonSerializerOptions options = new JsonSerializerOptions
		{
			PropertyNamingPolicy = JsonNamingPolicy.CamelCase
		};
		using NamedPipeClientStream pipe = new NamedPipeClientStream(".", args[1], PipeDirection.Out);
		// Once connected, the summary is written raw, without the four-byte length prefix that
		// WriteFrame adds.
		pipe.Connect((int)TimeSpan.FromSeconds(10L).TotalMilliseconds);
		ScanSummary summary = ScanBatch(args[2], args[3], args[4]);
		byte[] payload = JsonSerializer.SerializeToUtf8Bytes(summary, options);
		pipe.Write(payload, 0, payload.Length);
		pipe.Flush();
		return summary.Success ? 0 : 12;
	}

	/// <summary>
	/// Every exception is caught and reported in the summary, along with the valid and invalid
	/// counts reached so far.
	/// </summary>
	internal static ScanSummary ScanBatch(string rulesPath, string scanPath, string rulesHash)
	{
		int valid = 0;
		int invalid = 0;
		try
		{
			ValidateFile(rulesPath, "Rule sources");
			ValidateFile(scanPath, "Scan target");
			// The hashed bytes are the bytes that get deserialized, so the file cannot change
			// between the check and the parse.
			byte[] batchBytes = File.ReadAllBytes(rulesPath);
			if (!Convert.ToHexString(SHA256.HashData(batchBytes)).Equals(rulesHash, StringComparison.OrdinalIgnoreCase))
			{
				throw new CryptographicException("Rule sources hash mismatch.");
			}
			SourceBatch batch = JsonSerializer.Deserialize<SourceBatch>(batchBytes, new JsonSerializerOptions
			{
				PropertyNamingPolicy = JsonNamingPolicy.CamelCase
			}) ?? throw new InvalidDataException("Rule sources are empty.");
			YARA_ERROR yaraError = Methods.yr_initialize();
			if (yaraError != YARA_ERROR.ERROR_SUCCESS)
			{
				throw new InvalidOperationException($"YARA initialization failed. {yaraError} ({(int)yaraError})");
			}
			List<SourceFile> compiled = new List<SourceFile>();
			// Each source gets a fresh compiler so it is judged alone; a null Sources counts as
			// empty and a null Text as "".
			foreach (SourceFile source in batch.Sources ?? Array.Empty<SourceFile>())
			{
				using Compiler single = new Compiler();
				if (IsSafeRelativePath(source.RelativePath) && single.AddRuleString(source.Text ?? ""))
				{
					valid++;
					compiled.Add(source);
				}
				else
				{
					invalid++;
				}
			}
			if (compiled.Count == 0)
			{
				return new ScanSummary(false, valid, invalid, Array.Empty<RuleHit>(), "No valid YARA rule files.");
			}
			using Compiler compiler = new Compiler();
			// Sources that compile alone can still fail together, and that case returns failure
			// but keeps the counts.
			foreach (SourceFile source in compiled)
			{
				if (!compiler.AddRuleString(source.Text ?? ""))
				{
					return new ScanSummary(false, valid, invalid, Array.Empty<RuleHit>(), "The YARA rule files do not compile together.");
				}
			}
			using CompiledRules rules = compiler.Compile();
			CustomScanner scanner = new CustomScanner(rules, 1, 15);
			try
			{
				return new ScanSummary(true, valid, invalid, scanner.ScanFile(scanPath, new ExternalVariables()).Take(4096).Select(ToRuleHit).ToList(), "");
			}
			finally
			{
				// Runs whether the scan succeeds or throws.
				scanner.Release();
			}
		}
		catch (Exception ex)
		{
			return new ScanSummary(false, valid, invalid, Array.Empty<RuleHit>(), ex.GetBaseException().Message);
		}
	}

	internal static byte[] ReadFrame(Stream stream, int maxLength)
	{
		// A frame is a four-byte length in host byte order followed by that many payload bytes.
		Span<byte> span = stackalloc byte[4];
		int headerLength = ReadFully(stream, span);
		// Zero header bytes means the stream ended between frames. A partial header throws, and so
		// does a length of zero, below zero or over maxLength, before any buffer is allocated.
		if (headerLength == 0)
		{
			return null;
		}
		if (headerLength != span.Length)
		{
			throw new EndOfStreamException(ResourceStringTable.GetText(32));
		}
		int length = BitConverter.ToInt32(span);
		if (length <= 0 || length > maxLength)
		{
			throw new InvalidDataException(ResourceStringTable.GetText(33));
		}
		byte[] array = new byte[length];
		if (ReadFully(stream, array) != array.Length)
		{
			throw new EndOfStreamException(ResourceStringTable.GetText(34));
		}
		return array;
	}

	/// <summary>
	/// Mirrors ReadFrame and flushes so the peer can read the frame at once.
	/// </summary>
	internal static void WriteFrame(Stream stream, byte[] payload, int maxLength)
	{
		if (payload.Length <= 0 || payload.Length > maxLength)
		{
			throw new InvalidDataException(ResourceStringTable.GetText(35));
		}
		Span<byte> destination = stackalloc byte[4];
		BitConverter.TryWriteBytes(destination, payload.Length);
		stream.Write(destination);
		stream.Write(payload);
		stream.Flush();
	}

	/// <summary>
	/// Stream.Read may return fewer bytes than asked, so this loops until the buffer is full or
	/// Read returns 0; a short total means the stream ended.
	/// </summary>
	internal static int ReadFully(Stream stream, Span<byte> buffer)
	{
		int total = 0;
		while (true)
		{
			if (total < buffer.Length)
			{
				int read = stream.Read(buffer.Slice(total));
				if (read == 0)
				{
					break;
				}
				total += read;
				continue;
			}
			break;
		}
		return total;
	}
}
