/*
 * Converts a multi-frame DICOM file into an animated GIF, and reports through out values whether
 * the file was rejected as blacklisted or needs a PNG fallback instead. After those checks it
 * works out one delay for every frame from the file's timing tags and reads the frame count. It
 * then decodes frames in batches on worker threads into the shared convertedFrames array and
 * appends each batch to the GIF in frame order. One batch is written while the following batch is
 * decoded on secondEncodeThread, which is joined before its frames are read. On any failure after
 * the output is opened, the partial GIF is deleted and false is returned.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Drawing;

using System.IO;
using Dicom;
using Dicom.Imaging;

using BumpKit;

using PelvoNo.Logging;

namespace PelvoNo.Media {
	public partial class CineToolsFoDICOM {

		public bool ConvertDICOMFileToGIF( string strDICOMFile, string strOutputGIF, bool bAnonymous, out BlacklistedDicom BD, out FallbackDicom FD ) {
			bool bSuccessfulExport = false;
			BD = BlacklistedDicom.NotBlacklisted;
			FD = FallbackDicom.NoFallbackNeeded;

			FileStream fs = null;
			DicomFile dcmFile = null;
			try {
				dcmFile = DicomFile.Open( strDICOMFile, FileReadOption.ReadAll );

				bSuccessfulExport = ( dcmFile != null );
				if( !bSuccessfulExport ) {
					MomentumTools.LogError( Exceptions.INTERNAL_ERROR, Exceptions.CONVERT_CINE_FAILED );
					// Returning here or at the checks below skips the cleanup at the end, so an
					// existing output file is left untouched.
					return bSuccessfulExport;
				}

				BD = MediaUtilsFoDICOM.IsBlacklistedDicom( dcmFile );
				bSuccessfulExport = ( BD == BlacklistedDicom.NotBlacklisted );
				if( !bSuccessfulExport ) {
					string strFailureReason = Exceptions.CONVERT_CINE_FAILED + " - " + BD.ToString();
					MomentumTools.LogError( Exceptions.INTERNAL_ERROR, strFailureReason );
					return bSuccessfulExport;
				}

				FD = MediaUtilsFoDICOM.IsFallbackDicom( dcmFile );
				if( FD == FallbackDicom.PngFallback ) {
					// RenderDicomImage overwrites both BD and FD. Its bitmap is used only for the
					// outcome and is disposed at once.
					Bitmap bitmap = MediaUtils.RenderDicomImage( strDICOMFile, out BD, out FD, 0 );
					// If the render produced no image but still reports a PNG fallback, the
					// fallback is cleared so the GIF conversion goes ahead. If it did produce one,
					// FD keeps the render's verdict and the check below decides.
					if( ( bitmap == null ) && ( FD == FallbackDicom.PngFallback ) ) {
						FD = FallbackDicom.NoFallbackNeeded;
					}

					if( bitmap != null ) {
						bitmap.Dispose();
						bitmap = null;
					}
				}

				bSuccessfulExport = ( FD == FallbackDicom.NoFallbackNeeded );
				if( !bSuccessfulExport ) {
					return bSuccessfulExport;
				}

				if( File.Exists( strOutputGIF ) ) {
					File.Delete( strOutputGIF );
				}

				fs = new FileStream( path: strOutputGIF, mode: FileMode.Create );
				DicomImage di = new DicomImage( fileName: strDICOMFile, frame: 0 );
				// The encoder is disposed when this using block ends, before the finally block
				// below disposes fs, so it finishes writing to a stream that is still open.
				using( GifEncoder gif = new GifEncoder( fs, di.Width, di.Height, null ) ) {
					decimal dCineRate = 0;
					string strCineRate = String.Empty;

					if( dcmFile.Dataset.Contains( DicomTag.FrameTime ) ) {
						if( !dcmFile.Dataset.TryGetSingleValue<string>( DicomTag.FrameTime, out strCineRate ) ) {
							strCineRate = String.Empty;
						}

						if( !String.IsNullOrEmpty( strCineRate ) ) {
							// FrameTime is parsed with the invariant culture as milliseconds per
							// frame, so "40.5" gives 40.5 ms on any locale. Unparsable text leaves
							// 0, which falls through to CineRate.
							if( !Decimal.TryParse( strCineRate, NumberStyles.Number, CultureInfo.InvariantCulture, out dCineRate ) ) {
								dCineRate = 0;
							}
						}
					}

					TimeSpan delay;
					if( dCineRate != 0 ) {
						delay = TimeSpan.FromMilliseconds( Decimal.ToDouble( dCineRate ) );
					} else {
						int iCineRate = 0;
						if( dcmFile.Dataset.Contains( DicomTag.CineRate ) ) {
							if( !dcmFile.Dataset.TryGetSingleValue<int>( DicomTag.CineRate, out iCineRate ) ) {
								iCineRate = 0;
							}
						}

						if( iCineRate > 0 ) {
							// CineRate is frames per second and is converted to double to avoid
							// integer division. For example, 30 gives 1000 / 30 ≈ 33.33 ms, and
							// with no usable rate the delay is 33 ms.
							delay = TimeSpan.FromMilliseconds( 1000 / Convert.ToDouble( iCineRate ) );
						} else {
							delay = TimeSpan.FromMilliseconds( 33 );
						}
					}

					int iTotalFrames = 0;
					if( dcmFile.Dataset.Contains( DicomTag.PixelData ) ) {
						if( dcmFile.Dataset.Contains( DicomTag.NumberOfFrames ) ) {
							// If PixelData is present but NumberOfFrames is absent, iTotalFrames
							// stays 0 and the batch loop below does not run.
							if( dcmFile.Dataset.TryGetSingleValue<int>( DicomTag.NumberOfFrames, out iTotalFrames ) ) {
								if( m_ShowProgress ) {
									m_Tools.SetProgressBarMax( iTotalFrames );
								}
								string progressTitle = Exceptions.PERFORMING_CONVERSIONS + iTotalFrames.ToString();
								Log.Error( LogLevel.Trace, progressTitle, progressTitle );
							} else {
								bSuccessfulExport = ( 1 == 0 );
								string numOfFramesWarning = Exceptions.CONVERT_CINE_PROBLEM_WITH_NUM_OF_FRAMES + DicomTag.NumberOfFrames.ToString();
								Log.Error( LogLevel.Warning, numOfFramesWarning, numOfFramesWarning );
							}
						}
					} else {
						bSuccessfulExport = ( 1 == 0 );
						MomentumTools.LogError( Exceptions.INTERNAL_ERROR, Exceptions.NO_ACCESS_TO_PIXEL_DATA );
					}

					SizeF OriginalSize = new SizeF( 0, 0 );
					Size ThumbnailSize = new Size();
					Size ScaledSize = new Size();

					ThumbnailSize.Width = PublicMethods.ICON_THUMBNAIL_SIZE;
					ThumbnailSize.Height = PublicMethods.ICON_THUMBNAIL_SIZE;
					if( bSuccessfulExport ) {
						// The loop reads this field by absolute frame index, so it needs one slot
						// per frame.
						convertedFrames = new Bitmap[ iTotalFrames ];

						if( OriginalSize.Width == 0 || OriginalSize.Height == 0 ) {
							OriginalSize.Width = di.Width;
							OriginalSize.Height = di.Height;
						}

						// Both branches set ScaledSize to the thumbnail dimensions.
						if( OriginalSize.Width > ThumbnailSize.Width || OriginalSize.Height > ThumbnailSize.Height ) {
							Size LimitedSize = new Size( width: ThumbnailSize.Width, height: ThumbnailSize.Height );

							ScaledSize.Width = LimitedSize.Width;
							ScaledSize.Height = LimitedSize.Height;
						} else {
							ScaledSize.Width = ThumbnailSize.Width;
							ScaledSize.Height = ThumbnailSize.Height;
						}
					}

					int iProcessingEnd = 0;
					int iFramesAdded = 0;
					// A configured batch size of zero or less uses the default size.
					int iBatchSize = ( this.m_FrameBatchSize <= 0 ) ? PublicMethods.DefaultBatchSize() : this.m_FrameBatchSize;
					int iBatchHigh = 0;
					int iBatchLow = 0;
					int iNextLow = 0;
					int iNextBatchSize = 0;
					int iNextBatchLow = 0;
					int iNextHigh = 0;
					bool bProcessingNext = false;
					bool bFinalBatch = false;

					// Trace with 25 frames and a batch size of 10. Pass 1 decodes [0,10), starts
					// [10,20) in the background and writes [0,10). Pass 2 joins it, marks the
					// final batch [20,25) and writes [10,20). Pass 3 decodes and writes [20,25),
					// then breaks.
					while( ( bSuccessfulExport ) && ( iFramesAdded < iTotalFrames ) ) {
						if( bProcessingNext ) {
							this.secondEncodeThread.Join();
							this.secondEncodeThread = null;
							iProcessingEnd = iNextHigh;
							iBatchHigh = iTotalFrames - iProcessingEnd;
							if( iBatchHigh > iBatchSize ) {
								iBatchHigh = iBatchSize;
							} else {
								bFinalBatch = true;
							}
							iBatchLow = iProcessingEnd;
						}

						if( iProcessingEnd == 0 ) {
							iBatchHigh = iTotalFrames - iBatchLow;
							if( iBatchHigh > iBatchSize ) {
								iBatchHigh = iBatchSize;
							} else {
								bFinalBatch = true;
							}
						}
						iNextLow = iBatchLow + iBatchHigh;

						// Width carries the first frame index of the batch and Height the end
						// index, which is exclusive.
						DicomImageInfo batchInfo = new DicomImageInfo {
							Mode = BatchKind.BulkExportToPNG,
							Width = iBatchLow,
							Height = iNextLow,
							Path = strDICOMFile,
							File = dcmFile,
							Image = di,
							OriginalSize = ScaledSize,
							DisplaySize = ThumbnailSize,
							IsCompressed = bAnonymous,
							IsValid = true,
							DeleteSource = false
						};
						Thread thInstance = new Thread( new ParameterizedThreadStart( ProcessFramesParallel ) );
						thInstance.IsBackground = true;

						// Only a pass that writes its own batch decodes it here. A "next" pass
						// leaves the batch after it to the pass that follows, so no range is
						// decoded by two threads at once.
						if( !bProcessingNext ) {
							encodeThread = thInstance;
							encodeThread.Start( batchInfo );
							encodeThread.Join();
							encodeThread = null;
							iProcessingEnd = iNextLow;
						}

						// The look-ahead thread is started but not joined here. The next pass
						// joins it before reading its frames.
						if( ( !bProcessingNext ) && ( !bFinalBatch ) ) {
							iNextBatchSize = iTotalFrames - iProcessingEnd;
							if( iNextBatchSize > iBatchSize ) {
								iNextBatchSize = iBatchSize;
							} else {
								bFinalBatch = true;
							}
							iNextBatchLow = iProcessingEnd;
							iNextHigh = iNextBatchLow + iNextBatchSize;

							batchInfo = new DicomImageInfo {
								Mode = BatchKind.BulkExportToPNG,
								Width = iNextBatchLow,
								Height = iNextHigh,
								Path = strDICOMFile,
								File = dcmFile,
								Image = null,
								OriginalSize = ScaledSize,
								DisplaySize = ThumbnailSize,
								IsCompressed = bAnonymous,
								IsValid = false,
								DeleteSource = true
							};
							thInstance = new Thread( new ParameterizedThreadStart( ProcessFramesParallel ) );
							thInstance.IsBackground = true;
							secondEncodeThread = thInstance;
							secondEncodeThread.Start( batchInfo );
						}

						int iFrameStart;
						int iFrameEnd;
						// A "next" pass writes the range the background thread decoded. Otherwise
						// it writes the batch just decoded in this pass.
						if( bProcessingNext ) {
							iFrameStart = iNextBatchLow;
							iFrameEnd = iNextHigh;
						} else {
							iFrameStart = iBatchLow;
							iFrameEnd = iNextLow;
						}

						int iFramesBefore = iFramesAdded;
						for( int iFrameIndex = iFrameStart; iFrameIndex < iFrameEnd; iFrameIndex++ ) {
							try {
								// Empty slots are skipped and not counted. A frame is disposed and
								// its slot cleared in the finally block whether AddFrame succeeds
								// or throws.
								if( convertedFrames[ iFrameIndex ] != null ) {
									gif.AddFrame( convertedFrames[ iFrameIndex ], 0, 0, delay );

									iFramesAdded++;

									if( m_ShowProgress ) {
										this.m_Tools.StepProgressBar();
									}
								}
							} catch( Exception exc ) {
								// A failing frame does not stop the rest of this batch. The while
								// condition ends the loop after the batch.
								bSuccessfulExport = ( 1 == 0 );
								MomentumTools.LogError( Exceptions.INTERNAL_ERROR, exc.ToString() );
							} finally {
								if( convertedFrames[ iFrameIndex ] != null ) {
									convertedFrames[ iFrameIndex ].Dispose();
									convertedFrames[ iFrameIndex ] = null;
								}
							}
						}

						// A batch that adds no frames at all fails the whole export.
						if( iFramesAdded == iFramesBefore ) {
							bSuccessfulExport = ( 1 == 0 );
							MomentumTools.LogError( Exceptions.INTERNAL_ERROR, Exceptions.UNKNOWN_ERROR_ADDING_FRAMES );
						}

						// Forces a full collection between batches, so the garbage from the batch
						// just written is collected before the next batch is decoded.
						GC.Collect( GC.MaxGeneration, GCCollectionMode.Forced );

						// The loop ends once the final batch has been written, not when it is
						// only known or started.
						if( bFinalBatch && ( iFrameEnd == iTotalFrames ) ) {
							break;
						}

						bProcessingNext = ( bProcessingNext == false );
					}
				}
			} catch( Exception exc ) {
				bSuccessfulExport = ( 1 == 0 );
				MomentumTools.LogError( Exceptions.INTERNAL_ERROR, exc.ToString() );
			} finally {
				if( fs != null ) {
					fs.Dispose();
				}
			}

			// On failure, the partly written GIF is removed. An error while deleting it is logged
			// rather than thrown, so the method still returns false.
			if( !bSuccessfulExport ) {
				try {
					if( File.Exists( strOutputGIF ) ) {
						File.Delete( strOutputGIF );
					}
				} catch( Exception exc ) {
					MomentumTools.LogError( Exceptions.FRAME_ADD_FAILURE + " - " + strOutputGIF, exc.ToString() );
				}
			}

			return bSuccessfulExport;
		}

		public static bool IsCine( DicomFile df ) {
			// Returns true if either timing tag is present. The non-short-circuit | evaluates both
			// Contains calls.
			return ( ( df.Dataset.Contains( DicomTag.CineRate ) ) | ( df.Dataset.Contains( DicomTag.FrameTime ) ) );
		}

	}
}
