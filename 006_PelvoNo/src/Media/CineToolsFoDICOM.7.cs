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
		/// <summary>
		/// Settings bundle handed to the background worker as its argument.
		/// </summary>
		private class ConversionArgs
		{
			public string InputFile;

			public string OutputFile;

			public bool IsFallbackEnabled;

			public bool IsHighQuality;

			public bool IsOverwrite;

			public string WorkDirectory;

			public VideoCodec Codec;

			public Logger Logger;
		}

		private sealed class FrameLoopState
		{
			public CineToolsFoDICOM Owner;

			public CineToolsFoDICOM.DicomImageInfo Parameters;

			/// <summary>
			/// Renders one frame and stores it at frameIndex in the buffer picked by
			/// Parameters.Mode. Calls for different indices run concurrently.
			/// </summary>
			internal void RenderFrame(int frameIndex)
			{
				DicomImage image = null;
				Bitmap frame = null;
				// Frame 0 reuses the image already loaded in Parameters. Every other frame opens
				// its own DicomImage from Parameters.Path, so parallel calls don't share one image
				// object.
				if (frameIndex == 0)
				{
					frame = Owner.RenderDicomFrame(
						Parameters.Mode,
						Parameters.File,
						Parameters.Image, frameIndex,
						Parameters.OriginalSize,
						Parameters.DisplaySize,
						Parameters.IsCompressed,
						Parameters.DeleteSource,
						Parameters.IsValid);
				}
				else
				{
					try
					{
						image = new DicomImage(
							Parameters.Path, frameIndex);
					}
					catch
					{
					}
					
					// A frame that fails to load leaves a null slot instead of throwing, so
					// consumers must allow gaps.
					if (image != null)
						frame = Owner.RenderDicomFrame(
							Parameters.Mode,
							Parameters.File, image, frameIndex,
							Parameters.OriginalSize,
							Parameters.DisplaySize,
							Parameters.IsCompressed,
							Parameters.DeleteSource,
							Parameters.IsValid);
				}

				if (Parameters.Mode == BatchKind.Decode)
				{
					lock (Owner.decodedFrames)
					{
						if (frame != null)
						{
							// A clone is stored so the rendered bitmap can be disposed here
							// without invalidating the buffer entry.
							Owner.decodedFrames[frameIndex] =
								(Bitmap)frame.Clone();
							frame.Dispose();
						}
						else
							Owner.decodedFrames[frameIndex] = null;
					}
				}
				else if (Parameters.Mode == BatchKind.Convert)
				{
					lock (Owner.convertedFrames)
					{
						if (frame != null)
						{
							Owner.convertedFrames[frameIndex] =
								(Bitmap)frame.Clone();
							frame.Dispose();
						}
						else
							Owner.convertedFrames[frameIndex] = null;
					}
				}
				else if (Parameters.Mode == BatchKind.Stream)
				{
					lock (Owner.frameStreams)
					{
						if (frame != null)
						{
							Owner.frameStreams[frameIndex] =
								new MemoryStream();
							// After Save the stream position is at its end, so readers must rewind
							// before decoding.
							frame.Save(
								Owner.frameStreams[frameIndex],
								ImageFormat.Bmp);
							frame.Dispose();
						}
						else
							Owner.frameStreams[frameIndex] = null;
					}
				}
			}
		}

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
					bool hasExitCode = true;
					if (state != 0)
					{
						if (string.IsNullOrEmpty(WorkDirectory))
							WorkDirectory = StringResources.ReadString(71229);
						// An empty result means success. Any other text is an error message for
						// the caller.
						Result = string.Empty;
						string encoderPath = owner.m_StartupPath + StringResources.ReadString(73509);
						if (File.Exists(encoderPath))
						{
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
						Awaiter = default(TaskAwaiter<int>);
						state = -1;
						State = -1;
					}

					// Only a nonzero exit code produces a message. Zero keeps the empty success
					// result.
					if (hasExitCode)
					{
						int exitCode = awaiter.GetResult();
						if (exitCode != 0)
							Result = StringResources.ReadString(89658) + exitCode.ToString();
					}
					result = Result;
				}
				catch (Exception ex)
				{
					State = -2;
					Result = null;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				Result = null;
				Builder.SetResult(result);
			}

			[DebuggerHidden]
			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
			{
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
