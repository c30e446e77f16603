/*
 * Walks through a fixed series of blocks, each keyed by a StringTable string, then loads the
 * licence. Each block queries an installed or running state and reports failure through the shared
 * queryFailed flag. When that state calls for action, the block gets approval (from a prompt, or
 * from embedded data when prompting is off), passes a permission check, and runs one call.
 * Approval lives in isImageLoaded and isToolbarVisible, and primaryRunning also gates later
 * blocks; all three carry over from block to block. A failed permission check calls ResetSession
 * and abandons everything below, licence loading included.
 */
using System;
using System.Windows.Forms;

using PelvoNo.Constants;
using PelvoNo.Licensing;
using Singletons;

namespace MomentumViewer
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// The blocks run strictly top to bottom, and each one reads the flags as earlier blocks
		/// left them, so reordering blocks changes which prompts appear and which checks run. Every
		/// early return skips all later blocks and the licence load.
		/// </summary>
		private void RunStartupSequence()
		{
			// isImageLoaded starts from an embedded value and serves as the approval flag for the
			// whole sequence. Once it is true, prompt branches skip asking and keep it true, so
			// later actions run subject only to the permission check.
			isImageLoaded = EmbeddedData.ReadInt(14080) != 0;
			// canPrompt is read once. When it is false, every block takes its else branch and sets
			// isImageLoaded straight from embedded data instead of asking.
			bool canPrompt = SingletonHolder91.Invoke();
			// The three prompt templates are read once. Each prompt below is built by
			// SentinelHolder103.Apply from one of them plus the string at 33814 and a string
			// specific to that block.
			string installPrompt = StringTable.ReadString(33814);
			string startPrompt = StringTable.ReadString(33841);
			string repairPrompt = StringTable.ReadString(34147);
			bool primaryRunning = EmbeddedData.ReadInt(14084) != 0;
			bool serviceInstalled;
			bool serviceRunning;
			string setupPath = PathCombiner.Invoke(Holder1273.Invoke(), StringTable.ReadString(34381));
			// Every query below receives queryFailed by ref, and the shown code never sets it back
			// to false. Once a callee sets it true, every block guarded by !queryFailed does
			// nothing unless a later callee clears it.
			bool queryFailed = false;
			// The first block acts only when this query returns false and reports no failure.
			serviceInstalled = Holder107.Invoke(StringTable.ReadString(26750), ref queryFailed);
			if (!serviceInstalled)
			{
				if (!queryFailed)
				{
					if (canPrompt)
					{
						// The prompt is shown only when no earlier answer exists. An earlier
						// approval (isImageLoaded true) or a decline that set isToolbarVisible
						// true both skip it.
						if (!isImageLoaded && !isToolbarVisible)
						{
							// SharedInstanceHolder128 receives the composed prompt, the strings at
							// 1084 and 1108, and an embedded flag; its bool result becomes the
							// approval.
							isImageLoaded = SharedInstanceHolder128.Invoke(SentinelHolder103.Apply(installPrompt, StringTable.ReadString(33814), StringTable.ReadString(34424)), StringTable.ReadString(1084), StringTable.ReadString(1108), EmbeddedData.ReadInt(14088) != 0);
							if (!isImageLoaded)
							{
								// After a decline, isToolbarVisible takes an embedded value. If
								// that value is nonzero, every later prompt branch is skipped and
								// isImageLoaded stays false unless an else branch sets it.
								isToolbarVisible = EmbeddedData.ReadInt(14092) != 0;
							}
						}
					}
					else
					{
						// The embedded value here overwrites any earlier approval, unlike the
						// prompt path, which keeps an existing true.
						isImageLoaded = EmbeddedData.ReadInt(14096) != 0;
					}
					// Approval alone is not enough: PermissionChecker must also pass before the
					// action runs.
					if (isImageLoaded)
					{
						// PermissionChecker receives two embedded flags and
						// NameListHolder104.Names. A false result resets the session and ends the
						// sequence here, so no later block or licence step runs.
						if (!PermissionChecker.Invoke(EmbeddedData.ReadInt(14100) != 0, EmbeddedData.ReadInt(14104) != 0, NameListHolder104.Names))
						{
							ResetSession();
							return;
						}
						// Every block that acts calls Holder0822 with its own string just before
						// the action.
						Holder0822.Invoke(StringTable.ReadString(34491));
						// Holder028 receives setupPath and an embedded flag; nothing here catches
						// an exception it throws.
						string installOutput = Holder028.Invoke(setupPath, EmbeddedData.ReadInt(14108) != 0);
					}
				}
			}
			if (!serviceInstalled)
			{
				serviceRunning = SharedInstanceHolder90.Invoke(StringTable.ReadString(26750), ref queryFailed);
			}
			else
			{
				serviceRunning = SingletonHolder0902.Invoke(StringTable.ReadString(26750), ref queryFailed);
			}
			// This block has no primaryRunning guard because primaryRunning is first set from a
			// query only at the end of it.
			if (!serviceRunning && !queryFailed)
			{
				if (canPrompt)
				{
					if (!isImageLoaded && !isToolbarVisible)
					{
						isImageLoaded = SharedInstanceHolder128.Invoke(SentinelHolder103.Apply(repairPrompt, StringTable.ReadString(33814), StringTable.ReadString(34552)), StringTable.ReadString(1084), StringTable.ReadString(1108), EmbeddedData.ReadInt(14112) != 0);
						if (!isImageLoaded)
						{
							isToolbarVisible = EmbeddedData.ReadInt(14116) != 0;
						}
					}
				}
				else
				{
					isImageLoaded = EmbeddedData.ReadInt(14120) != 0;
				}
				if (isImageLoaded)
				{
					if (!PermissionChecker.Invoke(EmbeddedData.ReadInt(14124) != 0, EmbeddedData.ReadInt(14128) != 0, NameListHolder104.Names))
					{
						ResetSession();
						return;
					}
					try
					{
						Holder0822.Invoke(StringTable.ReadString(34615));
						// FileCopier2 receives the same key as the queries above, plus an embedded
						// integer.
						FileCopier2.Invoke(StringTable.ReadString(26750), EmbeddedData.ReadInt(14132));
					}
					catch (Exception ex)
					{
						// A thrown action is reported through SingletonHolder035. The message
						// joins a block-specific prefix with the exception text, uses an embedded
						// message type, and lets the sequence continue.
						SingletonHolder035.Invoke(PathCombiner.Invoke(StringTable.ReadString(34672), ExceptionMessageFormatter.Apply(ex)), (SplashScreenThreaded.TypeOfMessage)EmbeddedData.ReadInt(14136));
					}
				}
				primaryRunning = SingletonHolder0902.Invoke(StringTable.ReadString(26750), ref queryFailed);
			}
			else
			{
				primaryRunning = serviceRunning;
			}
			// The block for configuredService runs only when Holder0072 returns false for it;
			// configKey then keeps that value.
			string configuredService = InstanceHolder032.Invoke();
			if (!Holder0072.Invoke(configuredService))
			{
				configKey = configuredService;
				serviceRunning = SingletonHolder0902.Invoke(configuredService, ref queryFailed);
				if (!serviceRunning && !queryFailed)
				{
					if (canPrompt && !primaryRunning)
					{
						if (!isImageLoaded && !isToolbarVisible)
						{
							isImageLoaded = SharedInstanceHolder128.Invoke(SentinelHolder103.Apply(repairPrompt, StringTable.ReadString(33814), StringTable.ReadString(34741)), StringTable.ReadString(1084), StringTable.ReadString(1108), EmbeddedData.ReadInt(14140) != 0);
							if (!isImageLoaded)
							{
								isToolbarVisible = EmbeddedData.ReadInt(14144) != 0;
							}
						}
					}
					else
					{
						isImageLoaded = EmbeddedData.ReadInt(14148) != 0;
					}
					if (isImageLoaded)
					{
						// The permission check is required only while primaryRunning is false.
						if (!primaryRunning)
						{
							if (!PermissionChecker.Invoke(EmbeddedData.ReadInt(14152) != 0, EmbeddedData.ReadInt(14156) != 0, NameListHolder104.Names))
							{
								ResetSession();
								return;
							}
						}
						try
						{
							Holder0822.Invoke(StringTable.ReadString(34804));
							// Like FileCopier2 above, SingletonHolder061 takes a key and an
							// embedded integer; exceptions from it are caught below.
							SingletonHolder061.Invoke(configuredService, EmbeddedData.ReadInt(14160));
						}
						catch (Exception ex)
						{
							SingletonHolder035.Invoke(PathCombiner.Invoke(StringTable.ReadString(34861), ExceptionMessageFormatter.Apply(ex)), (SplashScreenThreaded.TypeOfMessage)EmbeddedData.ReadInt(14164));
						}
					}
				}
			}
			string secondSetupPath = PathCombiner.Invoke(Holder1273.Invoke(), StringTable.ReadString(34930));
			// Unlike the earlier blocks, this one acts when the query reports running (true)
			// rather than not running.
			serviceRunning = SingletonHolder0902.Invoke(StringTable.ReadString(34981), ref queryFailed);
			if (serviceRunning && !queryFailed)
			{
				if (canPrompt && !primaryRunning)
				{
					if (!isImageLoaded && !isToolbarVisible)
					{
						isImageLoaded = SharedInstanceHolder128.Invoke(SentinelHolder103.Apply(installPrompt, StringTable.ReadString(33814), StringTable.ReadString(35014)), StringTable.ReadString(1084), StringTable.ReadString(1108), EmbeddedData.ReadInt(14168) != 0);
						if (!isImageLoaded)
						{
							isToolbarVisible = EmbeddedData.ReadInt(14172) != 0;
						}
					}
				}
				else
				{
					isImageLoaded = EmbeddedData.ReadInt(14176) != 0;
				}
				if (isImageLoaded)
				{
					// The && short-circuits, so PermissionChecker is called only when
					// primaryRunning is false.
					if (!primaryRunning && !PermissionChecker.Invoke(EmbeddedData.ReadInt(14180) != 0, EmbeddedData.ReadInt(14184) != 0, NameListHolder104.Names))
					{
						ResetSession();
						return;
					}
					try
					{
						Holder0822.Invoke(StringTable.ReadString(35087));
						SingletonHolder0834.Invoke(StringTable.ReadString(34981), EmbeddedData.ReadInt(14188));
					}
					catch (Exception ex)
					{
						SingletonHolder035.Invoke(PathCombiner.Invoke(StringTable.ReadString(35146), ExceptionMessageFormatter.Apply(ex)), (SplashScreenThreaded.TypeOfMessage)EmbeddedData.ReadInt(14192));
					}
				}
			}
			// This block has no approval step. A true query with no failure leads straight to the
			// permission check, when primaryRunning is false, and then to SingletonHolder45,
			// whatever isImageLoaded holds.
			serviceInstalled = Holder107.Invoke(StringTable.ReadString(34981), ref queryFailed);
			if (serviceInstalled && !queryFailed)
			{
				if (!primaryRunning && !PermissionChecker.Invoke(EmbeddedData.ReadInt(14196) != 0, EmbeddedData.ReadInt(14200) != 0, NameListHolder104.Names))
				{
					ResetSession();
					return;
				}
				Holder0822.Invoke(StringTable.ReadString(35217));
				string uninstallOutput = SingletonHolder45.Invoke(StringTable.ReadString(34981));
				try
				{
					// Each path goes to SingletonHolder054 only when SingletonHolder19 returns
					// true for it. The subfolder, built under oldFolder, is checked after
					// oldFolder has been handled, so its check sees whatever the first call left.
					// Any exception is swallowed by the empty catch.
					string oldFolder = PathCombiner.Invoke(Holder1273.Invoke(), StringTable.ReadString(35284));
					string oldSubFolder = PathCombiner.Invoke(oldFolder, StringTable.ReadString(33595));
					if (SingletonHolder19.Invoke(oldFolder))
					{
						SingletonHolder054.Invoke(oldFolder);
					}
					if (SingletonHolder19.Invoke(oldSubFolder))
					{
						SingletonHolder054.Invoke(oldSubFolder);
					}
				}
				catch
				{
				}
			}
			// The key at 35327 repeats the 34981 pattern: act while running, then remove if
			// installed.
			serviceRunning = SingletonHolder0902.Invoke(StringTable.ReadString(35327), ref queryFailed);
			if (serviceRunning && !queryFailed)
			{
				if (canPrompt && !primaryRunning)
				{
					if (!isImageLoaded && !isToolbarVisible)
					{
						isImageLoaded = SharedInstanceHolder128.Invoke(SentinelHolder103.Apply(installPrompt, StringTable.ReadString(33814), StringTable.ReadString(35364)), StringTable.ReadString(1084), StringTable.ReadString(1108), EmbeddedData.ReadInt(14204) != 0);
						if (!isImageLoaded)
						{
							isToolbarVisible = EmbeddedData.ReadInt(14208) != 0;
						}
					}
				}
				else
				{
					isImageLoaded = EmbeddedData.ReadInt(14212) != 0;
				}
				if (isImageLoaded)
				{
					if (!primaryRunning)
					{
						if (!PermissionChecker.Invoke(EmbeddedData.ReadInt(14216) != 0, EmbeddedData.ReadInt(14220) != 0, NameListHolder104.Names))
						{
							ResetSession();
							return;
						}
					}
					try
					{
						Holder0822.Invoke(StringTable.ReadString(35441));
						SingletonHolder0834.Invoke(StringTable.ReadString(35327), EmbeddedData.ReadInt(14224));
					}
					catch (Exception ex)
					{
						SingletonHolder035.Invoke(PathCombiner.Invoke(StringTable.ReadString(35504), ExceptionMessageFormatter.Apply(ex)), (SplashScreenThreaded.TypeOfMessage)EmbeddedData.ReadInt(14228));
					}
				}
			}
			serviceInstalled = Holder107.Invoke(StringTable.ReadString(35327), ref queryFailed);
			if (serviceInstalled && !queryFailed)
			{
				if (!primaryRunning)
				{
					if (!PermissionChecker.Invoke(EmbeddedData.ReadInt(14232) != 0, EmbeddedData.ReadInt(14236) != 0, NameListHolder104.Names))
					{
						ResetSession();
						return;
					}
				}
				Holder0822.Invoke(StringTable.ReadString(35579));
				SingletonHolder45.Invoke(StringTable.ReadString(35327));
				try
				{
					string oldFolder = PathCombiner.Invoke(Holder1273.Invoke(), StringTable.ReadString(35650));
					string oldSubFolder = PathCombiner.Invoke(oldFolder, StringTable.ReadString(33595));
					if (SingletonHolder19.Invoke(oldFolder))
					{
						SingletonHolder054.Invoke(oldFolder);
					}
					if (SingletonHolder19.Invoke(oldSubFolder))
					{
						SingletonHolder054.Invoke(oldSubFolder);
					}
				}
				catch
				{
				}
			}
			// The key at 26633 gets three steps: an install with secondSetupPath when not
			// installed, a block when not running, then a version check.
			serviceInstalled = Holder107.Invoke(StringTable.ReadString(26633), ref queryFailed);
			if (!serviceInstalled && !queryFailed)
			{
				if (canPrompt && !primaryRunning)
				{
					if (!isImageLoaded && !isToolbarVisible)
					{
						isImageLoaded = SharedInstanceHolder128.Invoke(SentinelHolder103.Apply(installPrompt, StringTable.ReadString(33814), StringTable.ReadString(35697)), StringTable.ReadString(1084), StringTable.ReadString(1108), EmbeddedData.ReadInt(14240) != 0);
						if (!isImageLoaded)
						{
							isToolbarVisible = EmbeddedData.ReadInt(14244) != 0;
						}
					}
				}
				else
				{
					isImageLoaded = EmbeddedData.ReadInt(14248) != 0;
				}
				if (isImageLoaded)
				{
					if (!primaryRunning)
					{
						if (!PermissionChecker.Invoke(EmbeddedData.ReadInt(14252) != 0, EmbeddedData.ReadInt(14256) != 0, NameListHolder104.Names))
						{
							ResetSession();
							return;
						}
					}
					Holder0822.Invoke(StringTable.ReadString(35758));
					// SingletonHolder0644 receives the setup path and an embedded flag; exceptions
					// from it are not caught here.
					string installOutput = SingletonHolder0644.Invoke(secondSetupPath, EmbeddedData.ReadInt(14260) != 0);
				}
			}
			serviceRunning = SingletonHolder0902.Invoke(StringTable.ReadString(26633), ref queryFailed);
			if (!serviceRunning && !queryFailed)
			{
				if (canPrompt && !primaryRunning)
				{
					if (!isImageLoaded && !isToolbarVisible)
					{
						isImageLoaded = SharedInstanceHolder128.Invoke(SentinelHolder103.Apply(startPrompt, StringTable.ReadString(33814), StringTable.ReadString(35813)), StringTable.ReadString(1084), StringTable.ReadString(1108), EmbeddedData.ReadInt(14264) != 0);
						if (!isImageLoaded)
						{
							isToolbarVisible = EmbeddedData.ReadInt(14268) != 0;
						}
					}
				}
				else
				{
					isImageLoaded = EmbeddedData.ReadInt(14272) != 0;
				}
				if (isImageLoaded)
				{
					if (!primaryRunning)
					{
						if (!PermissionChecker.Invoke(EmbeddedData.ReadInt(14276) != 0, EmbeddedData.ReadInt(14280) != 0, NameListHolder104.Names))
						{
							ResetSession();
							return;
						}
					}
					try
					{
						Holder0822.Invoke(StringTable.ReadString(35870));
						SingletonHolder061.Invoke(StringTable.ReadString(26633), EmbeddedData.ReadInt(14284));
					}
					catch (Exception ex)
					{
						SingletonHolder035.Invoke(PathCombiner.Invoke(StringTable.ReadString(35921), ExceptionMessageFormatter.Apply(ex)), (SplashScreenThreaded.TypeOfMessage)EmbeddedData.ReadInt(14288));
					}
				}
			}
			// versionText starts empty, so a throwing read, swallowed by the empty catch, leaves
			// length 0. That fails the test below unless the embedded threshold is negative.
			string versionText = string.Empty;
			try
			{
				versionText = SingletonHolder146.Invoke(StringTable.ReadString(28465), StringTable.ReadString(26633), StringTable.ReadString(35984));
			}
			catch
			{
			}
			// The comparison goes ahead only when the text is longer than an embedded threshold.
			if (StringLength.Apply(versionText) > EmbeddedData.ReadInt(14292))
			{
				// Holder0043 receives the read text converted by IntegerConverter.Apply and the
				// fixed string at 36003 converted by IntegerConverter.Invoke. Only a true result
				// leads on to approval.
				if (Holder0043.Invoke(IntegerConverter.Apply(versionText), IntegerConverter.Invoke(StringTable.ReadString(36003))))
				{
					if (canPrompt && !primaryRunning)
					{
						if (!isImageLoaded && !isToolbarVisible)
						{
							isImageLoaded = SharedInstanceHolder128.Invoke(SentinelHolder103.Apply(startPrompt, StringTable.ReadString(33814), StringTable.ReadString(36012)), StringTable.ReadString(1084), StringTable.ReadString(1108), EmbeddedData.ReadInt(14296) != 0);
							if (!isImageLoaded)
							{
								isToolbarVisible = EmbeddedData.ReadInt(14300) != 0;
							}
						}
					}
					else
					{
						isImageLoaded = EmbeddedData.ReadInt(14304) != 0;
					}
					if (isImageLoaded)
					{
						if (!primaryRunning && !PermissionChecker.Invoke(EmbeddedData.ReadInt(14308) != 0, EmbeddedData.ReadInt(14312) != 0, NameListHolder104.Names))
						{
							ResetSession();
							return;
						}
						try
						{
							int updateResult = SingletonHolder0382.Invoke(StringTable.ReadString(28465), StringTable.ReadString(26633), StringTable.ReadString(36093), StringTable.ReadString(35984), StringTable.ReadString(36124));
						}
						catch (Exception ex)
						{
							SingletonHolder035.Invoke(PathCombiner.Invoke(StringTable.ReadString(36143), ExceptionMessageFormatter.Apply(ex)), (SplashScreenThreaded.TypeOfMessage)EmbeddedData.ReadInt(14316));
						}
					}
				}
			}
			// The key at 36226 repeats the act-while-running, then remove-if-installed pattern.
			serviceRunning = SingletonHolder0902.Invoke(StringTable.ReadString(36226), ref queryFailed);
			if (serviceRunning && !queryFailed)
			{
				if (canPrompt && !primaryRunning)
				{
					if (!isImageLoaded && !isToolbarVisible)
					{
						isImageLoaded = SharedInstanceHolder128.Invoke(SentinelHolder103.Apply(installPrompt, StringTable.ReadString(33814), StringTable.ReadString(36251)), StringTable.ReadString(1084), StringTable.ReadString(1108), EmbeddedData.ReadInt(14320) != 0);
						if (!isImageLoaded)
						{
							isToolbarVisible = EmbeddedData.ReadInt(14324) != 0;
						}
					}
				}
				else
				{
					isImageLoaded = EmbeddedData.ReadInt(14328) != 0;
				}
				if (isImageLoaded)
				{
					if (!primaryRunning)
					{
						if (!PermissionChecker.Invoke(EmbeddedData.ReadInt(14332) != 0, EmbeddedData.ReadInt(14336) != 0, NameListHolder104.Names))
						{
							ResetSession();
							return;
						}
					}
					try
					{
						Holder0822.Invoke(StringTable.ReadString(36320));
						SingletonHolder0834.Invoke(StringTable.ReadString(36226), EmbeddedData.ReadInt(14340));
					}
					catch (Exception ex)
					{
						SingletonHolder035.Invoke(PathCombiner.Invoke(StringTable.ReadString(36375), ExceptionMessageFormatter.Apply(ex)), (SplashScreenThreaded.TypeOfMessage)EmbeddedData.ReadInt(14344));
					}
				}
			}
			serviceInstalled = Holder107.Invoke(StringTable.ReadString(36226), ref queryFailed);
			if (serviceInstalled && !queryFailed)
			{
				if (!primaryRunning)
				{
					if (!PermissionChecker.Invoke(EmbeddedData.ReadInt(14348) != 0, EmbeddedData.ReadInt(14352) != 0, NameListHolder104.Names))
					{
						ResetSession();
						return;
					}
				}
				Holder0822.Invoke(StringTable.ReadString(36442));
				string uninstallOutput = SingletonHolder45.Invoke(StringTable.ReadString(36226));
				try
				{
					string oldFolder = PathCombiner.Invoke(Holder1273.Invoke(), StringTable.ReadString(36505));
					string oldSubFolder = PathCombiner.Invoke(oldFolder, StringTable.ReadString(33595));
					if (SingletonHolder19.Invoke(oldFolder))
					{
						SingletonHolder054.Invoke(oldFolder);
					}
					if (SingletonHolder19.Invoke(oldSubFolder))
					{
						SingletonHolder054.Invoke(oldSubFolder);
					}
				}
				catch
				{
				}
			}
			// thirdSetupPath serves only the install for the key at 36587, which is followed by
			// its not-running block.
			string thirdSetupPath = PathCombiner.Invoke(Holder1273.Invoke(), StringTable.ReadString(36540));
			serviceInstalled = Holder107.Invoke(StringTable.ReadString(36587), ref queryFailed);
			if (!serviceInstalled && !queryFailed)
			{
				if (canPrompt && !primaryRunning)
				{
					if (!isImageLoaded && !isToolbarVisible)
					{
						isImageLoaded = SharedInstanceHolder128.Invoke(SentinelHolder103.Apply(installPrompt, StringTable.ReadString(33814), StringTable.ReadString(36624)), StringTable.ReadString(1084), StringTable.ReadString(1108), EmbeddedData.ReadInt(14356) != 0);
						if (!isImageLoaded)
						{
							isToolbarVisible = EmbeddedData.ReadInt(14360) != 0;
						}
					}
				}
				else
				{
					isImageLoaded = EmbeddedData.ReadInt(14364) != 0;
				}
				if (isImageLoaded)
				{
					if (!primaryRunning && !PermissionChecker.Invoke(EmbeddedData.ReadInt(14368) != 0, EmbeddedData.ReadInt(14372) != 0, NameListHolder104.Names))
					{
						ResetSession();
						return;
					}
					Holder0822.Invoke(StringTable.ReadString(36681));
					string installOutput = SingletonHolder0644.Invoke(thirdSetupPath, EmbeddedData.ReadInt(14376) != 0);
				}
			}
			serviceRunning = SingletonHolder0902.Invoke(StringTable.ReadString(36587), ref queryFailed);
			if (!serviceRunning && !queryFailed)
			{
				if (canPrompt && !primaryRunning)
				{
					if (!isImageLoaded && !isToolbarVisible)
					{
						isImageLoaded = SharedInstanceHolder128.Invoke(SentinelHolder103.Apply(startPrompt, StringTable.ReadString(33814), StringTable.ReadString(36732)), StringTable.ReadString(1084), StringTable.ReadString(1108), EmbeddedData.ReadInt(14380) != 0);
						if (!isImageLoaded)
						{
							isToolbarVisible = EmbeddedData.ReadInt(14384) != 0;
						}
					}
				}
				else
				{
					isImageLoaded = EmbeddedData.ReadInt(14388) != 0;
				}
				if (isImageLoaded)
				{
					if (!primaryRunning)
					{
						if (!PermissionChecker.Invoke(EmbeddedData.ReadInt(14392) != 0, EmbeddedData.ReadInt(14396) != 0, NameListHolder104.Names))
						{
							ResetSession();
							return;
						}
					}
					try
					{
						Holder0822.Invoke(StringTable.ReadString(36785));
						SingletonHolder061.Invoke(StringTable.ReadString(36587), EmbeddedData.ReadInt(14400));
					}
					catch (Exception ex)
					{
						SingletonHolder035.Invoke(PathCombiner.Invoke(StringTable.ReadString(36832), ExceptionMessageFormatter.Apply(ex)), (SplashScreenThreaded.TypeOfMessage)EmbeddedData.ReadInt(14404));
					}
				}
			}
			// The key at 36932 gets the same install, not-running and version steps as the key at
			// 26633, with fourthSetupPath.
			string fourthSetupPath = PathCombiner.Invoke(Holder1273.Invoke(), StringTable.ReadString(36891));
			serviceInstalled = Holder107.Invoke(StringTable.ReadString(36932), ref queryFailed);
			if (!serviceInstalled && !queryFailed)
			{
				if (canPrompt && !primaryRunning)
				{
					if (!isImageLoaded && !isToolbarVisible)
					{
						isImageLoaded = SharedInstanceHolder128.Invoke(SentinelHolder103.Apply(installPrompt, StringTable.ReadString(33814), StringTable.ReadString(36963)), StringTable.ReadString(1084), StringTable.ReadString(1108), EmbeddedData.ReadInt(14408) != 0);
						if (!isImageLoaded)
						{
							isToolbarVisible = EmbeddedData.ReadInt(14412) != 0;
						}
					}
				}
				else
				{
					isImageLoaded = EmbeddedData.ReadInt(14416) != 0;
				}
				if (isImageLoaded)
				{
					if (!primaryRunning && !PermissionChecker.Invoke(EmbeddedData.ReadInt(14420) != 0, EmbeddedData.ReadInt(14424) != 0, NameListHolder104.Names))
					{
						ResetSession();
						return;
					}
					Holder0822.Invoke(StringTable.ReadString(37030));
					string installOutput = SingletonHolder0644.Invoke(fourthSetupPath, EmbeddedData.ReadInt(14428) != 0);
				}
			}
			serviceRunning = SingletonHolder0902.Invoke(StringTable.ReadString(36932), ref queryFailed);
			if (!serviceRunning && !queryFailed)
			{
				if (canPrompt && !primaryRunning)
				{
					if (!isImageLoaded && !isToolbarVisible)
					{
						isImageLoaded = SharedInstanceHolder128.Invoke(SentinelHolder103.Apply(startPrompt, StringTable.ReadString(33814), StringTable.ReadString(37093)), StringTable.ReadString(1084), StringTable.ReadString(1108), EmbeddedData.ReadInt(14432) != 0);
						if (!isImageLoaded)
						{
							isToolbarVisible = EmbeddedData.ReadInt(14436) != 0;
						}
					}
				}
				else
				{
					isImageLoaded = EmbeddedData.ReadInt(14440) != 0;
				}
				if (isImageLoaded)
				{
					if (!primaryRunning)
					{
						if (!PermissionChecker.Invoke(EmbeddedData.ReadInt(14444) != 0, EmbeddedData.ReadInt(14448) != 0, NameListHolder104.Names))
						{
							ResetSession();
							return;
						}
					}
					try
					{
						Holder0822.Invoke(StringTable.ReadString(37148));
						SingletonHolder061.Invoke(StringTable.ReadString(36932), EmbeddedData.ReadInt(14452));
					}
					catch (Exception ex)
					{
						SingletonHolder035.Invoke(PathCombiner.Invoke(StringTable.ReadString(37207), ExceptionMessageFormatter.Apply(ex)), (SplashScreenThreaded.TypeOfMessage)EmbeddedData.ReadInt(14456));
					}
				}
			}
			// Without this reset, versionText would still hold the result read for 26633, and a
			// failing read would reuse it.
			versionText = string.Empty;
			try
			{
				versionText = SingletonHolder146.Invoke(StringTable.ReadString(28465), StringTable.ReadString(36932), StringTable.ReadString(35984));
			}
			catch
			{
			}
			if (StringLength.Apply(versionText) > EmbeddedData.ReadInt(14460))
			{
				if (Holder0043.Invoke(IntegerConverter.Apply(versionText), IntegerConverter.Invoke(StringTable.ReadString(36003))))
				{
					if (canPrompt && !primaryRunning)
					{
						if (!isImageLoaded && !isToolbarVisible)
						{
							isImageLoaded = SharedInstanceHolder128.Invoke(SentinelHolder103.Apply(startPrompt, StringTable.ReadString(33814), StringTable.ReadString(37280)), StringTable.ReadString(1084), StringTable.ReadString(1108), EmbeddedData.ReadInt(14464) != 0);
							if (!isImageLoaded)
							{
								isToolbarVisible = EmbeddedData.ReadInt(14468) != 0;
							}
						}
					}
					else
					{
						isImageLoaded = EmbeddedData.ReadInt(14472) != 0;
					}
					if (isImageLoaded)
					{
						if (!primaryRunning)
						{
							if (!PermissionChecker.Invoke(EmbeddedData.ReadInt(14476) != 0, EmbeddedData.ReadInt(14480) != 0, NameListHolder104.Names))
							{
								ResetSession();
								return;
							}
						}
						try
						{
							int updateResult = SingletonHolder0382.Invoke(StringTable.ReadString(28465), StringTable.ReadString(36932), StringTable.ReadString(36093), StringTable.ReadString(35984), StringTable.ReadString(36124));
						}
						catch (Exception ex)
						{
							SingletonHolder035.Invoke(PathCombiner.Invoke(StringTable.ReadString(37373), ExceptionMessageFormatter.Apply(ex)), (SplashScreenThreaded.TypeOfMessage)EmbeddedData.ReadInt(14484));
						}
					}
				}
			}
			// This global flag is set from embedded data before any licence work starts.
			PelvoNo.Constants.Globals.InvalidCertificatePromptEnabled = EmbeddedData.ReadInt(14488) != 0;
			// SingletonHolder0772 runs outside the try, so an exception from it propagates out of
			// RunStartupSequence.
			SingletonHolder0772.Invoke();
			string licenseError = string.Empty;
			try
			{
				// The try turns a failure of SingletonHolder130 into licenseError text, and the
				// heartbeat is not attached when it throws.
				SingletonHolder130.Invoke();
				// The licence now exists: the heartbeat's handler reaches it.
				Utils.AttachFloatingHeartBeat();
			}
			catch (Exception ex)
			{
				// licenseError starts as the exception message. When SingletonHolder0094 returns
				// non-null for the exception, InstanceHolder096 joins that message, two fixed
				// strings and the inner message into one text.
				licenseError = ExceptionMessageFormatter.Apply(ex);
				if (SingletonHolder0094.Apply(ex) != null)
				{
					licenseError = InstanceHolder096.Invoke(licenseError, StringTable.ReadString(19318), ExceptionMessageFormatter.Apply(SingletonHolder0094.Apply(ex)), StringTable.ReadString(8860));
				}
			}
			// Success is judged by CryptoLicenseTools.license, not by whether the try threw. A
			// null licence reports licenseError, which is empty if nothing threw, and stops. A
			// non-null licence proceeds even if AttachFloatingHeartBeat threw.
			if (CryptoLicenseTools.license == null)
			{
				SingletonHolder035.Invoke(PathCombiner.Invoke(StringTable.ReadString(37476), licenseError), (SplashScreenThreaded.TypeOfMessage)EmbeddedData.ReadInt(14492));
				return;
			}
			// The progress handler is registered before LoadLicense, so OnLicenseProgress is
			// attached for the whole load.
			Holder072.Invoke(new LicenseProgressEvent(OnLicenseProgress));
			LoadLicense(EmbeddedData.ReadInt(14496) != 0);
		}
	}
}
