/*
 * Trims the DICOM store once a size figure passes MaxDBSizeMB times a factor read from resource
 * data. EnforceSizeLimit reads study ids from one query into a list and closes that reader, then
 * hands the ids to DeleteStudy in list order. DeleteStudy reads child rows for the study and
 * passes each to DeleteImageFiles, which removes files, folders and rows and lowers the same size
 * figure that EnforceSizeLimit rechecks. Each method catches its own exceptions and logs them
 * through DGlobals.service, so a failure inside one study does not end the outer loop.
 */
using CodeHelpers;
using DICOMSharp;
using MomentumDICOMService;
using MomentumIPC;
using PelvoNo.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace MomentumDICOMService
{
	public partial class DICOMDB
	{
		internal void EnforceSizeLimit()
		{
			// Both operands are long, so MaxDBSizeMB times the factor is multiplied in 64 bits and
			// a large limit cannot overflow int. When the figure is at or below that product,
			// nothing is logged or deleted.
			long num = InstanceHolder106.Call(this);
			long maxDBSizeMB = MaxDBSizeMB;
			long c = ResourceData.ReadInt32(3208);
			if (num <= maxDBSizeMB * c)
			{
				return;
			}
			string text = StringResources.ReadString(13612);
			int c2 = ResourceData.ReadInt32(3212);
			string text2 = text;
			SingletonHolder036.Invoke(DGlobals.service, (LogLevel)c2, text, text2, StringResources.ReadString(1918), (DICOMEventType)ResourceData.ReadInt32(3216), ResourceData.ReadInt32(3220) != 0, ExceptionHolder107.Error);
			try
			{
				// All ids are copied into the list and the reader is closed before any deletion,
				// so DeleteStudy's own queries on dbHelper run with no reader from this method
				// still open.
				DbDataReader dbDataReader = SingletonHolder028.Invoke(InstanceHolder134.Invoke(dbHelper, StringResources.ReadString(13729)));
				int num2 = ResourceData.ReadInt32(3224);
				List<int> list = SingletonHolder058.Call();
				while (InstanceHolder040.Invoke(dbDataReader))
				{
					InstanceHolder025.Invoke(list, (int)DefaultHolder118.Invoke(dbDataReader, ResourceData.ReadInt32(3228)));
				}
				InstanceHolder222.Invoke(dbDataReader);
				// The size figure is read again on each pass because DeleteImageFiles lowers it,
				// so the loop stops as soon as the store is back under the limit or the list runs
				// out. An empty result skips the loop entirely. The loop moves on whatever
				// DeleteStudy returns.
				while (num2 < InstanceHolder083.Invoke(list) && InstanceHolder106.Call(this) > (long)MaxDBSizeMB * ResourceData.ReadInt32(3236))
				{
					DeleteStudy(InstanceHolder242.Invoke(list, num2));
					num2 += ResourceData.ReadInt32(3232);
				}
			}
			catch (Exception ex)
			{
				// The log text is the exception's own text, extended with the text of the object
				// InstanceHolder312 returns for it when that object is not null.
				string text3 = SingletonHolder044.Invoke(ex);
				if (InstanceHolder312.Invoke(ex) != null)
				{
					text3 = InstanceHolder18.Call(text3, StringResources.ReadString(1207), SingletonHolder044.Invoke(InstanceHolder312.Invoke(ex)));
				}
				string text4 = SingletonHolder080.Call(StringResources.ReadString(13850), text3);
				SingletonHolder036.Invoke(DGlobals.service, (LogLevel)ResourceData.ReadInt32(3240), text4, text4, StringResources.ReadString(2018), (DICOMEventType)ResourceData.ReadInt32(3244), ResourceData.ReadInt32(3248) != 0, ex);
			}
		}

		/// <summary>
		/// Returns a flag that DeleteImageFiles results can only narrow. The first failure stops
		/// the remaining child rows, and the study folder and study row are then left in place.
		/// </summary>
		private bool DeleteStudy(int studyId)
		{
			bool flag = ResourceData.ReadInt32(3252) != 0;
			// The text starts empty, so the error message in the catch can still be built when the
			// failure comes before the study path is known.
			string text = string.Empty;
			try
			{
				DbDataReader dbDataReader = SingletonHolder028.Invoke(InstanceHolder134.Invoke(dbHelper, SingletonHolder080.Call(StringResources.ReadString(13895), DefaultHolder085.Call(ref studyId))));
				if (InstanceHolder070.Invoke(dbDataReader))
				{
					// Only the first row is read, and its two columns give the id passed to
					// ProcessImageRecord and the folder name joined to DBImagesPath.
					bool v = InstanceHolder040.Invoke(dbDataReader);
					int num = (int)DefaultHolder118.Invoke(dbDataReader, ResourceData.ReadInt32(3256));
					string text2 = StringCast.ToStringValue(DefaultHolder118.Invoke(dbDataReader, ResourceData.ReadInt32(3260)));
					InstanceHolder222.Invoke(dbDataReader);
					text = InstanceHolder18.Call(DBImagesPath, StringResources.ReadString(2952), text2);
					dbDataReader = SingletonHolder028.Invoke(InstanceHolder134.Invoke(dbHelper, SingletonHolder080.Call(StringResources.ReadString(14010), DefaultHolder085.Call(ref studyId))));
					// The two lists are filled in step from the same rows, so one index num2 picks
					// matching id and folder name entries.
					List<int> list = SingletonHolder058.Call();
					List<string> list2 = InstanceHolder1222.Call();
					while (InstanceHolder040.Invoke(dbDataReader))
					{
						InstanceHolder025.Invoke(list, (int)DefaultHolder118.Invoke(dbDataReader, ResourceData.ReadInt32(3264)));
						DefaultHolder48.Invoke(list2, StringCast.ToStringValue(DefaultHolder118.Invoke(dbDataReader, ResourceData.ReadInt32(3268))));
					}
					InstanceHolder222.Invoke(dbDataReader);
					int num2 = ResourceData.ReadInt32(3272);
					// The non-short-circuit & evaluates both sides, but with the bool operands the
					// effect is the same: iteration stops once any DeleteImageFiles call returns
					// false.
					while (num2 < InstanceHolder083.Invoke(list) & flag)
					{
						int num3 = InstanceHolder242.Invoke(list, num2);
						string folderName = DefaultHolder68.Invoke(list2, num2);
						string folderPath = InstanceHolder18.Call(text, StringResources.ReadString(2952), folderName);
						flag = DeleteImageFiles(num3, folderPath);
						num2 += ResourceData.ReadInt32(3284);
					}
					// The study folder's contents and the study row are handled only when every
					// child row succeeded, so a partly deleted study keeps its database row.
					if (flag)
					{
						if (InstanceHolder22.Call(text))
						{
							string[] directories = InstanceHolder36.Call(text, StringResources.ReadString(5835));
							int num4 = ResourceData.ReadInt32(3288);
							while (num4 < (int)StringArrayLength.GetStringCount(directories))
							{
								SingletonHolder018.Call(directories[num4]);
								num4 += ResourceData.ReadInt32(3292);
							}
							InstanceHolder28.Call(text);
						}
						int num5 = DefaultHolder75.Invoke(InstanceHolder134.Invoke(dbHelper, SingletonHolder080.Call(StringResources.ReadString(14123), DefaultHolder085.Call(ref studyId))));
					}
					// This runs whenever the first query returned rows, even if flag was cleared
					// above.
					ProcessImageRecord(num, ResourceData.ReadInt32(3296) != 0);
				}
			}
			catch (Exception ex)
			{
				flag = (ResourceData.ReadInt32(3300) != 0);
				string text3 = SingletonHolder044.Invoke(ex);
				if (InstanceHolder312.Invoke(ex) != null)
				{
					text3 = InstanceHolder18.Call(text3, StringResources.ReadString(1207), SingletonHolder044.Invoke(InstanceHolder312.Invoke(ex)));
				}
				string text4 = InstanceHolder1482.Call(StringResources.ReadString(14198), text, StringResources.ReadString(14225), text3);
				SingletonHolder036.Invoke(DGlobals.service, (LogLevel)ResourceData.ReadInt32(3304), text4, text4, StringResources.ReadString(2018), (DICOMEventType)ResourceData.ReadInt32(3308), ResourceData.ReadInt32(3312) != 0, ex);
			}
			return flag;
		}

		/// <summary>
		/// Handles every row for one child id, then the child's folder, and finally issues two more
		/// commands keyed by the same id.
		/// </summary>
		private bool DeleteImageFiles(int id, string directoryPath)
		{
			bool flag = ResourceData.ReadInt32(3316) != 0;
			DbDataReader dbDataReader = null;
			try
			{
				dbDataReader = SingletonHolder028.Invoke(InstanceHolder134.Invoke(dbHelper, SingletonHolder080.Call(StringResources.ReadString(14250), DefaultHolder085.Call(ref id))));
				while (InstanceHolder040.Invoke(dbDataReader))
				{
					string text = StringCast.ToStringValue(DefaultHolder118.Invoke(dbDataReader, ResourceData.ReadInt32(3320)));
					if (InstanceHolder302.Call(text))
					{
						SingletonHolder018.Call(text);
					}
					// z is rebuilt from two parts of the row's path and gets several fixed
					// suffixes. Each derived path is processed only when InstanceHolder302 accepts
					// it.
					string z = InstanceHolder18.Call(InstanceHolder1392.Call(text), StringResources.ReadString(2952), SingletonHolder138.Call(text));
					string text2 = SingletonHolder080.Call(z, StringResources.ReadString(14357));
					if (InstanceHolder302.Call(text2))
					{
						SingletonHolder018.Call(text2);
					}
					string text3 = SingletonHolder080.Call(z, StringResources.ReadString(14378));
					if (InstanceHolder302.Call(text3))
					{
						SingletonHolder018.Call(text3);
					}
					string text4 = SingletonHolder080.Call(z, StringResources.ReadString(14387));
					if (InstanceHolder302.Call(text4))
					{
						SingletonHolder018.Call(text4);
					}
					string text5 = SingletonHolder080.Call(z, StringResources.ReadString(5814));
					if (InstanceHolder302.Call(text5))
					{
						SingletonHolder018.Call(text5);
					}
					// The figure from InstanceHolder106 is passed to InstanceHolder33 after
					// subtracting this row's size column, and this is how EnforceSizeLimit's loop
					// condition can eventually fail.
					InstanceHolder33.Call(this, InstanceHolder106.Call(this) - (int)DefaultHolder118.Invoke(dbDataReader, ResourceData.ReadInt32(3324)));
				}
				InstanceHolder222.Invoke(dbDataReader);
				// The reader is cleared after closing so the catch block does not close it a
				// second time.
				dbDataReader = null;
				if (InstanceHolder22.Call(directoryPath))
				{
					string[] array = InstanceHolder36.Call(directoryPath, StringResources.ReadString(14398));
					// The matching entries are processed one by one only when their count passes a
					// threshold from resource data.
					if (Enumerable.Count(array) > ResourceData.ReadInt32(3328))
					{
						string[] array2 = array;
						int num = ResourceData.ReadInt32(3332);
						while (num < (int)StringArrayLength.GetStringCount(array2))
						{
							SingletonHolder018.Call(array2[num]);
							num += ResourceData.ReadInt32(3336);
						}
					}
					string text5 = SingletonHolder080.Call(directoryPath, StringResources.ReadString(14421));
					if (InstanceHolder302.Call(text5))
					{
						SingletonHolder018.Call(text5);
					}
					InstanceHolder28.Call(directoryPath);
				}
				int num2 = DefaultHolder75.Invoke(InstanceHolder134.Invoke(dbHelper, SingletonHolder080.Call(StringResources.ReadString(14442), DefaultHolder085.Call(ref id))));
				int num3 = DefaultHolder75.Invoke(InstanceHolder134.Invoke(dbHelper, SingletonHolder080.Call(StringResources.ReadString(14515), DefaultHolder085.Call(ref id))));
			}
			catch (Exception ex)
			{
				// If the exception happened while rows were being read, the reader is still open
				// here and is closed before logging.
				if (dbDataReader != null)
				{
					InstanceHolder222.Invoke(dbDataReader);
				}
				flag = (ResourceData.ReadInt32(3340) != 0);
				string text6 = SingletonHolder044.Invoke(ex);
				if (InstanceHolder312.Invoke(ex) != null)
				{
					text6 = InstanceHolder18.Call(text6, StringResources.ReadString(1207), SingletonHolder044.Invoke(InstanceHolder312.Invoke(ex)));
				}
				string text7 = InstanceHolder1482.Call(StringResources.ReadString(14588), directoryPath, StringResources.ReadString(14225), text6);
				SingletonHolder036.Invoke(DGlobals.service, (LogLevel)ResourceData.ReadInt32(3344), text7, text7, StringResources.ReadString(2018), (DICOMEventType)ResourceData.ReadInt32(3348), ResourceData.ReadInt32(3352) != 0, ex);
			}
			return flag;
		}

		/// <summary>
		/// Takes one DateTime from DefaultHolder024 and places six values derived from it into an
		/// object array, each at an index from resource data. It then formats them with a template
		/// string through InstanceHolder15.
		/// </summary>
		private string BuildDatePath()
		{
			DateTime dateTime = DefaultHolder024.Call();
			string c = StringResources.ReadString(14617);
			object[] array = ObjectArrayFactory.CreateObjectArray(ResourceData.ReadInt32(3356));
			array[ResourceData.ReadInt32(3360)] = DefaultHolder045.Call(ref dateTime);
			array[ResourceData.ReadInt32(3364)] = SingletonHolder140.Call(ref dateTime);
			array[ResourceData.ReadInt32(3368)] = DefaultHolder126.Call(ref dateTime);
			array[ResourceData.ReadInt32(3372)] = InstanceHolder133.Call(ref dateTime);
			array[ResourceData.ReadInt32(3376)] = InstanceHolder09.Call(ref dateTime);
			array[ResourceData.ReadInt32(3380)] = InstanceHolder352.Call(ref dateTime);
			return InstanceHolder15.Call(c, array);
		}
	}
}
