/*
 * Runs cine conversions asynchronously as explicit state machines that an AsyncTaskMethodBuilder
 * drives for the owning CineToolsFoDICOM. One machine starts an encoder executable found under the
 * owner's startup path and turns its exit code into a string result. The other hands a
 * ConversionArgs to the owner's convertWorker and returns the string the worker produces. Each
 * MoveNext call runs until it reaches an await that has not finished, stores the awaiter and
 * returns. The next call resumes in state 0 and reads the result. ConvertCineStateMachine holds
 * the inputs of a cine conversion: paths, profile, overwrite and delete flags, and codec.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Accord.Video.FFMPEG;
using Dicom;
using Dicom.Imaging;
using Dicom.Log;
using Support;

namespace PelvoNo.Media
{
	public partial class CineToolsFoDICOM
	{
		[StructLayout(LayoutKind.Auto)]
		private struct AviToWebMStateMachine : IAsyncStateMachine
		{
			public int State;

			public AsyncTaskMethodBuilder<string> Builder;

			public string WorkDirectory;

			public CineToolsFoDICOM Owner;

			public string InputFile;

			public string OutputFile;

			private string Result;

			/// <summary>
			/// Kept across the suspension so the resumed MoveNext reads the exit code from the same
			/// awaiter it stored.
			/// </summary>
			private TaskAwaiter<int> Awaiter;

			void IAsyncStateMachine.MoveNext()
			{
				// State 0 means resuming after the encoder process finished. Any other value is
				// the first entry, and -2 marks completion.
				int state = State;
				CineToolsFoDICOM owner = Owner;
				string result;
				try
				{
					TaskAwaiter<int> awaiter = default(TaskAwaiter<int>);
					// Stays true on every path except the missing-encoder one, so GetResult runs
					// only on an awaiter that was actually obtained.
					bool hasExitCode = true;
					if (state != 0)
					{
						if (string.IsNullOrEmpty(WorkDirectory))
							WorkDirectory = StringResources.ReadString(71229);
						// An empty result means success. Any other text is an error message for
						// the caller.
						Result = string.Empty;
						// The resource suffix is appended with no separator added, so the startup
						// path has to supply any trailing separator itself.
						string encoderPath = owner.m_StartupPath + StringResources.ReadString(73509);
						if (File.Exists(encoderPath))
						{
							// The processor count goes into the encoder's arguments, so an 8-core
							// machine passes "8" between the input and work-directory parts.
							string arguments = StringResources.ReadString(73532) + InputFile
								+ StringResources.ReadString(73543) + Environment.ProcessorCount.ToString()
								+ StringResources.ReadString(73566) + WorkDirectory
								+ StringResources.ReadString(73651) + OutputFile
								+ StringResources.ReadString(16543);
							awaiter = RunProcessAsync(encoderPath, arguments).GetAwaiter();
							if (!awaiter.IsCompleted)
							{
								state = 0;
								State = 0;
								Awaiter = awaiter;
								// Passing ref this lets the builder resume this machine when the
								// process exits. Returning here leaves the caller's task pending.
								Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
								return;
							}
						}
						else
						{
							// With no encoder on disk, the result reports the path and no exit
							// code is awaited.
							Result = encoderPath + StringResources.ReadString(22022);
							hasExitCode = false;
						}
					}
					else
					{
						awaiter = Awaiter;
						// Cleared so the stored awaiter does not keep the finished task reachable.
						Awaiter = default(TaskAwaiter<int>);
						state = -1;
						State = -1;
					}

					// Only a nonzero exit code produces a message. Zero keeps the empty success
					// result.
					if (hasExitCode)
					{
						// If the process already finished before the IsCompleted check, the exit
						// code is read here without ever suspending.
						int exitCode = awaiter.GetResult();
						if (exitCode != 0)
							Result = StringResources.ReadString(89658) + exitCode.ToString();
					}
					result = Result;
				}
				catch (Exception ex)
				{
					// An exception from starting the process or from GetResult faults the returned
					// task instead of escaping from MoveNext.
					State = -2;
					Result = null;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				// The local copy already holds the value, so clearing the field does not change
				// what the task returns.
				Result = null;
				Builder.SetResult(result);
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				// Forwards the boxed machine to the builder so that later resumptions act on that
				// copy.
				Builder.SetStateMachine(stateMachine);
			}
		}

		[StructLayout(LayoutKind.Auto)]
		private struct AviToWebMThreadedStateMachine : IAsyncStateMachine
		{
			public int State;

			public AsyncTaskMethodBuilder<string> Builder;

			public string WorkDirectory;

			public CineToolsFoDICOM Owner;

			public string InputFile;

			public string OutputFile;

			private TaskAwaiter<object> Awaiter;

			void IAsyncStateMachine.MoveNext()
			{
				int state = State;
				CineToolsFoDICOM owner = Owner;
				string result;
				try
				{
					TaskAwaiter<object> awaiter;
					if (state != 0)
					{
						if (string.IsNullOrEmpty(WorkDirectory))
							WorkDirectory = StringResources.ReadString(71229);
						// Handlers are attached only while encoderWorkerBusy is false, so repeated
						// calls don't subscribe them twice.
						if (!owner.encoderWorkerBusy)
						{
							// Cancellation support comes from embedded configuration, and any
							// nonzero value turns it on.
							owner.convertWorker.WorkerSupportsCancellation = EmbeddedData.ReadInt32(33036) != 0;
							owner.convertWorker.DoWork += new DoWorkEventHandler(owner.OnConvertDicomDoWork);
							owner.convertWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(owner.OnConvertDicomCompleted);
							owner.encoderWorkerBusy = true;
						}
						// IsHighQuality, IsOverwrite and Codec keep their default values on this
						// path.
						ConversionArgs args = new ConversionArgs
						{
							InputFile = InputFile,
							OutputFile = OutputFile,
							IsFallbackEnabled = EmbeddedData.ReadInt32(33044) != 0,
							WorkDirectory = WorkDirectory,
							Logger = null
						};
						// The await resumes this machine with the object that the worker run
						// produced.
						awaiter = RunWorkerTaskAsync(owner.convertWorker, args).GetAwaiter();
						if (!awaiter.IsCompleted)
						{
							state = 0;
							State = 0;
							Awaiter = awaiter;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
							return;
						}
					}
					else
					{
						awaiter = Awaiter;
						Awaiter = default(TaskAwaiter<object>);
						state = -1;
						State = -1;
					}
					// The worker's result must be a string. Anything else throws here and faults
					// the returned task.
					result = (string)awaiter.GetResult();
				}
				catch (Exception ex)
				{
					State = -2;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				// Unlike the encoder machine, a null worker result is passed through unchanged as
				// the task's value.
				Builder.SetResult(result);
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
				Builder.SetStateMachine(stateMachine);
			}
		}

		[StructLayout(LayoutKind.Auto)]
		private partial struct ConvertCineStateMachine : IAsyncStateMachine
		{
			public int State;

			public AsyncTaskMethodBuilder<ConvertCineRet> Builder;

			public string OutputPath;

			public CineToolsFoDICOM Owner;

			public string InputPath;

			public string ProfileName;

			public bool ForceOverwrite;

			public bool DeleteSource;

			public VideoCodec Codec;

			private TaskAwaiter<object> Awaiter;
		}
	}
}
