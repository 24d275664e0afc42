/*
 * Three groups of helpers used by the updater. The first reads typed fields from Jayrock JSON
 * objects and gives distinct messages for a missing field and for a wrong type. The second wraps
 * results in a Type/Value JSON envelope and writes it to the console. The third handles files,
 * directories and services, retrying IOException failures until a deadline and checking an
 * optional cancellation callback between tries. One static MD5 instance serves every checksum.
 * maxWaitingDuration caps each retry sleep and sets the polling step for service waits.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Threading;
using System.ServiceProcess;
using System.Security.AccessControl;
using System.Security.Principal;

using BRIRITOR.Common.OnlineUpdate.UpdateCore;
using Jayrock.Json;
using Jayrock.Json.Conversion;

namespace ClassicOnlineUpdater
{
    static class Util
    {
        /// <summary>
        /// SendMessage turns the chosen member into the envelope's Type field.
        /// </summary>
        public enum ReturnMessageType
        {
            CheckResult = 0,
            DownloadResult = 1,
            UpdateResult = 2,
            Error = 3,
            Exception = 4
        }

        /// <summary>
        /// This single instance is reused by every FileGetChecksum call.
        /// </summary>
        static MD5 md5 = MD5.Create();

        /// <summary>
        /// Milliseconds: the longest sleep between retries, and the remaining-time threshold below
        /// which service polling stops.
        /// </summary>
        const int maxWaitingDuration = 100;

        // HELPER FUNCTIONS - START
        public static T GetJsonElement<T>(JsonObject jsonObj, string key)
        {
            // A field that is present but null fails the type test, so it is reported as an
            // invalid type rather than a missing one.
            if (!jsonObj.Contains(key))
            {
                throw new Exception($"Received incomplete response from server.{Environment.NewLine}Missing '{key}' field.");
            }
            else if (!(jsonObj[key] is T))
            {
                throw new Exception($"Received corrupted response from server.{Environment.NewLine}Invalid type for '{key}' field.");
            }

            return (T)jsonObj[key];
        }
        /// <summary>
        /// Tries several encodings in turn: null is false, then a JSON number, then a string, then
        /// a boxed bool. Anything else throws the invalid-type error. Each failed cast is swallowed
        /// so the next form can be tried.
        /// </summary>
        public static bool GetJsonElementBoolean(JsonObject jsonObj, string key)
        {
            if (!jsonObj.Contains(key))
            {
                throw new Exception($"Received incomplete response from server.{Environment.NewLine}Missing '{key}' field.");
            }
            else if (jsonObj[key] == null)
            {
                return false;
            }

            try
            {
                // A non-number value makes the cast throw, which moves on to the string attempt.
                decimal decimalValue = ((JsonNumber)jsonObj[key]).ToDecimal();

                return (decimalValue == Decimal.Zero ? false : true);
            }
            catch
            { }
            try
            {
                string stringValue = ((string)jsonObj[key]);

                // An empty string counts as false.
                if (stringValue.Length <= 0)
                {
                    return false;
                }

                try
                {
                    // Numeric strings are parsed with the current culture, so "0" and "0.0" give
                    // false and "2" gives true.
                    decimal decimalValue = Convert.ToDecimal(stringValue);

                    return (decimalValue == Decimal.Zero ? false : true);
                }
                catch
                { }
                try
                {
                    // The word match ignores case, so "Y" gives true and "No" gives false; an
                    // unlisted word such as "maybe" falls through to the bool cast, which fails
                    // and leads to the throw.
                    switch (stringValue.ToLower())
                    {
                        case "true":
                        case "yes":
                        case "+":
                        case "t":
                        case "y":
                            return true;
                        case "false":
                        case "no":
                        case "-":
                        case "f":
                        case "n":
                            return false;
                    }
                }
                catch
                { }
            }
            catch
            { }
            try
            {
                return ((bool)jsonObj[key]);
            }
            catch
            { }

            throw new Exception($"Received corrupted response from server.{Environment.NewLine}Invalid type for '{key}' field.");
        }
        /// <summary>
        /// Unlike GetJsonElement, an explicit null returns null, and a missing key returns null
        /// unless keyMustExist is set; only a present value of the wrong type throws.
        /// </summary>
        public static T GetNullableJsonElement<T>(JsonObject jsonObj, string key, bool keyMustExist) where T : class
        {
            if (!jsonObj.Contains(key))
            {
                if (keyMustExist)
                {
                    throw new Exception($"Received incomplete response from server.{Environment.NewLine}Missing '{key}' field.");
                }
                else
                {
                    return null;
                }
            }
            else if (jsonObj[key] == null)
            {
                return null;
            }
            else if (!(jsonObj[key] is T))
            {
                throw new Exception($"Received corrupted response from server.{Environment.NewLine}Invalid type for '{key}' field.");
            }

            return (T)jsonObj[key];
        }
        /// <summary>
        /// The payload is nested under "Value" and the member name under "Type", and the serialized
        /// text goes to standard output with Console.WriteLine.
        /// </summary>
        public static void SendMessage(ReturnMessageType messageType, JsonObject jsonObjResult)
        {
            JsonObject jsonObjToReturn = new JsonObject();

            jsonObjToReturn["Type"] = EnumToName<ReturnMessageType>.GetName(messageType);
            jsonObjToReturn["Value"] = jsonObjResult;

            string jsonResult = JsonConvert.ExportToString(jsonObjToReturn);

            Console.WriteLine(jsonResult);
        }
        /// <summary>
        /// The payload carries the exception's Message and StackTrace under the Exception type.
        /// </summary>
        public static void SendExceptionMessage(Exception ex)
        {
            JsonObject jsonObjResult = new JsonObject();

            jsonObjResult["Message"] = ex.Message;
            jsonObjResult["StackTrace"] = ex.StackTrace;

            Util.SendMessage(ReturnMessageType.Exception, jsonObjResult);
        }
        /// <summary>
        /// The payload carries the numeric code under "Error" and the text under "Message".
        /// </summary>
        public static void SendErrorMessage(int errorCode, string errorMessage)
        {
            JsonObject jsonObjResult = new JsonObject();

            jsonObjResult["Error"] = errorCode;
            jsonObjResult["Message"] = errorMessage;

            Util.SendMessage(ReturnMessageType.Error, jsonObjResult);
        }
        /// <summary>
        /// Finds an unused name for a file that is being set aside. The name is built in the given
        /// folder, or beside the original when the folder is null. For "a.dll" it tries
        /// a.dll.0000.deprecated, then .0001 and so on up to .9999. It returns null when all ten
        /// thousand exist. It only checks that the name is free and creates nothing.
        /// </summary>
        public static string GetTempDeletedFilepath(string originalFilepath, string deprecatedFolderPath)
        {
            if (deprecatedFolderPath == null)
            {
                deprecatedFolderPath = Path.GetDirectoryName(originalFilepath);
            }

            string filename = Path.GetFileName(originalFilepath);

            for (int i = 0; i < 10000; i++)
            {
                string deprecatedFilepath = Path.Combine(deprecatedFolderPath, filename + string.Format(".{0:d4}.deprecated", i));

                if (!File.Exists(deprecatedFilepath))
                {
                    return deprecatedFilepath;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the MD5 digest as lowercase hex, two characters per byte, so 32 characters in
        /// all.
        /// </summary>
        public static string FileGetChecksum(string filepath)
        {
            using (FileStream stream = File.Open(filepath, FileMode.Open, FileAccess.Read))
            {
                var sb = new StringBuilder();

                foreach (byte b in md5.ComputeHash(stream))
                {
                    sb.Append(b.ToString("x2"));
                }

                return sb.ToString();
            }
        }

        delegate void OperationDelegate();
        public delegate bool CallbackCheckIsCancelledDelegate();
        /// <summary>
        /// Runs the operation and retries only on IOException; any other exception propagates at
        /// once. Cancellation is checked before each try. Each sleep is the remaining time, capped
        /// at maxWaitingDuration. For 250 ms the sleeps are about 100, 100 and 50, and once no time
        /// is left the loop ends. A timeout of zero or less skips the loop, so only the final
        /// attempt runs.
        /// </summary>
        static void TimedRetryOperation(int timeoutMilliseconds, CallbackCheckIsCancelledDelegate callbackCheckIsCancelled, OperationDelegate operationDelegate)
        {
            DateTime timeoutAt = DateTime.Now.AddMilliseconds(timeoutMilliseconds);

            int waitDuration = Math.Min(maxWaitingDuration, timeoutMilliseconds);

            while (waitDuration > 0)
            {
                if (callbackCheckIsCancelled != null && callbackCheckIsCancelled())
                {
                    throw new OperationCanceledException();
                }

                try { operationDelegate(); } catch (IOException)
                {
                    Thread.Sleep(waitDuration);

                    // Recomputes the sleep from the time actually left, so slow attempts shorten
                    // later waits; a result of zero or less ends the loop.
                    if ((waitDuration = (int)(timeoutAt - DateTime.Now).TotalMilliseconds) > maxWaitingDuration)
                    {
                        waitDuration = maxWaitingDuration;
                    }

                    continue;
                }

                return;
            }

            // After the deadline, one last attempt runs without a catch, so its exception,
            // IOException included, reaches the caller.
            if (callbackCheckIsCancelled != null && callbackCheckIsCancelled())
            {
                throw new OperationCanceledException();
            }

            // Final try ...
            operationDelegate();
        }
        /// <summary>
        /// Creates the directory with an access rule that grants FullControl to the Authenticated
        /// Users well-known SID; unlike DirectoryCreate it makes one attempt, without retry or
        /// cancellation.
        /// </summary>
        public static void DirectoryCreateWithFullControlForEveryone(string path)
        {
            DirectorySecurity directorySecurity = new DirectorySecurity();

            FileSystemAccessRule accessRule = new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                FileSystemRights.FullControl,
                AccessControlType.Allow);

            directorySecurity.AddAccessRule(accessRule);

            Directory.CreateDirectory(path, directorySecurity);
        }
        public static void DirectoryCreate(string directoryPath, int timeoutMilliseconds, CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
        {
            TimedRetryOperation(timeoutMilliseconds, callbackCheckIsCancelled, () =>
            {
                Directory.CreateDirectory(directoryPath);
            });
        }
        public static void DirectoryDelete(string directoryPath, bool recursive, int timeoutMilliseconds, CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
        {
            TimedRetryOperation(timeoutMilliseconds, callbackCheckIsCancelled, () =>
            {
                Directory.Delete(directoryPath, recursive);
            });
        }
        /// <summary>
        /// Copying over a read-only destination raises UnauthorizedAccessException. The flag is
        /// then cleared and the copy repeated. A second failure propagates, and an IOException from
        /// it is retried like any other attempt.
        /// </summary>
        public static void FileCopy(string sourceFilepath, string destinationFilepath, bool overwrite, int timeoutMilliseconds, CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
        {
            TimedRetryOperation(timeoutMilliseconds, callbackCheckIsCancelled, () =>
            {
                try
                {
                    File.Copy(sourceFilepath, destinationFilepath, overwrite);
                }
                catch (UnauthorizedAccessException)
                {
                    FileInfo fileInfo = new FileInfo(destinationFilepath);

                    if (fileInfo.Exists && fileInfo.IsReadOnly)
                    {
                        fileInfo.IsReadOnly = false;
                    }

                    File.Copy(sourceFilepath, destinationFilepath, overwrite);
                }
            });
        }
        /// <summary>
        /// File.Move does not overwrite, so an existing destination raises IOException, which is
        /// retried until the deadline and then thrown.
        /// </summary>
        public static void FileMove(string sourceFilepath, string destinationFilepath, int timeoutMilliseconds, CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
        {
            TimedRetryOperation(timeoutMilliseconds, callbackCheckIsCancelled, () =>
            {
                File.Move(sourceFilepath, destinationFilepath);
            });
        }
        /// <summary>
        /// On UnauthorizedAccessException the read-only flag is cleared and the delete is repeated
        /// through FileInfo.
        /// </summary>
        public static void FileDelete(string filepath, int timeoutMilliseconds, CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
        {
            TimedRetryOperation(timeoutMilliseconds, callbackCheckIsCancelled, () =>
            {
                try
                {
                    File.Delete(filepath);
                }
                catch (UnauthorizedAccessException)
                {
                    FileInfo fileInfo = new FileInfo(filepath);

                    fileInfo.IsReadOnly = false;

                    fileInfo.Delete();
                }
            });
        }
        /// <summary>
        /// Deletes the file and returns null. If deletion fails for any reason, the file is moved
        /// to a free deprecated name, and that path is returned. Cancellation also counts as a
        /// failure, but the move's own cancellation check then throws. When no free name exists,
        /// the original exception is rethrown.
        /// </summary>
        public static string FileDelete(string filepath, string deprecatedFolderPath, int timeoutMilliseconds, CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
        {
            try
            {
                Util.FileDelete(filepath, timeoutMilliseconds, callbackCheckIsCancelled);

                return null;
            }
            catch
            {
                string deprecatedFilepath = Util.GetTempDeletedFilepath(filepath, deprecatedFolderPath);

                if (deprecatedFilepath != null)
                {
                    Util.FileMove(filepath, deprecatedFilepath, timeoutMilliseconds, callbackCheckIsCancelled);

                    return deprecatedFilepath;
                }

                throw;
            }
        }
        /// <summary>
        /// Matches ServiceName exactly and case-sensitively, returning the first match or null.
        /// </summary>
        public static ServiceController GetServiceController(string serviceName)
        {
            foreach (ServiceController service in ServiceController.GetServices())
            {
                if (service.ServiceName.Equals(serviceName))
                {
                    return service;
                }
            }

            return null;
        }
        /// <summary>
        /// Only Stopped and Running are acted on; any other status returns without a request or a
        /// wait. A timeout of zero or less sends the request and returns without waiting.
        /// </summary>
        public static void ServiceSetStatus(ServiceController service, ServiceControllerStatus newStatus, int timeoutMilliseconds, CallbackCheckIsCancelledDelegate callbackCheckIsCancelled)
        {
            switch (newStatus)
            {
                case ServiceControllerStatus.Stopped:
                    service.Stop();
                    break;
                case ServiceControllerStatus.Running:
                    service.Start();
                    break;
                default:
                    return;
            }

            if (timeoutMilliseconds > 0)
            {
                DateTime timeoutAt = DateTime.Now.AddMilliseconds(timeoutMilliseconds);

                int waitDuration = (int)(timeoutAt - DateTime.Now).TotalMilliseconds;

                // With a callback, the code waits in 100 ms steps and checks for cancellation
                // after each one, until no more than maxWaitingDuration remains. For a 1000 ms
                // timeout that is about nine steps before the final wait.
                if (callbackCheckIsCancelled != null)
                {
                    if (callbackCheckIsCancelled())
                    {
                        throw new OperationCanceledException();
                    }

                    while (waitDuration > maxWaitingDuration)
                    {
                        try
                        {
                            service.WaitForStatus(newStatus, TimeSpan.FromMilliseconds(100));

                            return;
                        }
                        catch (System.ServiceProcess.TimeoutException)
                        {
                            waitDuration = (int)(timeoutAt - DateTime.Now).TotalMilliseconds;

                            if (callbackCheckIsCancelled())
                            {
                                throw new OperationCanceledException();
                            }
                        }
                    }
                }

                // The final wait uses the remaining time, or the whole timeout when no callback
                // was given. It throws the service TimeoutException if the status has not been
                // reached by then.
                service.WaitForStatus(newStatus, TimeSpan.FromMilliseconds(waitDuration));
            }
        }
        /// <summary>
        /// Returns a path under the temp folder that does not exist at the time of the check; the
        /// folder is not created here, so the caller must create it.
        /// </summary>
        public static string GetRandomTempFolderPath()
        {
            string dirpath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            while (System.IO.Directory.Exists(dirpath))
            {
                dirpath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            }

            return dirpath;
        }
    }
}
