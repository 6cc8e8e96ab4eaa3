/*
 * Starts the HD.Scan executable that sits beside the entry assembly in one of three modes: file
 * import, document scan or scanner selection. Each run is exposed as a task that completes with
 * the process exit code wrapped in ScanExitCode. Each public method passes a process factory to
 * WrapProcess, which builds and starts the process only if the token is not already cancelled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace ScanDAL.HDScan;

public class ScanProcessHelper
{
	public const string SCAN = "HD.Scan";

	public const string SCAN_EXE = "HD.Scan.exe";

	private static string GetAssemblyPath()
	{
		return Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location);
	}

	private static string GetHdScanPath()
	{
		return Path.Combine(GetAssemblyPath(), "HD.Scan.exe");
	}

	/// <summary>
	/// Completes the task from the Exited event, which fires only because EnableRaisingEvents is
	/// set before Start. Cancelling the token marks the task cancelled but does not stop the
	/// process; its later exit is then ignored by TrySetResult.
	/// </summary>
	private static Task<ScanExitCode> WrapProcess(CancellationToken cancellationToken, Func<Process> createProcess)
	{
		TaskCompletionSource<ScanExitCode> tcs = new TaskCompletionSource<ScanExitCode>();
		cancellationToken.Register(delegate
		{
			tcs.TrySetCanceled();
		});
		if (cancellationToken.IsCancellationRequested)
		{
			tcs.TrySetCanceled();
			return tcs.Task;
		}
		Process process = createProcess();
		process.EnableRaisingEvents = true;
		process.Exited += delegate
		{
			tcs.TrySetResult(new ScanExitCode(process.ExitCode));
			process.Dispose();
		};
		process.Start();
		return tcs.Task;
	}

	public static Task<ScanExitCode> DoFromFileAsync(string connectionStr, string filePath, int sortId, int iQueue, long aliveId, bool moveToBackupFolder)
	{
		// No token is passed, so this task ends only when the process exits.
		return WrapProcess(CancellationToken.None, () => GetFromFileProc(connectionStr, filePath, sortId, iQueue, aliveId, moveToBackupFolder));
	}

	private static Process GetFromFileProc(string connectionStr, string file, int id, int iQueue, long aliveId, bool moveToBackupFolder)
	{
		Process obj = new Process();
		obj.StartInfo.FileName = GetHdScanPath();
		// Arguments in order are the mode switch, the connection string passed through EncodeTo64,
		// the quoted file path, the sort id, the queue, the alive id, a fixed 0, then --moveBackup
		// only when requested. The null entry is dropped by the Where, so false yields seven
		// tokens.
		obj.StartInfo.Arguments = string.Join(" ", new string[8] { "--file", ScanDALUtils.EncodeTo64(connectionStr), "\"" + file + "\"", id.ToString(), iQueue.ToString(), aliveId.ToString(), "0", moveToBackupFolder ? "--moveBackup" : null }.Where((string? s) => s != null));
		return obj;
	}

	public static Task<ScanExitCode> DoBelegScanAsync(string connectionStr, int iQueue, long aliveId, string scannerGuid, int iDark, int iRotate, int iHelligkeitsOffset)
	{
		return WrapProcess(CancellationToken.None, () => GetBelegScanProc(connectionStr, iQueue, aliveId, scannerGuid, iDark, iRotate, iHelligkeitsOffset));
	}

	private static Process GetBelegScanProc(string connectionStr, int iQueue, long aliveId, string scannerGuid, int iDark, int iRotate, int iHelligkeitsOffset)
	{
		// A blank scanner guid is replaced by 1 before being passed as the fifth argument.
		if (string.IsNullOrWhiteSpace(scannerGuid))
		{
			scannerGuid = "1";
		}
		Process obj = new Process();
		obj.StartInfo.FileName = GetHdScanPath();
		obj.StartInfo.Arguments = string.Join(" ", new string[8] { "--scan", ScanDALUtils.EncodeTo64(connectionStr), iQueue.ToString(), aliveId.ToString(), scannerGuid, iDark.ToString(), iRotate.ToString(), iHelligkeitsOffset.ToString() }.Where((string? s) => s != null));
		return obj;
	}

	public static Task<ScanExitCode> DoScannerSelectionAsync(CancellationToken cancellationToken)
	{
		return WrapProcess(cancellationToken, GetScannerSelectionProc);
	}

	private static Process GetScannerSelectionProc()
	{
		return new Process
		{
			StartInfo = 
			{
				FileName = GetHdScanPath(),
				Arguments = "/selectdevice"
			}
		};
	}
}
