/*
 * Uploads trace files from a local folder to a remote logger service, authenticating with a token
 * kept in the machine registry. The constructor fixes the service address, the retry delay and the
 * agent version and SID once, and both public calls reuse them. IsAuthorized checks the stored
 * token against the service. NotifyNewFileForUpload walks matching files oldest first and hands
 * each to UploadFile, which retries the POST and deletes the file once the service answers
 * Created. An unauthorized answer on a final upload attempt blanks the registry token and ends the
 * pass over the files.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using System.Configuration;
using System.Collections.Generic;
using Obrotro.Diagnostics.Tracing;
using Microsoft.Win32;

namespace Obrotro.Diagnostics.LoggerService.Client
{
    public sealed class LoggerServiceClient
    {
        private const string LoggerServiceBaseUriKey = "EtlSession.LoggerServiceBaseUri";
        private const string LoggerServiceRetryIntervalKey = "EtlSession.LoggerServiceRetryInterval";
        private const string LoggerServiceTokenValueName = "LoggerServiceToken";
        private readonly VdaInformation _vdaInformation;
        /// <summary>
        /// Milliseconds, since the value feeds Thread.Sleep.
        /// </summary>
        private const int DefaultRetryInterval = 10000;
        /// <summary>
        /// With the default interval, a file that keeps failing costs two sleeps, 20 seconds, plus
        /// the request times.
        /// </summary>
        private const int DefaultNumberOfTries = 3;
        private const string DefaultBaseUri = "https://loggerservice.vendor.example";
        private readonly TraceModule Log;
        private readonly string _loggerServiceUri;
        private readonly int _retryInterval;

        public string FileSpec { get; }

        public string LogFilePath { get; }

        public LoggerServiceClient(string logFilePath, string fileSpec, TraceModule logger)
        {
            LogFilePath = logFilePath;
            FileSpec = fileSpec;
            Log = logger;


            Log.TraceInformation(" logFilePath : {0}", logFilePath);
            Log.TraceInformation(" fileSpec : {0}", fileSpec);

            // A missing or non-integer setting falls back to 10000; for example "5s" gives 10000
            // and "5000" gives 5000.
            if (!int.TryParse(
                    ConfigurationManager.AppSettings[LoggerServiceRetryIntervalKey],
                    out _retryInterval))
            {
                _retryInterval = DefaultRetryInterval;
            }
            var defaultBaseUri = ConfigurationManager.AppSettings[LoggerServiceBaseUriKey] ?? DefaultBaseUri;
            // Address precedence is the registry value, then appSettings, then the built-in
            // default; a non-string registry value also falls through because of the as cast.
            _loggerServiceUri = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Obrotro\\CdfCaptureService", "loggerServiceUri", null) as string ?? defaultBaseUri;
            _vdaInformation = RetrieveVdaInformation();
        }

        /// <summary>
        /// Returns the validation response body on HTTP 200, and null when no token is stored or
        /// any other status comes back. A 401 or 403 also overwrites the stored token.
        /// </summary>
        public string IsAuthorized()
        {
            var staToken = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Obrotro\\CdfCaptureService\\Vda", LoggerServiceTokenValueName, null) as string;

            if (staToken != null)
            {
                var response = ValidateToken(staToken);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var content = response.Content.ReadAsStringAsync();
                    return content.Result;
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                {
                    RemoveLogServiceToken();
                }
            }

            Log.TraceError("Not able to authorize the token");
            return null;
        }

        /// <summary>
        /// Returns true when no files match or every file was handled, whether uploaded or kept for
        /// later. Returns false only when a final attempt was unauthorized, which also skips the
        /// remaining files. Exceptions from UploadFile, such as a missing token, are logged per
        /// file and the loop moves on.
        /// </summary>
        public bool NotifyNewFileForUpload()
        {
            var traceFiles = GetLogFiles();
            if (!traceFiles.Any())
            {
                Log.TraceWarning("No files found");
                return true;
            }

            foreach (var traceFile in traceFiles)
            {
                try
                {
                   if (!UploadFile(traceFile))
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Log.TraceError("UploadFile failed (will re-attempt later). Error: {0}", e);
                    InMemoryTracing.Flush();
                }
            }

            return true;
        }

        /// <summary>
        /// Created deletes the file and returns true. A 401 on the last attempt blanks the token
        /// and returns false. Any other status, or an exception on the last attempt, returns true
        /// and keeps the file. Example: 500, 500, 500 gives two sleeps and true on attempt 3.
        /// </summary>
        private bool UploadFile(FileInfo fileInfo)
        {
            for (int currentAttempt = 1; currentAttempt <= DefaultNumberOfTries; currentAttempt++)
            {
                // The token is re-read on every attempt. A missing value throws outside the try,
                // so it is not retried here.
                var staToken = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Obrotro\\CdfCaptureService\\Vda", LoggerServiceTokenValueName, null) as string;

                if (staToken == null)
                    throw new InvalidOperationException("Token not found.");

                try
                {
                    using (var response = UploadLogFile(staToken, _vdaInformation, fileInfo.FullName))
                    {
                        if (ValidateResponse(response, fileInfo.FullName))
                        {
                            Log.TraceInformation("Attempt {0} of {1} to upload '{2}' succeeded",
                                currentAttempt, DefaultNumberOfTries, fileInfo.FullName);
                            return true;
                        }
                        else
                        {
                            if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                if (currentAttempt == DefaultNumberOfTries)
                                {
                                    Log.TraceInformation("Log uploading is now OFF");
                                    RemoveLogServiceToken();
                                    return false;
                                }
                                else
                                {
                                    Log.TraceInformation("Log uploading is unauthorized. (attempt {0} of {1})",
                                        currentAttempt, DefaultNumberOfTries);
                                }
                            }
                            else
                            {
                                var errorMessage = string.Format("Attempt {0} of {1} to upload '{2}' failed. StatusCode={3}, ReasonPhrase={4}",
                                    currentAttempt, DefaultNumberOfTries, fileInfo.FullName,
                                    response.StatusCode, response.ReasonPhrase);
                                if (currentAttempt < DefaultNumberOfTries)
                                {
                                    Log.TraceWarning(errorMessage);
                                }
                                else
                                {
                                    Log.TraceWarning(errorMessage);
                                    return true;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    var exceptionErrorMessage = string.Format("Attempt {0} of {1} to upload '{2}' failed. Error={3}",
                        currentAttempt, DefaultNumberOfTries, fileInfo.FullName, e.Message);
                    if (currentAttempt < DefaultNumberOfTries)
                    {
                        Log.TraceWarning(exceptionErrorMessage);
                    }
                    else
                    {
                        Log.TraceWarning(exceptionErrorMessage);
                        // An exception on every attempt, such as a network failure or an
                        // unreadable file, leaves the token and the file in place for a later run.
                        return true;
                    }
                }

                // Runs only after a failed non-final attempt, because each outcome of the last
                // attempt returns inside the loop.
                Thread.Sleep(_retryInterval);
            }

            return true;
        }

        /// <summary>
        /// Writes an empty string rather than deleting the value, so later reads see an empty
        /// string, not null.
        /// </summary>
        private void RemoveLogServiceToken()
        {
            Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Obrotro\\CdfCaptureService\\Vda", LoggerServiceTokenValueName, string.Empty);
        }

        /// <summary>
        /// Only 201 counts as success; a 200 or other 2xx leaves the file on disk.
        /// </summary>
        private bool ValidateResponse(HttpResponseMessage response, string logFileName)
        {
            if (response.StatusCode == HttpStatusCode.Created)
            {
                RemoveTraceFile(logFileName);
                return true;
            }

            return false;
        }

        private void RemoveTraceFile(string logFileName)
        {
            File.Delete(logFileName);
        }

        private VdaInformation RetrieveVdaInformation()
        {
            var vdaVersion = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Obrotro\\Versions\\Obrotro Virtual Desktop Agent", "Obrotro Virtual Desktop Agent - x64", null) as string;
            return new VdaInformation(vdaVersion, Log);
        }

        /// <summary>
        /// Lists matching files oldest last-write first, so older traces upload first. A missing
        /// folder makes GetFiles throw before NotifyNewFileForUpload's try block.
        /// </summary>
        private IEnumerable<FileInfo> GetLogFiles()
        {
            var logDir = new DirectoryInfo(LogFilePath);
            if (logDir.GetFiles(FileSpec).Length == 0)
            {
                return Array.Empty<FileInfo>();
            }
            return logDir.GetFiles(FileSpec).OrderBy(f => f.LastWriteTime);
        }

        /// <summary>
        /// Posts an empty multipart body labelled application/json, with the raw token as the
        /// Authorization header; TryAddWithoutValidation means no scheme prefix is needed.
        /// </summary>
        private HttpResponseMessage ValidateToken(string staToken)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", staToken);
                using (HttpContent fileStreamContent = new MultipartContent())
                {
                    fileStreamContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    return httpClient.PostAsync(new System.Uri($"{_loggerServiceUri}/api/token/validate"), fileStreamContent).GetAwaiter().GetResult();
                }
            }
        }

        private HttpResponseMessage UploadLogFile(string staToken, VdaInformation vdaInformation, string loggerFilePath)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", staToken);
     
                using (var formData = new MultipartFormDataContent())
                {
                    // The stream belongs to the form content, so disposing formData closes the
                    // file.
                    var fileStreamContent = new StreamContent(File.OpenRead(loggerFilePath));
                    fileStreamContent.Headers.Add("Content-Disposition", "form-data; name=\"logfile\"; filename=\"" + Path.GetFileName(loggerFilePath) + "\"");
                    formData.Add(fileStreamContent, "File", Path.GetFileName(loggerFilePath));
                    formData.Add(new StringContent(vdaInformation.VdaVersion ?? string.Empty), "vdaVersion");
                    Log.TraceInformation("vdaInformation vdaVersion : {0}", vdaInformation.VdaVersion);
                    formData.Add(new StringContent(vdaInformation.VdaSid), "vdaSid");
                    Log.TraceInformation("vdaInformation vdaSid : {0}", vdaInformation.VdaSid);

                    Log.TraceInformation("URI: {0}/api/logs/upload, VdaSid {1}", _loggerServiceUri, vdaInformation.VdaSid);
                    var response = httpClient.PostAsync(new System.Uri($"{_loggerServiceUri}/api/logs/upload"), formData).GetAwaiter().GetResult();
                    Log.TraceInformation("Response : {0}", response.StatusCode);

                    // Disposing here closes the file before ValidateResponse tries to delete it.
                    formData.Dispose();
                    return response;
                }
            }
        }
    }
}
