/*
 * Uploads a queue of local files to Amazon S3 using the credentials, region, bucket and folder
 * given to the constructor. For each queue entry (local path, cloud key, companion flag), it
 * uploads the file itself, then its hash file if one exists locally, then its info file if the
 * flag is set and the file exists, all with the Glacier storage class. Processing stops after the
 * first response that is neither 200 nor 204. Exceptions are caught and reported through an
 * S3UploadRet rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;

namespace PelvoNo.Cloud
{
    public class S3Uploader
    {
        string awsAccessKey = string.Empty;
        string awsSecretKey = string.Empty;
        string awsRegion = string.Empty;
        string awsBucket = string.Empty;
        string awsFolder = string.Empty;

        public S3Uploader(string inp_AccessKey, string inp_SecretKey, string inp_Region, string inp_Bucket, string inp_Folder)
        {
            awsAccessKey = inp_AccessKey;
            awsSecretKey = inp_SecretKey;
            awsRegion = inp_Region;
            awsBucket = inp_Bucket;
            awsFolder = inp_Folder;
        }

        /// <summary>
        /// Returns Success true only if every attempted upload answered 200 or 204. An empty queue
        /// returns success without any request being sent.
        /// </summary>
        public async Task<S3UploadRet> UploadDICOMFiles(List<Tuple<string, string, bool>> uploadQueue, string subDirectoryInBucket = "")
        {
            S3UploadRet ret = new S3UploadRet();

            try
            {
                // The region is looked up by its system name, for example "us-east-1". One client
                // is shared by every upload in the call.
                AmazonS3Client s3Client = new AmazonS3Client(awsAccessKey, awsSecretKey, RegionEndpoint.GetBySystemName(awsRegion));

                // A non-empty subDirectoryInBucket argument takes precedence over the folder given
                // to the constructor.
                if (string.IsNullOrEmpty(subDirectoryInBucket))
                {
                    if (!string.IsNullOrEmpty(awsFolder))
                    {
                        subDirectoryInBucket = awsFolder;
                    }
                }

                string bucketLocation = awsBucket;
                if (!string.IsNullOrEmpty(subDirectoryInBucket))
                {
                    // For example, bucket "scans" with folder "2024" gives "scans/2024", which is
                    // used as BucketName for every request below.
                    bucketLocation = string.Concat(bucketLocation, "/", subDirectoryInBucket);
                }

                int queueLen = uploadQueue.Count();

                // Because the condition checks ret.Success, a failed entry stops all remaining
                // entries. Uploads that already completed are left in place.
                for (int currQueue = 0; currQueue < queueLen && ret.Success; currQueue++)
                {
                    // Upload Archive
                    string currFile = uploadQueue[currQueue].Item1;
                    // Backslashes become forward slashes, so "study\img1.dcm" is stored under the
                    // key "study/img1.dcm".
                    string currCloudFile = uploadQueue[currQueue].Item2.Replace("\\", "/");
                    // The local hash and info paths are derived from the local file, while their
                    // keys at 86 and 107 are derived from the cloud key, so both names follow the
                    // same CloudFileNames rule.
                    string currDestFileHash = CloudFileNames.GetHashFileName(currFile);
                    string currDestFile = CloudFileNames.GetInfoFileName(currFile);

                    // This is for the dicom path
                    PutObjectRequest archiveUpload = new PutObjectRequest();
                    archiveUpload.BucketName = bucketLocation;
                    archiveUpload.Key = currCloudFile;
                    archiveUpload.FilePath = currFile;
                    archiveUpload.StorageClass = S3StorageClass.Glacier;
                    PutObjectRequest uploadObject = archiveUpload;
                    AmazonS3Client uploadClient = s3Client;
                    PutObjectRequest requestArgs = uploadObject;
                    PutObjectResponse response = await uploadClient.PutObjectAsync(requestArgs);

                    // Only 200 OK and 204 No Content count as success. Any other status marks the
                    // whole call as failed.
                    if ((response.HttpStatusCode != System.Net.HttpStatusCode.OK) &&
                        (response.HttpStatusCode != System.Net.HttpStatusCode.NoContent)
                        )
                    {
                        ret.Success = false;
                    }

                    // Upload archived hash code
                    if (ret.Success && File.Exists(currDestFileHash))
                    {
                        // This upload runs only when the main upload succeeded and the hash file
                        // exists. A missing hash file is skipped without affecting Success.
                        PutObjectRequest archiveUploadHash = new PutObjectRequest();
                        archiveUploadHash.BucketName = bucketLocation;
                        archiveUploadHash.Key = CloudFileNames.GetHashFileName(currCloudFile);
                        archiveUploadHash.FilePath = currDestFileHash;
                        archiveUploadHash.StorageClass = S3StorageClass.Glacier;
                        uploadObject = archiveUploadHash;
                        uploadClient = s3Client;
                        requestArgs = uploadObject;
                        response = await uploadClient.PutObjectAsync(requestArgs);

                        if ((response.HttpStatusCode != System.Net.HttpStatusCode.OK) &&
                            (response.HttpStatusCode != System.Net.HttpStatusCode.NoContent)
                            )
                        {
                            ret.Success = false;
                        }
                    }

                    // Upload companion file when requested
                    if (ret.Success && uploadQueue[currQueue].Item3 && File.Exists(currDestFile))
                    {
                        // Item3 controls whether the info file is sent. Even when requested, it is
                        // skipped without error if the file is absent.
                        PutObjectRequest archiveUploadInfo = new PutObjectRequest();
                        archiveUploadInfo.BucketName = bucketLocation;
                        archiveUploadInfo.Key = CloudFileNames.GetInfoFileName(currCloudFile);
                        archiveUploadInfo.FilePath = currDestFile;
                        archiveUploadInfo.StorageClass = S3StorageClass.Glacier;
                        uploadObject = archiveUploadInfo;
                        uploadClient = s3Client;
                        requestArgs = uploadObject;
                        response = await uploadClient.PutObjectAsync(requestArgs);

                        if ((response.HttpStatusCode != System.Net.HttpStatusCode.OK) &&
                            (response.HttpStatusCode != System.Net.HttpStatusCode.NoContent)
                            )
                        {
                            ret.Success = false;
                        }
                    }

                    currCloudFile = string.Empty;
                    currDestFileHash = string.Empty;
                    currDestFile = string.Empty;
                }

                // Clean up
                s3Client = null;
                bucketLocation = string.Empty;
            }
            catch (Exception ex)
            {
                // An exception at any point also ends the loop. Files uploaded before the
                // exception stay in the bucket.
                ret.Success = false;
                ret.ex = ex;
                ret.ErrMsg = "ERROR UPLOADING FILES: " + ex.Message;
            }

            return ret;
        }
    }

    /// <summary>
    /// Success starts as true so that the upload loop can run. It is cleared on the first failure,
    /// and ex stays null unless an exception was caught.
    /// </summary>
    public class S3UploadRet
    {
        public bool Success;
        public Exception ex;
        public string ErrMsg;

        public S3UploadRet()
        {
            Success = true;
            ErrMsg = string.Empty;
        }
    }
}
