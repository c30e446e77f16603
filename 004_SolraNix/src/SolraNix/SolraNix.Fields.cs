using System;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using log4net;
using Helpers;

namespace SolraNix
{
    public partial class SolraNix : ServiceBase
    {
        #region private_string_parse_functions
		/// <summary>
		/// Cuts a fixed-length value into pieces and joins them with separators. The layout depends
		/// on connectionMode and on the exact length, and any length that matches no branch is
		/// returned unchanged.
		/// </summary>
		private string FormatField(string message)
		{
			string result;
			// Positions, lengths, array sizes and slots all come from embedded tables, so a change
			// to those tables changes every layout here.
			Func<int, int> num = EmbeddedData.ReadInt32;
			Func<int, string> text = EmbeddedStrings.ReadString;
			// Substring throws ArgumentOutOfRangeException when start plus length runs past the
			// message, so each read start and length must fit the length its branch tests for.
			Func<int, int, string> part = (startKey, lengthKey) => message.Substring(num(startKey), num(lengthKey));

			// Mode 0 has its own three lengths and separators. Every other mode falls through to
			// the length checks below.
			if (connectionMode == 0)
			{
				if (message.Length == num(3444))
				{
					// The array size must exceed every slot read for this branch, or the store
					// throws IndexOutOfRangeException. Unset slots are null and String.Concat
					// treats them as empty.
					string[] tmpList = new string[num(3448)];
					tmpList[num(3452)] = part(3456, 3460);
					tmpList[num(3464)] = text(18762);
					tmpList[num(3468)] = part(3472, 3476);
					tmpList[num(3480)] = text(18762);
					tmpList[num(3484)] = part(3488, 3492);
					tmpList[num(3496)] = text(18765);
					tmpList[num(3500)] = part(3504, 3508);
					tmpList[num(3512)] = text(18768);
					tmpList[num(3516)] = part(3520, 3524);
					tmpList[num(3528)] = text(18768);
					tmpList[num(3532)] = part(3536, 3540);
					result = String.Concat(tmpList);
				}
				else if (message.Length == num(3544))
				{
					string[] tmpList = new string[num(3548)];
					tmpList[num(3552)] = part(3556, 3560);
					tmpList[num(3564)] = text(18762);
					tmpList[num(3568)] = part(3572, 3576);
					tmpList[num(3580)] = text(18762);
					tmpList[num(3584)] = part(3588, 3592);
					tmpList[num(3596)] = text(18771);
					result = String.Concat(tmpList);
				}
				else if (message.Length == num(3600))
				{
					string[] tmpList = new string[num(3604)];
					tmpList[num(3608)] = text(18790);
					tmpList[num(3612)] = part(3616, 3620);
					tmpList[num(3624)] = text(18768);
					tmpList[num(3628)] = part(3632, 3636);
					tmpList[num(3640)] = text(18768);
					tmpList[num(3644)] = part(3648, 3652);
					result = String.Concat(tmpList);
				}
				else
					result = message;
			}
			else if (message.Length == num(3656))
			{
				string[] tmpList = new string[num(3660)];
				tmpList[num(3664)] = part(3668, 3672);
				tmpList[num(3676)] = text(3014);
				tmpList[num(3680)] = part(3684, 3688);
				tmpList[num(3692)] = text(3014);
				tmpList[num(3696)] = part(3700, 3704);
				tmpList[num(3708)] = text(18765);
				tmpList[num(3712)] = part(3716, 3720);
				tmpList[num(3724)] = text(18768);
				tmpList[num(3728)] = part(3732, 3736);
				tmpList[num(3740)] = text(18768);
				tmpList[num(3744)] = part(3748, 3752);
				result = String.Concat(tmpList);
			}
			else if (message.Length == num(3756))
			{
				string[] tmpList = new string[num(3760)];
				tmpList[num(3764)] = part(3768, 3772);
				tmpList[num(3776)] = text(3014);
				tmpList[num(3780)] = part(3784, 3788);
				tmpList[num(3792)] = text(3014);
				tmpList[num(3796)] = part(3800, 3804);
				result = String.Concat(tmpList);
			}
			else if (message.Length == num(3808))
			{
				string[] tmpList = new string[num(3812)];
				tmpList[num(3816)] = text(18813);
				tmpList[num(3820)] = part(3824, 3828);
				tmpList[num(3832)] = text(18768);
				tmpList[num(3836)] = part(3840, 3844);
				tmpList[num(3848)] = text(18768);
				tmpList[num(3852)] = part(3856, 3860);
				result = String.Concat(tmpList);
			}
			else
				result = message;

			return result;
		}
        #endregion

        private bool ContainsEntry(string payload)
        {
            // Starts from one stored flag and switches to a second one when any archiveFolders
            // entry occurs in payload. Later matches set the same value, so duplicates change
            // nothing.
            bool result = EmbeddedData.ReadInt32(3864) != 0;
            foreach (string filterElement in archiveFolders)
                if (payload.Contains(filterElement))
                    result = EmbeddedData.ReadInt32(3872) != 0;
            return result;
        }
    }
}
