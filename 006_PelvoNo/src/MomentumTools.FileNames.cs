/*
 * Breaks a received site-file path string into an input directory, an AWS bucket name, an object
 * folder, a bucket name and a prefix; it also strips characters from file names and builds unused
 * file names inside a folder. SplitDatedFileName first rewrites several resource strings into the
 * single string from resource 2020, then shortens the path. After that it slices the path on
 * characters read from EmbeddedData, along one of two layouts chosen by useActiveBucket.
 * SanitizeFileName and GetTempFileNameInFolder each stand alone, and the three methods share no
 * state. Every character set, marker and length they use comes from StringResources or
 * EmbeddedData, not from literals.
 */
using System;
using System.IO;
using System.Linq;
using Support;
#pragma warning disable 1591

namespace PelvoNo
{
    public partial class MomentumTools
    {
        /// <summary>
        /// Fills all five out values from one path string in a fixed order: first normalize the
        /// text, then shorten it, then optionally peel off a prefix, then slice it by layout.
        /// </summary>
        private static void SplitDatedFileName(string dirOriginalSiteFileReceived, bool useActiveBucket, out string dirInput, out string awsBucketName, out string awsObjectFolder, out string bucketName, out string prefix, bool fromMultiSiteBackupReceiverSvc = false)
        {
            // Every out value is cleared before any other work. The early return on empty input,
            // and any branch that never assigns a value, therefore leave empty strings rather than
            // nulls.
            prefix = string.Empty;
            awsObjectFolder = string.Empty;
            bucketName = string.Empty;
            dirInput = string.Empty;
            awsBucketName = string.Empty;

            // Every occurrence of resource 2023 is removed and the result trimmed before the
            // emptiness check. Input made only of that text and whitespace returns with all
            // outputs empty.
            dirOriginalSiteFileReceived = StaticHolder027.Trim(SingletonHolder1113.Replace(dirOriginalSiteFileReceived, StringResources.ReadString(2023), string.Empty));

            if (InstanceHolder028.IsNullOrEmpty(dirOriginalSiteFileReceived))
            {
                return;
            }

            // Resource 2026 is rewritten to resource 2020 first, so the containment test that
            // follows already sees the unified marker.
            if (SingletonHolder150.Contains(dirOriginalSiteFileReceived, StringResources.ReadString(2026)))
            {
                dirOriginalSiteFileReceived = SingletonHolder1113.Replace(dirOriginalSiteFileReceived, StringResources.ReadString(2026), StringResources.ReadString(2020));
            }

            // Which further strings are folded into resource 2020 depends on whether that marker
            // is already present. The else branch also folds resource 2039 and runs the
            // replacements in a different order.
            if (SingletonHolder150.Contains(dirOriginalSiteFileReceived, StringResources.ReadString(2020)))
            {
                if (SingletonHolder150.Contains(dirOriginalSiteFileReceived, StringResources.ReadString(2031)))
                {
                    dirOriginalSiteFileReceived = SingletonHolder1113.Replace(dirOriginalSiteFileReceived, StringResources.ReadString(2031), StringResources.ReadString(2020));
                }
                if (SingletonHolder150.Contains(dirOriginalSiteFileReceived, StringResources.ReadString(688)))
                {
                    dirOriginalSiteFileReceived = SingletonHolder1113.Replace(dirOriginalSiteFileReceived, StringResources.ReadString(688), StringResources.ReadString(2020));
                }
                if (SingletonHolder150.Contains(dirOriginalSiteFileReceived, StringResources.ReadString(2036)))
                {
                    dirOriginalSiteFileReceived = SingletonHolder1113.Replace(dirOriginalSiteFileReceived, StringResources.ReadString(2036), StringResources.ReadString(2020));
                }
            }
            else
            {
                if (SingletonHolder150.Contains(dirOriginalSiteFileReceived, StringResources.ReadString(2039)))
                {
                    dirOriginalSiteFileReceived = SingletonHolder1113.Replace(dirOriginalSiteFileReceived, StringResources.ReadString(2039), StringResources.ReadString(2020));
                }
                if (SingletonHolder150.Contains(dirOriginalSiteFileReceived, StringResources.ReadString(2036)))
                {
                    dirOriginalSiteFileReceived = SingletonHolder1113.Replace(dirOriginalSiteFileReceived, StringResources.ReadString(2036), StringResources.ReadString(2020));
                }
                if (SingletonHolder150.Contains(dirOriginalSiteFileReceived, StringResources.ReadString(2031)))
                {
                    dirOriginalSiteFileReceived = SingletonHolder1113.Replace(dirOriginalSiteFileReceived, StringResources.ReadString(2031), StringResources.ReadString(2020));
                }
                if (SingletonHolder150.Contains(dirOriginalSiteFileReceived, StringResources.ReadString(688)))
                {
                    dirOriginalSiteFileReceived = SingletonHolder1113.Replace(dirOriginalSiteFileReceived, StringResources.ReadString(688), StringResources.ReadString(2020));
                }
            }

            // The path is shortened to a length read from EmbeddedData before any slicing, so
            // every later index refers to the shortened text.
            dirOriginalSiteFileReceived = ShortenPath(dirOriginalSiteFileReceived, EmbeddedData.ReadInt32(1680));

            // Without the marker there is nothing to split. The whole normalized path becomes
            // dirInput, and the other outputs stay empty.
            if (!SingletonHolder150.Contains(dirOriginalSiteFileReceived, StringResources.ReadString(2020)))
            {
                dirInput = dirOriginalSiteFileReceived;
            }
            else
            {
                // Only callers that pass fromMultiSiteBackupReceiverSvc get a prefix. A character
                // at a fixed position is removed when it matches an embedded value, and the
                // segment bounded by the first delimiter becomes the prefix. The path is cut past
                // that delimiter only when the prefix holds a value; otherwise the prefix is reset
                // to empty.
                if (fromMultiSiteBackupReceiverSvc)
                {
                    if (StaticHolder092.CharAt(dirOriginalSiteFileReceived, EmbeddedData.ReadInt32(1684)) == EmbeddedData.ReadInt32(1688))
                    {
                        dirOriginalSiteFileReceived = SingletonHolder0062.Remove(dirOriginalSiteFileReceived, EmbeddedData.ReadInt32(1692), EmbeddedData.ReadInt32(1696));
                    }
                    prefix = SharedHolder42.Substring(dirOriginalSiteFileReceived, EmbeddedData.ReadInt32(1700), SingletonHolder030.IndexOf(dirOriginalSiteFileReceived, (char)EmbeddedData.ReadInt32(1704)));
                    if (SingletonHolder1132.HasValue(prefix))
                    {
                        dirOriginalSiteFileReceived = StaticHolder0162.Mid(dirOriginalSiteFileReceived, SingletonHolder030.IndexOf(dirOriginalSiteFileReceived, (char)EmbeddedData.ReadInt32(1708)) + EmbeddedData.ReadInt32(1712), StaticHolder1363.Length(dirOriginalSiteFileReceived));
                    }
                    else
                    {
                        prefix = string.Empty;
                    }
                }

                string rest;
                // In the useActiveBucket layout, the first segment is dirInput and the next is
                // awsBucketName. Anything after that becomes awsObjectFolder, which may be split
                // again to yield bucketName.
                if (useActiveBucket)
                {
                    dirInput = SharedHolder42.Substring(dirOriginalSiteFileReceived, EmbeddedData.ReadInt32(1716), SingletonHolder030.IndexOf(dirOriginalSiteFileReceived, (char)EmbeddedData.ReadInt32(1720)));
                    rest = InstanceHolder96.Substring(dirOriginalSiteFileReceived, SingletonHolder030.IndexOf(dirOriginalSiteFileReceived, (char)EmbeddedData.ReadInt32(1724)) + EmbeddedData.ReadInt32(1728));
                    // When rest has no further delimiter, all of it is taken as the AWS bucket
                    // name and the folder stays empty.
                    if (rest.Contains((char)EmbeddedData.ReadInt32(1732)))
                    {
                        awsBucketName = SharedHolder42.Substring(rest, EmbeddedData.ReadInt32(1736), SingletonHolder030.IndexOf(rest, (char)EmbeddedData.ReadInt32(1740)));
                        awsObjectFolder = InstanceHolder96.Substring(rest, SingletonHolder030.IndexOf(rest, (char)EmbeddedData.ReadInt32(1744)) + EmbeddedData.ReadInt32(1748));
                        // The folder is split only when it is longer than an embedded minimum and
                        // holds the delimiter. bucketName gets the part after the delimiter, and
                        // the folder keeps the bounded part.
                        if (StaticHolder1363.Length(awsObjectFolder) > EmbeddedData.ReadInt32(1752))
                        {
                            if (awsObjectFolder.Contains((char)EmbeddedData.ReadInt32(1756)))
                            {
                                bucketName = InstanceHolder96.Substring(awsObjectFolder, SingletonHolder030.IndexOf(awsObjectFolder, (char)EmbeddedData.ReadInt32(1760)) + EmbeddedData.ReadInt32(1764));
                                awsObjectFolder = SharedHolder42.Substring(awsObjectFolder, EmbeddedData.ReadInt32(1768), SingletonHolder030.IndexOf(awsObjectFolder, (char)EmbeddedData.ReadInt32(1772)));
                            }
                        }
                    }
                    else
                    {
                        awsBucketName = rest;
                    }
                }
                else
                {
                    // In the other layout the AWS bucket name comes first. How the remainder
                    // splits depends on how many delimiter characters CountChar finds in it.
                    awsBucketName = SharedHolder42.Substring(dirOriginalSiteFileReceived, EmbeddedData.ReadInt32(1776), SingletonHolder030.IndexOf(dirOriginalSiteFileReceived, (char)EmbeddedData.ReadInt32(1780)));
                    rest = InstanceHolder96.Substring(dirOriginalSiteFileReceived, SingletonHolder030.IndexOf(dirOriginalSiteFileReceived, (char)EmbeddedData.ReadInt32(1784)) + EmbeddedData.ReadInt32(1788));
                    if (rest.Contains((char)EmbeddedData.ReadInt32(1792)))
                    {
                        // With exactly the embedded count, the remainder is read in turn as
                        // folder, then dirInput, then bucketName, each cut at the next delimiter.
                        if (CountChar(rest, (char)EmbeddedData.ReadInt32(1796)) == EmbeddedData.ReadInt32(1800))
                        {
                            awsObjectFolder = SharedHolder42.Substring(rest, EmbeddedData.ReadInt32(1804), SingletonHolder030.IndexOf(rest, (char)EmbeddedData.ReadInt32(1808)));
                            dirInput = InstanceHolder96.Substring(rest, SingletonHolder030.IndexOf(rest, (char)EmbeddedData.ReadInt32(1812)) + EmbeddedData.ReadInt32(1816));
                            bucketName = InstanceHolder96.Substring(dirInput, SingletonHolder030.IndexOf(dirInput, (char)EmbeddedData.ReadInt32(1820)) + EmbeddedData.ReadInt32(1824));
                            dirInput = SharedHolder42.Substring(dirInput, EmbeddedData.ReadInt32(1828), SingletonHolder030.IndexOf(dirInput, (char)EmbeddedData.ReadInt32(1832)));
                        }
                        else
                        {
                            awsObjectFolder = SharedHolder42.Substring(rest, EmbeddedData.ReadInt32(1836), SingletonHolder030.IndexOf(rest, (char)EmbeddedData.ReadInt32(1840)));
                            dirInput = InstanceHolder96.Substring(rest, SingletonHolder030.IndexOf(rest, (char)EmbeddedData.ReadInt32(1844)) + EmbeddedData.ReadInt32(1848));
                            // Resource 2044 is the same string that GetTempFileNameInFolder places
                            // before an extension. When the trailing segment holds it, that
                            // segment becomes bucketName, the preceding segment moves to dirInput,
                            // and the folder is emptied.
                            if (SingletonHolder150.Contains(dirInput, StringResources.ReadString(2044)))
                            {
                                bucketName = dirInput;
                                dirInput = awsObjectFolder;
                                awsObjectFolder = string.Empty;
                            }
                            else if (awsObjectFolder.Contains((char)EmbeddedData.ReadInt32(1852)))
                            {
                                bucketName = string.Empty;
                            }
                            // Folder and bucket name are each cut with Anvil.Remove at the index
                            // of their first remaining delimiter.
                            if (awsObjectFolder.Contains((char)EmbeddedData.ReadInt32(1856)))
                            {
                                awsObjectFolder = Anvil.Remove(awsObjectFolder, SingletonHolder030.IndexOf(awsObjectFolder, (char)EmbeddedData.ReadInt32(1860)));
                            }
                            if (bucketName.Contains((char)EmbeddedData.ReadInt32(1864)))
                            {
                                bucketName = Anvil.Remove(bucketName, SingletonHolder030.IndexOf(bucketName, (char)EmbeddedData.ReadInt32(1868)));
                            }
                        }
                    }
                    else
                    {
                        dirInput = rest;
                    }
                }

                // This check runs for both layouts. A folder or bucket name equal to the bare
                // marker 2020 or to resource 2015 carries no name, so it is reset to empty.
                if (InstanceHolder117.AreEqual(awsObjectFolder, StringResources.ReadString(2020)) || InstanceHolder117.AreEqual(awsObjectFolder, StringResources.ReadString(2015)))
                {
                    awsObjectFolder = string.Empty;
                }
                if (InstanceHolder117.AreEqual(bucketName, StringResources.ReadString(2020)) || InstanceHolder117.AreEqual(bucketName, StringResources.ReadString(2015)))
                {
                    bucketName = string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns sanitized string fo filename
        /// </summary>
        public static string SanitizeFileName(string strInput)
        {
            // Null or empty input is returned unchanged. Otherwise, characters from the set in
            // resource 2047 are dropped.
            string functionReturnValue = strInput;

            if (!InstanceHolder028.IsNullOrEmpty(functionReturnValue))
            {
                int strLen = StaticHolder1363.Length(functionReturnValue);
                char[] deSanitizeChars = StringResources.ReadString(2047).ToArray();
                for (int i = EmbeddedData.ReadInt32(1872); i < strLen; i += EmbeddedData.ReadInt32(1896))
                {
                    // Each position is tested with IndexOfAny on a window that starts at i. On a
                    // hit, text is removed at i, and both i and strLen are pulled back by embedded
                    // amounts, so the scan continues over the shortened string within its new
                    // length.
                    if (CharSearch.IndexOfAny(functionReturnValue, deSanitizeChars, i, EmbeddedData.ReadInt32(1876)) >= EmbeddedData.ReadInt32(1880))
                    {
                        functionReturnValue = SingletonHolder0062.Remove(functionReturnValue, i, EmbeddedData.ReadInt32(1884));
                        strLen -= EmbeddedData.ReadInt32(1888);
                        i -= EmbeddedData.ReadInt32(1892);
                    }
                }
                // Trim runs after the removals, so whitespace that removed characters exposed at
                // either end is dropped as well.
                functionReturnValue = StaticHolder027.Trim(functionReturnValue);
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Returns a unique file name in the path provided, that can be opened as a new file
        /// </summary>
        public static string GetTempFileNameInFolder(string tempPath, string tempExt = "", string tempFileNamePrefix = "")
        {
            // A null or empty path throws the exception from CreateTempFolderException instead of
            // returning a name.
            if (!InstanceHolder028.IsNullOrEmpty(tempPath))
            {
                // A missing folder is created first, so the returned name points into a directory
                // that exists at that moment.
                if (!Anchor.DirectoryExists(tempPath))
                {
                    DirectoryInfo dir = StaticHolder103.CreateDirectory(tempPath);
                }

                string tmpFileName;
                string fname;

                // Each candidate is the prefix plus a UniqueSuffix value, joined to the folder
                // with resource 982. Resource 2044 and tempExt are added only when an extension is
                // given. The loop repeats until FileExists reports no file at that name.
                do
                {
                    tmpFileName = ProfileCell.Concat(tempFileNamePrefix, SingletonHolder60.UniqueSuffix());
                    fname = InstanceHolder07.Concat(tempPath, StringResources.ReadString(982), tmpFileName);
                    if (!InstanceHolder028.IsNullOrEmpty(tempExt))
                    {
                        fname = InstanceHolder07.Concat(fname, StringResources.ReadString(2044), tempExt);
                    }
                } while (InstanceHolder14.FileExists(fname));

                // Only the name is returned; no file is created in this method.
                return fname;
            }

            throw InstanceHolder05.CreateTempFolderException();
        }
    }
}
