/*
 * Serves license lookups, seat tracking and online license maintenance to remote clients over .NET
 * remoting, using a LicenseManager store on this machine. Clients look up a license with
 * GetLicenseItem or GetLicense. GetLicense also admits the caller into a static session table
 * keyed by an MD5 of the client ID, and counts live sessions plus mobile checkouts against the
 * license's user limit. A session must be refreshed through IsAlive, GetSession or another
 * GetLicense call within 90 seconds, or RemoveInactiveSession drops it. Activation, deactivation
 * and refresh calls turn LicenseManager's integer result codes into LicenseServiceMessage text,
 * and a nested background updater batches refresh requests per license behind a cool-off timer.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using BRIRITOR.Common.License;
using BRIRITOR.Common.License.Base;
using BRIRITOR.Common.LicenseUtils;
using BRIRITOR.Phoenix.License;


namespace BRIRITOR.Phoenix.Services
{
    /// <summary>
    /// Each instance has its own background updater and checkout counter. The session table is
    /// static, so all instances in the process share the same seat counts.
    /// </summary>
    public class LicenseService : MarshalByRefObject, ILicenseService, IDisposable
    {
        #region Private Attributes

        /// <summary>
        /// Read by the constructor: when null, the constructor starts a background updater and runs
        /// PreInitService.
        /// </summary>
        private static LicenseService _theOnlyInstance = null;
        /// <summary>
        /// Static table of live client sessions keyed by GenerateSessionId(clientId), so one client
        /// ID holds at most one seat at a time. PreInitService creates it, and every reader and
        /// writer locks on this object, so it must exist before any session method runs.
        /// </summary>
        private static Dictionary<string, ClientSessionEntity> _sessionList = null;
        /// <summary>
        /// Owns the request queue and timers for deferred online refreshes. It is null after
        /// Dispose, and then TriggerOnlineUpdateLicense does nothing.
        /// </summary>
        private BackgroundLicenseUpdater _backgroundLicenseUpdater = null;
        /// <summary>
        /// Per-instance counter that gives each internal checkout session a distinct user ID; see
        /// CheckoutMobileLicense.
        /// </summary>
        private uint _checkoutMobileLicenseRunningNumber = 0;

        #endregion


        #region Public Static Method

        public static void DisposeInstance()
        {
        }

        /// <summary>
        /// Creates the shared session table on first use and, in the same step, prepares the
        /// license store by creating the container and cleaning it up. Later calls find a non-null
        /// table and skip both steps, so the store clean-up runs only while the table is still
        /// null.
        /// </summary>
        public static void PreInitService()
        {
            if (_sessionList == null)
            {
                ConsoleLog("INITIATE NEW LIST");
                _sessionList = new Dictionary<string, ClientSessionEntity>();
                LicenseManager lm = new LicenseManager();


                lm.CreateContainer();
                lm.CleanUpContainer();
            }
        }

        #endregion

        #region Public Properties

        public uint VersionNumber
        {
            get
            {
                return 7;
            }
        }
        #endregion

        #region Public Method

        /// <summary>
        /// Starts a background updater for this instance and makes sure the shared table and store
        /// are prepared before any session method locks on the table.
        /// </summary>
        public LicenseService()
        {
            if (_theOnlyInstance == null)
            {
                _backgroundLicenseUpdater = new BackgroundLicenseUpdater(this);
                PreInitService();
            }
        }

        /// <summary>
        /// Stops the background updater thread. The session table is left alone because it belongs
        /// to the class, not to this instance.
        /// </summary>
        public void Dispose()
        {
            if (_backgroundLicenseUpdater != null)
            {
                _backgroundLicenseUpdater.Dispose();
                _backgroundLicenseUpdater = null;
            }
        }

        /// <summary>
        /// Hashes the UTF-16 bytes of the client ID with MD5 and writes the 16-byte digest as
        /// lowercase hex, giving a 32-character key. The same client ID always gives the same key,
        /// which is how GetLicense, AddSession, IsAlive, GetSession and ReleaseLicense find each
        /// other's entries. A null client ID makes GetBytes throw, and each of those callers
        /// catches this inside its try block.
        /// </summary>
        private string GenerateSessionId(string clientId)
        {
            String sessionID = "";
            byte[] byteHash;
            Byte[] origBytes = System.Text.Encoding.Unicode.GetBytes(clientId);
            MD5 md5Hasher = MD5.Create();

            byteHash = md5Hasher.ComputeHash(origBytes);
            foreach (byte b in byteHash)
            {
                // The x02 format pads each byte to two hex digits, so 0x0A becomes 0a rather than
                // a, and every key has the same length.
                sessionID = sessionID + b.ToString("x02");
            }
            return sessionID;
        }

        /// <summary>
        /// Finds a PhoenixLicenseItem in the local store by product code, by serial number or by
        /// both, compared case-insensitively in the current culture, and returns it in a
        /// LicenseServiceMessage with BoolValue true. When nothing matches it may fall back to a
        /// one-user demo license. Store access and tamper exceptions become a false BoolValue with
        /// a message, and other exceptions propagate. Many public methods and the background
        /// updater start here, so these matching rules decide which license a session or refresh is
        /// bound to.
        /// </summary>
        public LicenseServiceMessage GetLicenseItem(string productCode, string sno)
        {
            ConsoleLog("GetLicenseItem: " + productCode + "#" + sno);

            LicenseServiceMessage lsm = new LicenseServiceMessage();
            LicenseManager lm = new LicenseManager();

            try
            {
                // With both keys, the first item whose serial number and product code both match
                // is taken, with no verification or seat check.
                if (!string.IsNullOrEmpty(productCode) && !string.IsNullOrEmpty(sno))
                {
                    foreach (LicenseItemBase lic in lm.GetAllProductLicenseItem())
                    {
                        PhoenixLicenseItem phLic = lic as PhoenixLicenseItem;
                        if (phLic != null && !string.IsNullOrEmpty(phLic.SNO) && phLic.SNO.Equals(sno, System.StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(phLic.ProductCode) && phLic.ProductCode.Equals(productCode, System.StringComparison.CurrentCultureIgnoreCase))
                        {
                            lsm.License = phLic;
                            lsm.BoolValue = true;
                            break;
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(productCode))
                {
                    // With only a product code, several items can match. The loop takes the first
                    // one that verifies on this machine and still has a free seat, and otherwise
                    // returns the first match. Example: items A (5 of 5 seats taken) and B (2 of 5
                    // taken) both match. A fails the seat test and is kept as fallback below, then
                    // B passes the seat test, replaces it and ends the loop.
                    foreach (LicenseItemBase lic in lm.GetAllProductLicenseItem())
                    {
                        PhoenixLicenseItem phLic = lic as PhoenixLicenseItem;
                        if (phLic != null && !string.IsNullOrEmpty(phLic.ProductCode) && phLic.ProductCode.Equals(productCode, System.StringComparison.CurrentCultureIgnoreCase))
                        {
                            PhoenixLicense license = new PhoenixLicense()
                            {
                                HWKey = LicenseManager.GetHWKey(),
                                LicenseCode = phLic.LicenseCode,
                                NumberOfUsers = phLic.NumberOfUser,
                                ProductCode = phLic.ProductCode,
                                SageCoverEndDate = phLic.SageCoverEndDate,
                                LicenseExpiryDate = phLic.LicenseExpiryDate,
                                ExtraProperties = phLic.ExtraProperties,
                                GeneralProperties = phLic.GeneralProperties,
                                SNO = phLic.SNO
                            };

                            // The item is rebuilt as a PhoenixLicense with this machine's HW key
                            // so VerifyLicenseCode can check its code against GetHWKeyB. An item
                            // that fails this check can still be returned as the fallback.
                            if (license.VerifyLicenseCode(LicenseManager.GetHWKeyB()))
                            {
                                int currentUser = GetConcurrentUser(phLic.LicenseID);
                                int checkoutCount = GetCheckoutMobileLicenseCount(phLic.ProductCode, phLic.SNO);
                                // Seats in use are live sessions plus mobile checkouts, and the
                                // strict less-than means at least one seat is still free. Example:
                                // 5 users with 3 sessions and 1 checkout gives 4 < 5, so this item
                                // is taken.
                                if (currentUser + checkoutCount < phLic.NumberOfUser)
                                {
                                    lsm.License = phLic;
                                    lsm.BoolValue = true;
                                    break;
                                }
                            }

                            // Only the first matching item becomes the fallback. A later match can
                            // replace it only through the verified-and-free branch above.
                            if (lsm.License == null)
                            {
                                lsm.License = phLic;
                                lsm.BoolValue = true;
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(sno))
                {
                    // With only a serial number, the first item whose SNO matches is returned.
                    foreach (LicenseItemBase lic in lm.GetAllProductLicenseItem())
                    {
                        PhoenixLicenseItem phLic = lic as PhoenixLicenseItem;
                        if (phLic != null && !string.IsNullOrEmpty(phLic.SNO) && phLic.SNO.Equals(sno, System.StringComparison.CurrentCultureIgnoreCase))
                        {
                            lsm.License = phLic;
                            lsm.BoolValue = true;
                            break;
                        }
                    }
                }

                // Also reached when both keys are empty, because no branch above runs. The throw
                // sends every miss through the demo logic below.
                if (lsm.License == null)
                {
                    throw new LicenseNotFoundException();
                }
            }
            catch (LicenseNotFoundException lnfe)
            {
                // A demo license is offered only for a product code whose family maps to a
                // superset list with exactly one entry. A missing key in either map throws and is
                // caught as not-demo, and an empty product code is never demo.
                bool isDemo = true;

                if (!string.IsNullOrEmpty(productCode))
                {
                    try
                    {
                        ProductSku.Family productFamily = ProductSku.ProductFamilyMap[productCode];
                        ProductSku.Family[] setOfSuperset = ProductSku.SupersetFamilyMap[productFamily];
                        if (setOfSuperset.Length != 1) isDemo = false;
                    }
                    catch
                    {
                        isDemo = false;
                    }
                }
                else
                {
                    isDemo = false;
                }

                if (isDemo)
                {
                    ConsoleLog("GetLicenseItem: " + productCode + "#" + sno + ": Error: License not found in server, creating demo license...");
                    // A demo for one user is requested, and a null result is reported as license
                    // not found.
                    PhoenixLicenseItem demoLicItem = (PhoenixLicenseItem)lm.CreateDemoLicense(1, productCode);
                    if (demoLicItem != null)
                    {
                        lsm.License = demoLicItem;
                        lsm.BoolValue = true;
                    }
                    else
                    {
                        ConsoleLog("GetLicenseItem: " + productCode + "#" + sno + ": Error: Failed to create demo license" + Environment.NewLine + lnfe.Message);
                        lsm.Message = "License not found in server";
                        lsm.BoolValue = false;
                    }
                }
                else
                {
                    ConsoleLog("GetLicenseItem: " + productCode + "#" + sno + ": Error: License not found in server");
                    lsm.Message = "License not found in server";
                    lsm.BoolValue = false;
                }
            }
            catch (FailToOpenContainerException foce)
            {
                ConsoleLog("GetLicenseItem: " + productCode + "#" + sno + ": Error: Failed to access License Store" + Environment.NewLine + foce.Message);
                lsm.Message = "Failed to access License Store";
                lsm.BoolValue = false;
            }
            catch (UnauthorisedLicenseAmendedException ulae)
            {
                ConsoleLog("GetLicenseItem: " + productCode + "#" + sno + ": Error : License file amended" + Environment.NewLine + ulae.Message);
                lsm.Message = "License file amended";
                lsm.BoolValue = false;
            }

            // The hash is taken from the final message, whether an error branch set it or it was
            // left unset on success.
            lsm.HashCode = BRIRITOR.Common.License.Base.Utility.getHash(lsm.Message);
            return lsm;
        }


        /// <summary>
        /// Looks up the license as GetLicenseItem does, rejects it when the clock is earlier than
        /// the last recorded login date, and, when a user ID is given, admits the caller as a seat
        /// holder. Stale sessions are purged first so that expired clients do not count as seats. A
        /// caller with an empty user ID gets the license with no session or seat check.
        /// </summary>
        public LicenseServiceMessage GetLicense(string productCode, string sno, string clientId, string userId)
        {
            RemoveInactiveSession();

            LicenseServiceMessage lsm = GetLicenseItem(productCode, sno);
            if (!lsm.BoolValue) return lsm;
            PhoenixLicenseItem phLic = lsm.License;

            if (!string.IsNullOrEmpty(phLic.Remark))
            {
                // Remark holds the login date that UpdateLicenseLoginDate writes as
                // year-month-day. If the current time is earlier than midnight of that day, the
                // license is voided. A remark that does not split into three integers is ignored.
                // Three integers that do not form a valid date make the DateTime constructor throw
                // out of this method.
                string[] sections = phLic.Remark.Split('-');
                int y, m, d;
                if (sections.Length == 3 && int.TryParse(sections[0], out y) && int.TryParse(sections[1], out m) && int.TryParse(sections[2], out d))
                {
                    DateTime expireDate = new DateTime(y, m, d);
                    if (DateTime.Now < expireDate)
                    {
                        lsm.Message = "Server date has been set to the past. License voided.";
                        lsm.BoolValue = false;
                        return lsm;
                    }
                }
            }


            // Without a user ID no seat is taken and the session table is not touched.
            if (!string.IsNullOrEmpty(userId))
            {
                bool isVerified = false;

                lock (_sessionList)
                {
                    try
                    {
                        // A client that already holds a session for this same license only has its
                        // heartbeat refreshed and is not counted again. A session held for a
                        // different license falls through, and AddSession below overwrites it if
                        // the caller is admitted.
                        string sessionId = GenerateSessionId(clientId);
                        if (_sessionList.ContainsKey(sessionId))
                        {
                            ClientSessionEntity cse = _sessionList[sessionId];
                            if (cse.LicenseID == lsm.License.LicenseID)
                            {
                                ConsoleLog("GetLicense:     " + lsm.License.LicenseID + " === " + clientId + "(" + userId + ")");
                                cse.LastHeartbeatTime = DateTime.Now;
                                isVerified = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ConsoleLog("Exception : GetLicense" + e.StackTrace);
                        lsm.Message = e.Message;
                        lsm.BoolValue = false;
                        return lsm;
                    }
                }

                if (!isVerified)
                {
                    int currentUser = GetConcurrentUser(lsm.License.LicenseID);
                    int checkoutCount = GetCheckoutMobileLicenseCount(lsm.License.ProductCode, lsm.License.SNO);

                    // When the limit is reached and mobile checkouts exist, expired checkouts are
                    // purged using LicenseManager.GetLicenseCentralDateTime instead of the local
                    // clock, saved back and recounted before the caller is refused. Example: 5
                    // users with 3 sessions and 2 checkouts gives 5 >= 5; if one checkout has
                    // expired the recount gives 4 and the caller is admitted. Any failure here is
                    // swallowed and the earlier count stands.
                    if (currentUser + checkoutCount >= phLic.NumberOfUser && checkoutCount > 0)
                    {
                        try
                        {
                            LicenseManager lm = new LicenseManager();
                            DateTime now = LicenseManager.GetLicenseCentralDateTime();
                            PhoenixMobileLicenseGroup phoenixMlg = lm.GetMobileLicenseGroup(lsm.License.ProductCode, lsm.License.SNO);
                            phoenixMlg.RemoveExpiredEntries(now);
                            lm.AddMobileLicenseGroup(phoenixMlg);
                            checkoutCount = GetCheckoutMobileLicenseCount(lsm.License.ProductCode, lsm.License.SNO);
                        }
                        catch
                        {
                        }
                    }
                    // The inverse of the test in GetLicenseItem: the caller is refused once
                    // sessions plus checkouts reach the user limit.
                    if (currentUser + checkoutCount >= phLic.NumberOfUser)
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        sb.AppendFormat("You have reach the limit of maximum concurrent users for license MyAppID:{0}.", phLic.SNO);
                        sb.AppendLine();
                        sb.AppendFormat("Maximum Concurrent User: {0}", phLic.NumberOfUser);
                        sb.AppendLine();
                        sb.AppendFormat("Licenses Checked-Out: {0}", checkoutCount);
                        sb.AppendLine();
                        sb.AppendFormat("Licenses In-Used: {0}", currentUser);
                        sb.AppendLine();
                        sb.AppendFormat("Licenses Left: {0}", currentUser + checkoutCount - phLic.NumberOfUser);
                        lsm.Message = sb.ToString();
                        lsm.BoolValue = false;
                        return lsm;
                    }

                    // The client IP is read from the remoting call context entry ClientIPAddress,
                    // which must be set for this call. ToString on a missing entry would throw out
                    // of GetLicense.
                    ClientSessionEntity cse = new ClientSessionEntity()
                    {
                        ClientID = clientId,
                        LoginStartTime = DateTime.Now,
                        LastHeartbeatTime = DateTime.Now,
                        ClientIP = System.Runtime.Remoting.Messaging.CallContext.GetData("ClientIPAddress").ToString(),
                        LicenseID = lsm.License.LicenseID,
                        UserID = userId
                    };

                    // AddSession stores this entry under the hashed client ID, and later IsAlive
                    // and GetSession calls refresh that entry.
                    AddSession(cse);
                    ConsoleLog("GetLicense:     " + lsm.License.LicenseID + " ==> " + clientId + "(" + userId + ")");
                }
            }

            // Logs the outcome and, when a license is attached, its key fields, with dates written
            // as zero-padded year-month-day.
            ConsoleLog("    lsm.BoolValue                 = " + lsm.BoolValue);
            if (lsm.Message != null) ConsoleLog("    lsm.Message                   = " + lsm.Message);
            if (lsm.License != null)
            {
                ConsoleLog("    lsm.License.LicenseID         = " + lsm.License.LicenseID);
                ConsoleLog("    lsm.License.LicenseCode       = " + lsm.License.LicenseCode);
                ConsoleLog("    lsm.License.ActivationCode    = " + lsm.License.ActivationCode);
                ConsoleLog("    lsm.License.LicenseExpiryDate = " + lsm.License.LicenseExpiryDate.Year.ToString("d04") + "-" + lsm.License.LicenseExpiryDate.Month.ToString("d02") + "-" + lsm.License.LicenseExpiryDate.Day.ToString("d02"));
                ConsoleLog("    lsm.License.SageCoverEndDate  = " + lsm.License.SageCoverEndDate.Year.ToString("d04") + "-" + lsm.License.SageCoverEndDate.Month.ToString("d02") + "-" + lsm.License.SageCoverEndDate.Day.ToString("d02"));
                ConsoleLog("    lsm.License.NumberOfUser      = " + lsm.License.NumberOfUser);
                if (lsm.License.Remark != null) ConsoleLog("    lsm.License.Remark            = " + lsm.License.Remark);
            }

            return lsm;
        }


        /// <summary>
        /// Returns every stored item that is a PhoenixLicenseItem, in store order, and skips other
        /// LicenseItemBase kinds.
        /// </summary>
        public List<PhoenixLicenseItem> GetLicenseList()
        {
            LicenseManager lm = new LicenseManager();
            List<LicenseItemBase> list = lm.GetAllProductLicenseItem();
            List<PhoenixLicenseItem> ret = new List<PhoenixLicenseItem>();
            foreach (LicenseItemBase lic in list)
            {
                PhoenixLicenseItem phLic = lic as PhoenixLicenseItem;
                if (phLic != null)
                {
                    ret.Add(phLic);
                }
            }
            return ret;
        }

        public List<string> GetProductCodeList(ProductSku.Family productFamily)
        {
            return GetProductCodeList(productFamily, true);
        }

        /// <summary>
        /// Lists the product codes of stored licenses in one of three modes: all families, families
        /// whose superset list contains the requested family, or an exact family match. In the last
        /// two modes, codes missing from the family maps are logged and skipped. A code is listed
        /// once per stored item, so two licenses with the same product code list it twice.
        /// </summary>
        public List<string> GetProductCodeList(ProductSku.Family productFamily, bool includeSupersetFamily)
        {
            LicenseManager lm = new LicenseManager();
            List<LicenseItemBase> list = lm.GetAllProductLicenseItem();

            ConsoleLog("GetProductCodeList: Total license in License Store: " + list.Count);

            List<string> ret = new List<string>();
            if (productFamily == ProductSku.Family.All)
            {
                foreach (LicenseItemBase lic in list)
                {
                    PhoenixLicenseItem phLic = lic as PhoenixLicenseItem;
                    if (phLic != null && !string.IsNullOrEmpty(phLic.ProductCode))
                    {
                        ConsoleLog("    - " + phLic.ProductCode);
                        ret.Add(phLic.ProductCode);
                    }
                }
            }
            else if (includeSupersetFamily)
            {
                // A license qualifies when the requested family is in the superset list of its own
                // family. For example, a request for family F includes the codes of every family
                // whose superset list contains F.
                foreach (LicenseItemBase lic in list)
                {
                    PhoenixLicenseItem phLic = lic as PhoenixLicenseItem;
                    if (phLic != null && !string.IsNullOrEmpty(phLic.ProductCode))
                    {
                        try
                        {
                            ProductSku.Family productFamily2 = ProductSku.ProductFamilyMap[phLic.ProductCode];
                            ProductSku.Family[] setOfSuperset = ProductSku.SupersetFamilyMap[productFamily2];
                            foreach (ProductSku.Family family in setOfSuperset)
                            {
                                if (family == productFamily)
                                {
                                    ConsoleLog("    - " + phLic.ProductCode);
                                    ret.Add(phLic.ProductCode);
                                    break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            ConsoleLog("    - Error lookup product family for [" + phLic.ProductCode + "]!" + Environment.NewLine + e.Message);
                        }
                    }
                }
            }
            else
            {
                // Without supersets, only codes whose own family equals the requested family are
                // kept.
                foreach (LicenseItemBase lic in list)
                {
                    PhoenixLicenseItem phLic = lic as PhoenixLicenseItem;
                    if (phLic != null && !string.IsNullOrEmpty(phLic.ProductCode))
                    {
                        try
                        {
                            ProductSku.Family productFamily2 = ProductSku.ProductFamilyMap[phLic.ProductCode];
                            if (productFamily2 == productFamily)
                            {
                                ConsoleLog("    - " + phLic.ProductCode);
                                ret.Add(phLic.ProductCode);
                            }
                        }
                        catch (Exception e)
                        {
                            ConsoleLog("    ! Error lookup product family for [" + phLic.ProductCode + "]!" + Environment.NewLine + e.Message);
                        }
                    }
                }
            }

            // Sorts codes by ascending feature weight. A code missing from the weight map gets
            // int.MaxValue, so it sorts toward the end. Example: weights 10 and 30 give 10 - 30 =
            // -20, so the code with weight 10 comes first.
            ret.Sort(delegate(string productCode1, string productCode2) {
                int featureWeight1;
                int featureWeight2;
                try
                {
                    featureWeight1 = ProductSku.ProductFeatureWeight[productCode1];
                }
                catch
                {
                    featureWeight1 = int.MaxValue;
                }
                try
                {
                    featureWeight2 = ProductSku.ProductFeatureWeight[productCode2];
                }
                catch
                {
                    featureWeight2 = int.MaxValue;
                }
                return (featureWeight1 - featureWeight2);
            });

            return ret;
        }

        /// <summary>
        /// Returns the serial numbers of all stored items whose product code matches
        /// case-insensitively. productCode is the receiver of Equals here, so it must not be null.
        /// </summary>
        public List<string> GetSnoListByProductCode(string productCode)
        {
            LicenseManager lm = new LicenseManager();
            List<LicenseItemBase> list = lm.GetAllProductLicenseItem();

            ConsoleLog("GetSnoListByProductCode: " + productCode);

            List<string> ret = new List<string>();
            foreach (LicenseItemBase lic in list)
            {
                PhoenixLicenseItem phLic = lic as PhoenixLicenseItem;
                if (phLic != null && !string.IsNullOrEmpty(phLic.ProductCode) && productCode.Equals(phLic.ProductCode, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    ConsoleLog("    - " + phLic.SNO);
                    ret.Add(phLic.SNO);
                }
            }

            return ret;
        }

        /// <summary>
        /// Overload with an empty callFrom tag.
        /// </summary>
        public LicenseServiceMessage GetLicenseOnline(LicenseBase license)
        {
            return GetLicenseOnline(license, string.Empty);
        }

        /// <summary>
        /// Refreshes a stored, non-demo license from the online licensing service. The local lookup
        /// runs first, so an unknown serial number or a demo license stops before any online call.
        /// LicenseManager fills the passed license in place and returns the remote mobile license
        /// group. The result code sets the message: 0 or more is success, -1 is not found, -1001 is
        /// a failed store write, -1002 is a failed code check, and any other value reports the
        /// license's Remark.
        /// </summary>
        public LicenseServiceMessage GetLicenseOnline(LicenseBase license, string callFrom)
        {
            // Built with LicenseRemovedHandler, so if the manager removes a license during the
            // refresh, the sessions bound to it are flagged.
            LicenseManager lm = new LicenseManager(LicenseRemovedHandler);
            LicenseServiceMessage lsm = new LicenseServiceMessage();
            // The argument must be a PhoenixLicense. The cast runs before the try block, so a
            // wrong type throws to the caller instead of becoming a message.
            PhoenixLicense phoenixLicense = (PhoenixLicense)license;

            ConsoleLog("GetLicenseOnline: " + phoenixLicense.ProductCode + "#" + phoenixLicense.SNO);

            try
            {
                var licSM = GetLicenseItem(phoenixLicense.ProductCode, phoenixLicense.SNO);

                // A failed or empty lookup is returned as it is, but with its license cleared.
                if (licSM.License == null || !licSM.BoolValue)
                {
                    licSM.License = null;
                    return licSM;
                }

                if (licSM.License.IsDemoLicense())
                {
                    licSM.Message = "Demo license cannot be updated.";
                    licSM.BoolValue = false;
                    licSM.License = null;
                    return licSM;
                }

                PhoenixMobileLicenseGroup pmlg;
                int result = lm.GetLicenseOnline(phoenixLicense, out pmlg, callFrom);
                if (result >= 0)
                {
                    // The returned item is built from the license as LicenseManager filled it, not
                    // read from the local store.
                    lsm.License = (PhoenixLicenseItem)phoenixLicense.GetLicenseItemBase();
                    lsm.PhoenixMlg = pmlg;
                    lsm.BoolValue = true;
                }
                else if (result == -1)
                {
                    if (string.IsNullOrEmpty(phoenixLicense.Remark))
                    {
                        lsm.Message = "License not found in License Central.";
                    }
                    else
                    {
                        lsm.Message = phoenixLicense.Remark;
                    }
                    lsm.BoolValue = false;
                }
                else if (result == -1001)
                {
                    lsm.Message = "Failed to add license to License Store.";
                    lsm.BoolValue = false;
                }
                else if (result == -1002)
                {
                    lsm.Message = "Failed to verify license code.";
                    lsm.BoolValue = false;
                }
                else
                {
                    lsm.Message = phoenixLicense.Remark;
                    lsm.BoolValue = false;
                }
            }
            catch (Exception e)
            {
                lsm.Message = e.Message;
                lsm.BoolValue = false;
            }

            return lsm;
        }

        /// <summary>
        /// Counts the sessions bound to the license ID using ordinal Equals. Sessions that have not
        /// yet been purged still count, which is why GetLicense purges first.
        /// </summary>
        private int GetConcurrentUser(string licenseId)
        {
            lock (_sessionList)
            {
                int count = 0;
                try
                {
                    if (_sessionList != null)
                    {
                        foreach (ClientSessionEntity cse in _sessionList.Values)
                        {
                            if (cse.LicenseID.Equals(licenseId)) count++;
                        }
                    }
                }
                catch (Exception e)
                {
                    ConsoleLog("Exception: GetConcurrentUser:" + e.StackTrace);
                }
                return count;
            }
        }

        /// <summary>
        /// Frees the caller's seat at once instead of waiting for the 90-second heartbeat expiry.
        /// Returns true only when a session existed.
        /// </summary>
        public bool ReleaseLicense(string clientId)
        {
            lock (_sessionList)
            {
                try
                {
                    string sessionId = GenerateSessionId(clientId);
                    if (_sessionList.ContainsKey(sessionId))
                    {
                        ConsoleLog("ReleaseLicense: " + _sessionList[sessionId].LicenseID + " <== " + clientId + "(" + _sessionList[sessionId].UserID + ")");
                        _sessionList.Remove(sessionId);
                        return true;
                    }
                }
                catch (Exception e)
                {
                    ConsoleLog("Exception : ReleaseLicense:" + e.StackTrace);
                }
            }
            return false;
        }

        /// <summary>
        /// Drops every session whose last heartbeat is more than 90 seconds old. Example: a
        /// heartbeat at time T survives a purge at T+90 s but not one at T+91 s. Keys are collected
        /// first because removing from a Dictionary while enumerating it throws.
        /// </summary>
        public void RemoveInactiveSession()
        {
            if (_sessionList != null)
            {
                lock (_sessionList)
                {
                    try
                    {
                        if (_sessionList.Count > 0)
                        {
                            List<string> keyList = null;

                            foreach (string key in _sessionList.Keys)
                            {
                                if (_sessionList[key].LastHeartbeatTime.AddSeconds(90).CompareTo(DateTime.Now) < 0)
                                {
                                    if (keyList == null) keyList = new List<string>();
                                    keyList.Add(key);
                                }
                            }

                            if (keyList != null)
                            {
                                foreach (string key in keyList)
                                {
                                    _sessionList.Remove(key);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ConsoleLog("Exception : RemoveInactiveSession:" + e.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Writes through the indexer, so an existing session for the same client ID is
        /// overwritten, not duplicated.
        /// </summary>
        private void AddSession(ClientSessionEntity cse)
        {
            lock (_sessionList)
            {
                try
                {
                    string sessionId = GenerateSessionId(cse.ClientID);
                    _sessionList[sessionId] = cse;
                }
                catch (Exception exp)
                {
                    ConsoleLog("Exception : AddSession:" + exp.StackTrace);
                }
            }
        }

        /// <summary>
        /// Heartbeat call. Stale sessions are purged first, so a client that was silent for more
        /// than 90 seconds gets false and must call GetLicense again to reclaim a seat. Otherwise
        /// its heartbeat is refreshed.
        /// </summary>
        public bool IsAlive(string clientId)
        {
            RemoveInactiveSession();
            lock (_sessionList)
            {
                try
                {
                    string sessionId = GenerateSessionId(clientId);
                    if (_sessionList.ContainsKey(sessionId))
                    {
                        ClientSessionEntity cse = _sessionList[sessionId];
                        ConsoleLog("IsAlive:        " + cse.LicenseID + " === " + cse.ClientID + "(" + cse.UserID + ")");
                        cse.LastHeartbeatTime = DateTime.Now;
                        return true;
                    }
                }
                catch (Exception e)
                {
                    ConsoleLog("Exception : IsAlive" + Environment.NewLine + e.StackTrace);
                }
            }
            ConsoleLog("IsAlive: " + clientId + ": Not found");
            return false;
        }

        /// <summary>
        /// Works like IsAlive but returns the session itself. Its Status lets the client see the
        /// LicenseRemoved or LicenseUpdated flags set by the removal handlers and the background
        /// updater. Returns null when no live session exists.
        /// </summary>
        public ClientSessionEntity GetSession(string clientId)
        {
            RemoveInactiveSession();
            lock (_sessionList)
            {
                try
                {
                    string sessionId = GenerateSessionId(clientId);
                    if (_sessionList.ContainsKey(sessionId))
                    {
                        ClientSessionEntity cse = _sessionList[sessionId];
                        ConsoleLog("GetSession:     " + cse.LicenseID + " === " + cse.ClientID + "(" + cse.UserID + ") [" + cse.Status.ToString() + "]");
                        cse.LastHeartbeatTime = DateTime.Now;
                        return cse;
                    }
                }
                catch (Exception e)
                {
                    ConsoleLog("Exception : GetSession" + Environment.NewLine + e.StackTrace);
                }
            }
            ConsoleLog("GetSession: " + clientId + ": Not found");
            return null;
        }

        /// <summary>
        /// Copies the current values into a new list under the lock, so callers such as the
        /// background updater can enumerate them without holding the lock. Returns null only if the
        /// copy throws.
        /// </summary>
        public List<ClientSessionEntity> GetSessionList()
        {
            lock (_sessionList)
            {
                List<ClientSessionEntity> entityList = null;
                try
                {
                    entityList = new List<ClientSessionEntity>(_sessionList.Values);
                }
                catch (Exception e)
                {
                    ConsoleLog("Exception : GetSessionList:" + e.StackTrace);
                }
                return entityList;
            }
        }

        /// <summary>
        /// Given to LicenseManager instances that may remove licenses. It marks each session bound
        /// to the removed license instead of deleting it, so the seat stays held until it is
        /// released or expires, and the client learns of the removal through GetSession.
        /// </summary>
        private void LicenseRemovedHandler(string licenseId)
        {
            lock (_sessionList)
            {
                foreach (ClientSessionEntity cse in _sessionList.Values)
                {
                    if (cse.LicenseID.Equals(licenseId))
                    {
                        cse.Status = ClientSessionStatus.LicenseRemoved;
                    }
                }
            }
        }

        /// <summary>
        /// Picks one of two registry subkey paths by product code, compared case-insensitively.
        /// CreateDemoLicense checks this path and UpdateLicenseLoginDate creates it.
        /// </summary>
        private string GetKey(string productCode)
        {
            string key = string.Empty;

            if (productCode.Equals("SUBS1PMY", System.StringComparison.InvariantCultureIgnoreCase))
                key = "SOFTWARE\\WinGaint";
            else
                key = "SOFTWARE\\DosGaint";

            return key;
        }

        /// <summary>
        /// Refuses when the product's registry key exists. UpdateLicenseLoginDate creates that key
        /// after a successful login-date update, so a product with a recorded login on this machine
        /// gets no new demo. Otherwise returns whether LicenseManager produced a demo item.
        /// </summary>
        public bool CreateDemoLicense(int noOfUsers, string productCode)
        {
            if (BRIRITOR.Common.License.Base.Utility.IsRegistryKeyExist(GetKey(productCode)))
            {
                return false;
            }

            LicenseManager lm = new LicenseManager();
            return lm.CreateDemoLicense(noOfUsers, productCode) != null;
        }

        /// <summary>
        /// Looks up by serial number only and checks the stored license code again against this
        /// machine's hardware keys. Returns false when the license is missing, the lookup fails or
        /// the code does not verify.
        /// </summary>
        public bool CheckLicenseIntegrity(string sno)
        {
            LicenseServiceMessage licSM = GetLicenseItem("", sno);
            if (licSM != null && licSM.License != null && licSM.BoolValue == true)
            {
                PhoenixLicense license = new PhoenixLicense()
                {
                    HWKey = LicenseManager.GetHWKey(),
                    LicenseCode = licSM.License.LicenseCode,
                    NumberOfUsers = licSM.License.NumberOfUser,
                    ProductCode = licSM.License.ProductCode,
                    SageCoverEndDate = licSM.License.SageCoverEndDate,
                    LicenseExpiryDate = licSM.License.LicenseExpiryDate,
                    ExtraProperties = licSM.License.ExtraProperties,
                    GeneralProperties = licSM.License.GeneralProperties,
                    SNO = licSM.License.SNO
                };

                return license.VerifyLicenseCode(LicenseManager.GetHWKeyB());
            }
            return false;
        }

        /// <summary>
        /// Passes the call through and returns LicenseManager's raw result code. The
        /// message-returning overloads below turn such codes into text.
        /// </summary>
        public int ActivateUpgradeOnline(LicenseBase licenseToActivate)
        {
            LicenseManager lm = new LicenseManager(LicenseRemovedHandler);
            return lm.ActivateUpgradeOnline(licenseToActivate);
        }

        /// <summary>
        /// An empty technical consultant ID is passed when none is given.
        /// </summary>
        public int ActivateLicenseOnline(LicenseBase licenseToActivate)
        {
            LicenseManager lm = new LicenseManager(LicenseRemovedHandler);
            return lm.ActivateLicenseOnline(licenseToActivate, "");
        }

        public int ActivateLicenseOnline(LicenseBase licenseToActivate, string technicalConsultantId)
        {
            LicenseManager lm = new LicenseManager(LicenseRemovedHandler);
            return lm.ActivateLicenseOnline(licenseToActivate, technicalConsultantId);
        }

        public LicenseServiceMessage ActivateUpgradeOnline(string sno)
        {
            return ActivateUpgradeOnline(sno, "");
        }
        /// <summary>
        /// Builds a license from the serial number, product code and this machine's HW key and
        /// requests an upgrade activation. A non-negative result is returned as CustomerId text
        /// together with the activated item. Negative codes map to messages as in GetLicenseOnline.
        /// </summary>
        public LicenseServiceMessage ActivateUpgradeOnline(string sno, string productCode)
        {
            LicenseManager lm = new LicenseManager(LicenseRemovedHandler);
            LicenseServiceMessage lsm = new LicenseServiceMessage();

            try
            {
                PhoenixLicense license = new PhoenixLicense()
                {
                    SNO = sno,
                    ProductCode = productCode,
                    HWKey = LicenseManager.GetHWKey()
                };

                int result = lm.ActivateUpgradeOnline(license);

                if (result >= 0)
                {
                    lsm.CustomerId = result.ToString();
                    lsm.License = (PhoenixLicenseItem)license.GetLicenseItemBase();
                    lsm.BoolValue = true;
                }
                else if (result == -1)
                {
                    if (string.IsNullOrEmpty(license.Remark))
                    {
                        lsm.Message = "License not found in License Central.";
                    }
                    else
                    {
                        lsm.Message = license.Remark;
                    }
                    lsm.BoolValue = false;
                }
                else if (result == -1001)
                {
                    lsm.Message = "Failed to add license to License Store.";
                    lsm.BoolValue = false;
                }
                else if (result == -1002)
                {
                    lsm.Message = "Failed to verify license code.";
                    lsm.BoolValue = false;
                }
                else
                {
                    lsm.Message = license.Remark;
                    lsm.BoolValue = false;
                }
            }
            catch (Exception e)
            {
                lsm.Message = e.Message;
                lsm.BoolValue = false;
            }

            return lsm;
        }

        public LicenseServiceMessage ActivateLicenseOnline(string sno, string activationCode, string hwKey)
        {
            return ActivateLicenseOnline(sno, activationCode, hwKey, "");
        }

        /// <summary>
        /// Unlike the upgrade path, the hardware key comes from the caller, so the activation can
        /// target a key other than this machine's.
        /// </summary>
        public LicenseServiceMessage ActivateLicenseOnline(string sno, string activationCode, string hwKey, string technicalConsultantId)
        {
            LicenseManager lm = new LicenseManager(LicenseRemovedHandler);
            LicenseServiceMessage lsm = new LicenseServiceMessage();

            try
            {
                PhoenixLicense license = new PhoenixLicense() { SNO = sno, ActivationCode = activationCode, HWKey = hwKey };

                int result = lm.ActivateLicenseOnline(license, technicalConsultantId);

                if (result >= 0)
                {
                    lsm.CustomerId = result.ToString();
                    lsm.License = (PhoenixLicenseItem)license.GetLicenseItemBase();
                    lsm.BoolValue = true;
                }
                else if (result == -1)
                {
                    if (string.IsNullOrEmpty(license.Remark))
                    {
                        lsm.Message = "License not found in License Central.";
                    }
                    else
                    {
                        lsm.Message = license.Remark;
                    }
                    lsm.BoolValue = false;
                }
                else if (result == -1001)
                {
                    lsm.Message = "Failed to add license to License Store.";
                    lsm.BoolValue = false;
                }
                else if (result == -1002)
                {
                    lsm.Message = "Failed to verify license code.";
                    lsm.BoolValue = false;
                }
                else
                {
                    lsm.Message = license.Remark;
                    lsm.BoolValue = false;
                }

            }
            catch (Exception e)
            {
                lsm.Message = e.Message;
                lsm.BoolValue = false;
            }

            return lsm;
        }
        /// <summary>
        /// There is no -1 case here: a not-found result falls to the default branch and reports the
        /// license's Remark. In this method -1001 means that removing the license from the store
        /// failed.
        /// </summary>
        public LicenseServiceMessage DeactivateLicenseOnline(string sno, string hwKey)
        {
            LicenseManager lm = new LicenseManager(LicenseRemovedHandler);
            LicenseServiceMessage lsm = new LicenseServiceMessage();

            try
            {
                PhoenixLicense license = new PhoenixLicense() { SNO = sno, HWKey = hwKey };

                int result = lm.DeactivateLicenseOnline(license);
                
                if (result >= 0)
                {
                    lsm.CustomerId = result.ToString();
                    lsm.License = (PhoenixLicenseItem)license.GetLicenseItemBase();
                    lsm.BoolValue = true;
                }
                else if (result == -1001)
                {
                    lsm.Message = "Failed to remove license from License Store.";
                    lsm.BoolValue = false;
                }
                else if (result == -1002)
                {
                    lsm.Message = "Failed to verify license code.";
                    lsm.BoolValue = false;
                }
                else
                {
                    lsm.Message = license.Remark;
                    lsm.BoolValue = false;
                }

            }
            catch (Exception e)
            {
                lsm.Message = e.Message;
                lsm.BoolValue = false;
            }

            return lsm;
        }
        /// <summary>
        /// Returns true only for ErrNo.NoError; every other code becomes false.
        /// </summary>
        public bool AddLicense(LicenseBase licenseToAdd)
        {
            LicenseManager lm = new LicenseManager();

            return lm.AddLicense(licenseToAdd) == LicenseManager.ErrNo.NoError;
        }

        /// <summary>
        /// Writes this machine's HW key onto the license before storing it, replacing any key the
        /// caller set. The argument must be a PhoenixLicense.
        /// </summary>
        public bool UpdateLicense(LicenseBase license)
        {
            LicenseManager lm = new LicenseManager();

            PhoenixLicense phoenixLicense = (PhoenixLicense)license;
            phoenixLicense.HWKey = LicenseManager.GetHWKey();

            return lm.UpdateLicense(phoenixLicense);
        }

        public bool UpdateLicenseLoginDate(string productCode, string sno)
        {
            return UpdateLicenseLoginDate(productCode, sno, true);
        }

        /// <summary>
        /// Records today as the last login date by rewriting the stored license with its Remark set
        /// to year-month-day, which GetLicense later compares with the clock. After a successful
        /// write it creates the product's registry key, which then blocks CreateDemoLicense. When
        /// alsoVerifyExpiryDate is set, it returns false for a license whose expiry day is before
        /// today, even though the date has already been written. An expiry of DateTime.MinValue is
        /// not checked.
        /// </summary>
        public bool UpdateLicenseLoginDate(string productCode, string sno, bool alsoVerifyExpiryDate)
        {
            ConsoleLog("UpdateLicenseLoginDate: " + productCode + "#" + sno);

            LicenseServiceMessage lsm = GetLicenseItem(productCode, sno);
            // A failed lookup returns false before anything is written or created.
            if (!lsm.BoolValue) return false;
            PhoenixLicenseItem lic = lsm.License;
            DateTime currentDate = DateTime.Now;
            // The time of day is dropped so that the stored date and the expiry comparison both
            // work on whole days.
            DateTime loginDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day);

            // The Remark gets a four-digit year and two-digit month and day, so GetLicense's split
            // on '-' gives exactly three integers.
            PhoenixLicense license = new PhoenixLicense()
            {
                ActivationCode = lic.ActivationCode,
                HWKey = LicenseManager.GetHWKey(),
                LicenseCode = lic.LicenseCode,
                NumberOfUsers = lic.NumberOfUser,
                ProductCode = lic.ProductCode,
                SageCoverEndDate = lic.SageCoverEndDate,
                LicenseExpiryDate = lic.LicenseExpiryDate,
                ExtraProperties = lic.ExtraProperties,
                GeneralProperties = lic.GeneralProperties,
                SNO = lic.SNO,
                Remark = string.Format("{0:d04}-{1:d02}-{2:d02}", loginDate.Year, loginDate.Month, loginDate.Day)
            };

            ConsoleLog("    license.ActivationCode    :" + license.ActivationCode);
            ConsoleLog("    license.HWKey             :" + license.HWKey);
            ConsoleLog("    license.LicenseCode       :" + license.LicenseCode);
            ConsoleLog("    license.NumberOfUsers     :" + license.NumberOfUsers);
            ConsoleLog("    license.ProductCode       :" + license.ProductCode);
            ConsoleLog("    license.SageCoverEndDate  :" + license.SageCoverEndDate.Year.ToString("d04") + "-" + license.SageCoverEndDate.Month.ToString("d02") + "-" + license.SageCoverEndDate.Day.ToString("d02"));
            ConsoleLog("    license.ExtraProperties   :" + license.ExtraProperties);
            ConsoleLog("    license.GeneralProperties :" + license.GeneralProperties);
            ConsoleLog("    license.SNO               :" + license.SNO);

            if (UpdateLicense(license))
            {
                // The key is created under the local machine hive, and only after the store update
                // succeeded.
                string key = GetKey(productCode);
                if (!BRIRITOR.Common.License.Base.Utility.IsRegistryKeyExist(key))
                {
                    Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key);
                }

                if (alsoVerifyExpiryDate && license.LicenseExpiryDate != DateTime.MinValue)
                {
                    // The expiry is cut to its day, so a license that expires today still passes
                    // and one that expired yesterday fails.
                    DateTime tmpDate = new DateTime(license.LicenseExpiryDate.Year, license.LicenseExpiryDate.Month, license.LicenseExpiryDate.Day);
                    if (tmpDate < loginDate)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns at once. The version report runs on a new thread, and its lookup failures and
        /// exceptions are only logged.
        /// </summary>
        public void UpdateLicenseAppVersion(string productCode, string sno, string version)
        {
            ConsoleLog("UpdateLicenseAppVersion: " + productCode + "#" + sno + " running on version (" + version + ")");

            System.Threading.Thread th = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(UpdateLicenseAppVersionThread));
            th.Start(new UpdateLicenseAppVersionParam() { ProductCode = productCode, Sno = sno, Version = version });
        }

        /// <summary>
        /// Carries the three values into the thread, because ParameterizedThreadStart passes a
        /// single object.
        /// </summary>
        class UpdateLicenseAppVersionParam
        {
            public string ProductCode;
            public string Sno;
            public string Version;
        }

        private void UpdateLicenseAppVersionThread(object arg)
        {
            UpdateLicenseAppVersionParam param = (UpdateLicenseAppVersionParam)arg;

            try
            {
                LicenseServiceMessage lsm = GetLicenseItem(param.ProductCode, param.Sno);
                if (!lsm.BoolValue)
                {
                    ConsoleLog("UpdateLicenseAppVersion: " + param.ProductCode + "#" + param.Sno + ": Failed" + Environment.NewLine + lsm.Message);
                    return;
                }
                // Only the license code and serial number are passed to LicenseManager, along with
                // the version.
                PhoenixLicense license = new PhoenixLicense() { LicenseCode = lsm.License.LicenseCode, SNO = lsm.License.SNO };
                LicenseManager lm = new LicenseManager();
                lm.UpdateLicenseAppVersion(license, param.Version);
                ConsoleLog("UpdateLicenseAppVersion: " + license.ProductCode + "#" + license.SNO + ": Updated");
            }
            catch (Exception e)
            {
                ConsoleLog("UpdateLicenseAppVersion: " + param.ProductCode + "#" + param.Sno + ": Failed" + Environment.NewLine + e.Message);
            }
        }

        public string GetHWKey()
        {
            return LicenseManager.GetHWKey();
        }

        /// <summary>
        /// Checked through NetworkConnection; CheckLicenseOnline uses it to stop before any online
        /// call.
        /// </summary>
        public bool IsConnectionPresent()
        {
            NetworkConnection nc = new NetworkConnection();
            return nc.isConnectionAvailable();
        }

        /// <summary>
        /// The customer profile calls go straight to LicenseManager's online methods, with no local
        /// caching or error translation.
        /// </summary>
        public SageCustomerProfile GetCustomerInfo(string emailAddress)
        {
            LicenseManager lm = new LicenseManager();
            return lm.GetCustomerOnline(emailAddress);
        }

        public SageCustomerProfile GetCustomerInfoById(string customerId)
        {
            LicenseManager lm = new LicenseManager();
            return lm.GetCustomerOnlineById(customerId);
        }

        public bool InsertCustomerInfo(SageCustomerProfile customer)
        {
            LicenseManager lm = new LicenseManager();
            return lm.InsertCustomer(customer);
        }

        /// <summary>
        /// Builds a connection string from the server, port and master database values stored as
        /// registry parameters, with a fixed user ID. The server falls back to localhost when
        /// unset. The port clause is added only when the value parses as an unsigned integer, so
        /// 1234 is kept while an empty or non-numeric value leaves the port out.
        /// </summary>
        public string GetDBConnectionString(string productCode)
        {
            string server = RegistryUtil.GetParameterValue(RegistryUtil.PARAMETER_SUBS_CONN.DB_SERVER);
            string port = RegistryUtil.GetParameterValue(RegistryUtil.PARAMETER_SUBS_CONN.DB_PORT);
            string id = "QAA";
            string pwd = "<DB_PASSWORD>";
            string schema = RegistryUtil.GetParameterValue(RegistryUtil.PARAMETER_SUBS_CONN.MASTER_DB);

            if (string.IsNullOrEmpty(server)) server = "localhost";

            uint dbPort;
            if (!string.IsNullOrEmpty(port) && uint.TryParse(port, out dbPort))
            {
                return string.Format("server={0};port={1};user id={2};password={3};persist security info=True;database={4};charset=utf8;", server, port, id, pwd, schema);
            }
            return string.Format("server={0};user id={1};password={2};persist security info=True;database={3};charset=utf8;", server, id, pwd, schema);
        }

        /// <summary>
        /// Built the same way as GetDBConnectionString, with a different fixed user ID.
        /// </summary>
        public string GetDBConnectionStringPhoenix()
        {
            string server = RegistryUtil.GetParameterValue(RegistryUtil.PARAMETER_SUBS_CONN.DB_SERVER);
            string port = RegistryUtil.GetParameterValue(RegistryUtil.PARAMETER_SUBS_CONN.DB_PORT);
            string id = "PHOENIX";
            string pwd = "<DB_PASSWORD>";
            string schema = RegistryUtil.GetParameterValue(RegistryUtil.PARAMETER_SUBS_CONN.MASTER_DB);

            if (string.IsNullOrEmpty(server)) server = "localhost";

            uint dbPort;
            if (!string.IsNullOrEmpty(port) && uint.TryParse(port, out dbPort))
            {
                return string.Format("server={0};port={1};user id={2};password={3};persist security info=True;database={4};charset=utf8;", server, port, id, pwd, schema);
            }
            return string.Format("server={0};user id={1};password={2};persist security info=True;database={3};charset=utf8;", server, id, pwd, schema);
        }

        /// <summary>
        /// Reconciles a local license with the online licensing service and waits for the result. A
        /// true BoolValue with a null License means the license itself did not change, a true
        /// BoolValue with a License means the local copy was replaced, and a non-null PhoenixMlg
        /// means the mobile checkout group was saved or removed. Failures return false with a
        /// message. An online answer with an empty license code removes the local license.
        /// </summary>
        public LicenseServiceMessage CheckLicenseOnline(string productCode, string sno)
        {
            LicenseServiceMessage lsm = GetLicenseItem(productCode, sno);
            if (!lsm.BoolValue)
            {
                return lsm;
            }

            // A missing connection returns a new message, so the license found above is not passed
            // back.
            if (!IsConnectionPresent())
            {
                lsm = new LicenseServiceMessage();
                lsm.Message = "Internet connection not available. Please make sure you are connected to the internet.";
                lsm.License = null;
                return lsm;
            }

            LicenseManager lm = new LicenseManager(LicenseRemovedHandler);
            PhoenixLicenseItem lic = lsm.License;
            // Read before going online so the local group can be compared with the remote one
            // afterwards.
            PhoenixMobileLicenseGroup pmlg = lm.GetMobileLicenseGroup(lic.ProductCode, lic.SNO);

            // Only the serial number and this machine's HW key are sent; GetLicenseOnline checks
            // the local copy and rejects a demo license first.
            lsm = GetLicenseOnline(new PhoenixLicense()
            {
                SNO = lsm.License.SNO,
                HWKey = LicenseManager.GetHWKey()
            }, "CheckLicenseOnline");

            if (!lsm.BoolValue)
            {
                return lsm;
            }

            // A non-empty Remark from the service is treated as a refusal and returned as the
            // message.
            if (!string.IsNullOrEmpty(lsm.License.Remark))
            {
                lsm.Message = lsm.License.Remark;
                lsm.BoolValue = false;
                return lsm;
            }

            // An empty license code means the service holds this license as not activated, so the
            // local copy is removed.
            if (string.IsNullOrEmpty(lsm.License.LicenseCode))
            {
                lm.RemoveLicense(lic.LicenseID);
                lsm.Message = "Local license will be removed because License Central has indicated that this license has not yet been activated.";
                lsm.BoolValue = false;
                return lsm;
            }

            // Reconciles mobile checkouts. If both sides have entries with different hashes, or
            // only the remote side has entries, the remote group is stored. Equal hashes leave it
            // alone, and entries only on the local side remove the local group. PhoenixMlg ends up
            // as the value returned by the store call, or null when nothing was done or an
            // exception was caught.
            if (lsm.PhoenixMlg != null || pmlg != null)
            {
                try
                {
                    bool hasMobileCheckout = lsm.PhoenixMlg != null && lsm.PhoenixMlg.MobileEntryCount > 0;
                    bool localHasMobileCheckout = pmlg != null && pmlg.MobileEntryCount > 0;
                    if (hasMobileCheckout && localHasMobileCheckout)
                    {
                        if (pmlg.CalculateHashCode() != lsm.PhoenixMlg.CalculateHashCode())
                        {
                            lsm.PhoenixMlg = (PhoenixMobileLicenseGroup)lm.AddMobileLicenseGroup(lsm.PhoenixMlg);
                        }
                        else
                        {
                            lsm.PhoenixMlg = null;
                        }
                    }
                    else if (hasMobileCheckout)
                    {
                        lsm.PhoenixMlg = (PhoenixMobileLicenseGroup)lm.AddMobileLicenseGroup(lsm.PhoenixMlg);
                    }
                    else if (localHasMobileCheckout)
                    {
                        lsm.PhoenixMlg = (PhoenixMobileLicenseGroup)lm.RemoveMobileLicenseGroup(pmlg);
                    }
                    else
                    {
                        lsm.PhoenixMlg = null;
                    }
                }                
                catch
                {
                    lsm.PhoenixMlg = null;
                }
            }
            else
            {
                lsm.PhoenixMlg = null;
            }

            // Null general properties from the service are compared as an empty string.
            string generalProp = lsm.License.GeneralProperties == null ? "" : lsm.License.GeneralProperties;
            // The local license is rebuilt with the remote license code. If that code verifies on
            // this machine and the general properties agree, the local copy is kept. Example: the
            // service changed only the general properties; the code still verifies but the
            // comparison fails, so the local license is replaced.
            PhoenixLicense license = new PhoenixLicense()
            {
                HWKey = LicenseManager.GetHWKey(),
                LicenseCode = lsm.License.LicenseCode,
                NumberOfUsers = lic.NumberOfUser,
                ProductCode = lic.ProductCode,
                SageCoverEndDate = lic.SageCoverEndDate,
                LicenseExpiryDate = lic.LicenseExpiryDate,
                ExtraProperties = lic.ExtraProperties,
                GeneralProperties = lic.GeneralProperties,
                SNO = lic.SNO
            };

            if (license.VerifyLicenseCode(LicenseManager.GetHWKeyB()) && generalProp.Equals(license.GeneralProperties))
            {
                lsm.License = null;
                return lsm;
            }
            else
            {
                // The old entry is removed before the new one is added, so if the add fails, the
                // store no longer holds this license.
                lm.RemoveLicense(lic.LicenseID);

                PhoenixLicense newlicense = new PhoenixLicense()
                {
                    ActivationCode = lsm.License.ActivationCode,
                    NumberOfUsers = lsm.License.NumberOfUser,
                    SageCoverEndDate = lsm.License.SageCoverEndDate,
                    LicenseExpiryDate = lsm.License.LicenseExpiryDate,
                    SNO = lsm.License.SNO,
                    HWKey = LicenseManager.GetHWKey(),
                    LicenseCode = lsm.License.LicenseCode,
                    ProductCode = lsm.License.ProductCode,
                    ExtraProperties = lsm.License.ExtraProperties,
                    GeneralProperties = lsm.License.GeneralProperties
                };

                ConsoleLog("    license.ActivationCode    :" + newlicense.ActivationCode);
                ConsoleLog("    license.NumberOfUsers     :" + newlicense.NumberOfUsers);
                ConsoleLog("    license.SageCoverEndDate  :" + newlicense.SageCoverEndDate.Year.ToString("d04") + "-" + newlicense.SageCoverEndDate.Month.ToString("d02") + "-" + newlicense.SageCoverEndDate.Day.ToString("d02"));
                ConsoleLog("    license.SNO               :" + newlicense.SNO);
                ConsoleLog("    license.HWKey             :" + newlicense.HWKey);
                ConsoleLog("    license.LicenseCode       :" + newlicense.LicenseCode);
                ConsoleLog("    license.ProductCode       :" + newlicense.ProductCode);
                ConsoleLog("    license.ExtraProperties   :" + newlicense.ExtraProperties);
                ConsoleLog("    license.GeneralProperties :" + newlicense.GeneralProperties);

                try
                {
                    // Results other than the two named failures are treated as success and return
                    // the new item.
                    var result = lm.AddLicense(newlicense);
                    if (result == LicenseManager.ErrNo.FailedAccessContainer)
                    {
                        lsm.Message = "Failed to add license to License Store.";
                        lsm.BoolValue = false;
                        return lsm;
                    }
                    else if (result == LicenseManager.ErrNo.FailedVerifyLicenseCode)
                    {
                        lsm.Message = "Failed to verify license code. It could be the license you are trying to update on this machine has been deactivated and being activated on another machine.";
                        lsm.BoolValue = false;
                        return lsm;
                    }
                    else
                    {
                        lsm.License = (PhoenixLicenseItem)newlicense.GetLicenseItemBase();
                        lsm.BoolValue = true;
                        return lsm;
                    }
                }
                catch (Exception e)
                {
                    lsm.Message = e.Message;
                    lsm.BoolValue = false;
                    return lsm;
                }
            }
        }

        /// <summary>
        /// Asynchronous counterpart of CheckLicenseOnline. It queues the request for the background
        /// updater and returns at once, and repeated requests during a cool-off period merge into
        /// one refresh.
        /// </summary>
        public void TriggerOnlineUpdateLicense(string productCode, string sno)
        {
            ConsoleLog("TriggerOnlineUpdateLicense: " + productCode + "#" + sno);

            if (_backgroundLicenseUpdater != null)
            {
                _backgroundLicenseUpdater.RequestUpdate(productCode, sno);
            }
        }

        /// <summary>
        /// Reports failure by throwing, unlike most methods here. A lookup that failed without a
        /// message throws LicenseNotFoundException, one with a message throws an Exception carrying
        /// it, and LicenseManager exceptions are logged and rethrown unchanged. On success it
        /// returns the maximum duration in days from LicenseManager.
        /// </summary>
        public int GetMobileLicenseMaxDuration(string productCode, string sno)
        {
            ConsoleLog("GetMobileLicenseMaxDuration: " + productCode + "#" + sno);
            try
            {
                LicenseServiceMessage lsm = GetLicenseItem(productCode, sno);

                if (lsm == null || lsm.License == null || !lsm.BoolValue)
                {
                    if (string.IsNullOrEmpty(lsm.Message))
                    {
                        ConsoleLog("GetMobileLicenseMaxDuration: Failed to retrieve license");
                        throw new LicenseNotFoundException();
                    }
                    else
                    {
                        throw new Exception(lsm.Message);
                    }
                }

                LicenseManager lm = new LicenseManager();
                PhoenixLicense license = new PhoenixLicense()
                {
                    ProductCode = lsm.License.ProductCode,
                    SNO = lsm.License.SNO
                };

                int maxDuration = lm.GetMobileLicenseMaxDuration(license);
                ConsoleLog("GetMobileLicenseMaxDuration: " + maxDuration + " days");
                return maxDuration;
            }
            catch (LicenseNotFoundException)
            {
                throw;
            }
            catch (Exception exc)
            {
                ConsoleLog("GetMobileLicenseMaxDuration: Exception thrown trying to get maximum duration from BC: " + exc.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns the stored mobile license groups that are PhoenixMobileLicenseGroup instances
        /// and skips other kinds.
        /// </summary>
        public List<PhoenixMobileLicenseGroup> GetMobileLicenseGroupList()
        {
            LicenseManager lm = new LicenseManager();
            List<MobileLicenseGroup> list = lm.GetAllMobileLicenseGroup();
            List<PhoenixMobileLicenseGroup> ret = new List<PhoenixMobileLicenseGroup>();
            foreach (MobileLicenseGroup lic in list)
            {
                PhoenixMobileLicenseGroup phLic = lic as PhoenixMobileLicenseGroup;
                if (phLic != null)
                {
                    ret.Add(phLic);
                }
            }
            return ret;
        }

        /// <summary>
        /// Takes a temporary seat through GetLicense under a made-up client and user ID, so a
        /// checkout is refused when the license is full. It then asks LicenseManager for a checkout
        /// key, and the finally block releases the seat. The key goes to MoKey; a refusal or
        /// exception goes to Message. Example: on a new instance the first call uses user ID
        /// Internal0 and a client ID made of a new GUID followed by :Internal0, and the next call
        /// uses Internal1.
        /// </summary>
        public MobileLicenseMessage CheckoutMobileLicense(string productCode, string sno, int validDuration, string reason)
        {
            ConsoleLog("CheckoutMobileLicense: " + productCode + "#" + sno);
            MobileLicenseMessage message = new MobileLicenseMessage();
            string phoenixId = "Internal" + _checkoutMobileLicenseRunningNumber.ToString();
            // The GUID makes the client ID, and so its session key, unique even across instances
            // whose counters hold the same value.
            string clientId = System.Guid.NewGuid().ToString() + ":" + phoenixId;
            _checkoutMobileLicenseRunningNumber++;
            try
            {
                LicenseServiceMessage lsm = GetLicense(productCode, sno, clientId, phoenixId);
                if (lsm.BoolValue)
                {
                    LicenseManager lm = new LicenseManager();
                    PhoenixLicense license = new PhoenixLicense()
                    {
                        HWKey = LicenseManager.GetHWKey(),
                        ProductCode = lsm.License.ProductCode,
                        SNO = lsm.License.SNO
                    };
                    message.MoKey = lm.CheckoutMobileLicense(license, validDuration, reason);
                }
                else
                {
                    message.Message = lsm.Message;
                }
            }
            catch (Exception e)
            {
                message.Message = e.Message;
            }
            finally
            {
                ReleaseLicense(clientId);
            }
            return message;
        }

        /// <summary>
        /// On success the key is echoed back in MoKey. Any exception from LicenseManager becomes
        /// Message, and MoKey is left unset.
        /// </summary>
        public MobileLicenseMessage CheckinMobileLicense(string moKey, string productCode, string sno)
        {
            ConsoleLog("CheckinMobileLicense: " + moKey);
            MobileLicenseMessage message = new MobileLicenseMessage();
            LicenseManager lm = new LicenseManager();
            try
            {
                lm.CheckinMobileLicense(moKey, productCode, sno);
                message.MoKey = moKey;
            }
            catch (Exception e)
            {
                message.Message = e.Message;
            }
            return message;
        }

        /// <summary>
        /// Number of entries in the stored mobile group for the license, or 0 when there is none.
        /// Expired entries still count until something purges them, as GetLicense does when the
        /// license is full.
        /// </summary>
        private int GetCheckoutMobileLicenseCount(string productCode, string sno)
        {
            LicenseManager lm = new LicenseManager();
            PhoenixMobileLicenseGroup mlg = lm.GetMobileLicenseGroup(productCode, sno);
            if (mlg != null)
            {
                return mlg.MobileEntryCount;
            }
            return 0;
        }


        /// <summary>
        /// A null lease makes .NET remoting keep this object alive for the lifetime of its
        /// application domain instead of disconnecting it when the default lease ends.
        /// </summary>
        public override Object InitializeLifetimeService()
        {
            return null;
        }
        #endregion

        #region Log method

        /// <summary>
        /// All diagnostics go to standard output.
        /// </summary>
        private static void ConsoleLog(string text)
        {
            Console.WriteLine(text);
        }
        #endregion

        /// <summary>
        /// Runs a worker thread that drains queued refresh requests, plus a per-license cool-off
        /// table. The first request for a license schedules a timer about a second later. Each
        /// timer run refreshes the license if a request arrived since the last run, then
        /// reschedules itself for the cool-off period. A run that finds no new request removes the
        /// entry, so the next request starts a new cycle.
        /// </summary>
        class BackgroundLicenseUpdater : IDisposable
        {
            /// <summary>
            /// Cool-off state for one license. New requests set NeedUpdate and a refresh clears it;
            /// CurrentLicense is the last known license, used to verify a refreshed code;
            /// CoolOffTimer is the pending one-shot timer.
            /// </summary>
            class LicenseUpdateInfo
            {
                public string LicenseId;
                public PhoenixLicense CurrentLicense;
                public System.Threading.Timer CoolOffTimer;
                public bool NeedUpdate;
            }

            /// <summary>
            /// Used in milliseconds, as 300000, for the due time of each rescheduled one-shot
            /// timer.
            /// </summary>
            private const int _coolOffPeriod = 5 * 60 * 1000; //(5) mins cool off period

            private System.Threading.Thread _thread;
            private LicenseService _licenseService;
            /// <summary>
            /// Manual-reset event that RequestUpdate signals; the worker resets it after waking.
            /// </summary>
            private System.Threading.ManualResetEvent _wakeupCall = new System.Threading.ManualResetEvent(false);
            /// <summary>
            /// Pending requests, guarded by their own lock. The worker takes them in batches.
            /// </summary>
            private List<RequestParam> _requestList = new List<RequestParam>();
            /// <summary>
            /// Keyed by license ID and holds a license only while its cool-off cycle runs. It has
            /// its own lock because timer callbacks run on thread-pool threads while the worker
            /// adds entries.
            /// </summary>
            private Dictionary<string, LicenseUpdateInfo> _coolOffTable = new Dictionary<string, LicenseUpdateInfo>();

            public BackgroundLicenseUpdater(LicenseService licenseService)
            {
                _licenseService = licenseService;
                _thread = new System.Threading.Thread(BackgroundThread);
                _thread.IsBackground = true; // keeps no stopped service's process alive
                _thread.Start();
            }

            /// <summary>
            /// The request is added and the event signalled under the same lock the worker copies
            /// under, so the worker either takes this request in its current batch or wakes again
            /// for it.
            /// </summary>
            public void RequestUpdate(string productCode, string sno)
            {
                lock (_requestList)
                {
                    _requestList.Add(new RequestParam() { ProductCode = productCode, Sno = sno });
                    _wakeupCall.Set();
                }
            }

            private void BackgroundThread()
            {
                try
                {
                    List<RequestParam> localCopyOfRequestList = new List<RequestParam>();
                    while (true)
                    {
                        // The reset comes right after waking and before the copy. A request that
                        // arrives after the copy sets the event again and is handled on the next
                        // loop.
                        _wakeupCall.WaitOne();
                        _wakeupCall.Reset();

                        lock (_requestList)
                        {
                            localCopyOfRequestList.AddRange(_requestList);
                            _requestList.Clear();
                        }

                        int offset = 0;
                        foreach (RequestParam param in localCopyOfRequestList)
                        {
                            // Each request is resolved to a local license first, and unknown,
                            // failed and demo lookups are dropped.
                            LicenseServiceMessage licSM = _licenseService.GetLicenseItem(param.ProductCode, param.Sno);
                            if (licSM != null && licSM.License != null && licSM.BoolValue)
                            {
                                PhoenixLicenseItem lic = licSM.License;

                                if (!lic.IsDemoLicense())
                                {
                                    lock (_coolOffTable)
                                    {
                                        // A license that is already cooling off only gets its flag
                                        // raised, so repeated requests merge into its next timer
                                        // run.
                                        if (_coolOffTable.ContainsKey(lic.LicenseID))
                                        {
                                            _coolOffTable[lic.LicenseID].NeedUpdate = true;
                                        }
                                        else
                                        {
                                            LicenseUpdateInfo updateInfo = new LicenseUpdateInfo();
                                            updateInfo.NeedUpdate = true;
                                            updateInfo.LicenseId = lic.LicenseID;
                                            updateInfo.CurrentLicense = new PhoenixLicense()
                                            {
                                                HWKey = LicenseManager.GetHWKey(),
                                                LicenseCode = lic.LicenseCode,
                                                NumberOfUsers = lic.NumberOfUser,
                                                ProductCode = lic.ProductCode,
                                                SageCoverEndDate = lic.SageCoverEndDate,
                                                LicenseExpiryDate = lic.LicenseExpiryDate,
                                                ExtraProperties = lic.ExtraProperties,
                                                GeneralProperties = lic.GeneralProperties,
                                                SNO = lic.SNO
                                            };
                                            // New entries in the same batch are staggered by 500
                                            // ms: the first fires after 1000 ms, the second after
                                            // 1500 ms, the third after 2000 ms. The timer is
                                            // one-shot (Infinite period); CoolOffCallback disposes
                                            // it and creates the next one.
                                            updateInfo.CoolOffTimer = new System.Threading.Timer(CoolOffCallback, updateInfo, 1000 + offset, System.Threading.Timeout.Infinite);
                                            _coolOffTable.Add(updateInfo.LicenseId, updateInfo);
                                            offset += 500;
                                        }
                                    }
                                }
                            }
                        }
                        localCopyOfRequestList.Clear();
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // Dispose aborts this thread, and this handler disposes each pending timer and
                    // clears each flag. A callback already running then finds its flag clear and
                    // removes its entry instead of refreshing.
                    lock (_coolOffTable)
                    {
                        foreach (LicenseUpdateInfo info in _coolOffTable.Values)
                        {
                            if (info.CoolOffTimer != null)
                            {
                                info.CoolOffTimer.Dispose();
                                info.CoolOffTimer = null;
                            }
                            info.NeedUpdate = false;
                        }
                    }
                }
            }

            /// <summary>
            /// One timer run for a license. Under the table lock, an entry whose flag is clear is
            /// removed, which ends its cycle, and an entry no longer in the table is made to skip.
            /// With the flag set and a connection present, it clears the flag, fetches the license
            /// online, replaces the local copy and mobile group when they differ, marks affected
            /// sessions LicenseUpdated, and reschedules for the cool-off period. Without a
            /// connection the flag stays set, so the rescheduled run tries again.
            /// </summary>
            private void CoolOffCallback(object state)
            {
                LicenseUpdateInfo updateInfo = (LicenseUpdateInfo)state;

                bool hasChanged = false;
                bool mlgHasChanged = false;

                // The one-shot timer that fired is disposed first; a new one is created at the end
                // only when this run did work.
                if (updateInfo.CoolOffTimer != null)
                {
                    updateInfo.CoolOffTimer.Dispose();
                    updateInfo.CoolOffTimer = null;
                }

                lock (_coolOffTable)
                {
                    if (_coolOffTable.ContainsKey(updateInfo.LicenseId))
                    {
                        if (!updateInfo.NeedUpdate)
                        {
                            _coolOffTable.Remove(updateInfo.LicenseId);
                        }
                    }
                    else
                    {
                        updateInfo.NeedUpdate = false;
                    }
                }

                if (updateInfo.NeedUpdate)
                {
                    NetworkConnection nc = new NetworkConnection();
                    if (nc.isConnectionAvailable())
                    {
                        // Cleared before the online call, so requests that arrive during the
                        // refresh raise it again and cause one more run after the cool-off.
                        updateInfo.NeedUpdate = false;
                        try
                        {
                            LicenseManager lm = new LicenseManager(LicenseRemovedHandler);
                            PhoenixLicense newLicense = new PhoenixLicense()
                            {
                                SNO = updateInfo.CurrentLicense.SNO,
                                HWKey = LicenseManager.GetHWKey()
                            };
                            PhoenixMobileLicenseGroup phoenixMlg;
                            // Fetches by serial number and this machine's HW key. LicenseManager
                            // fills newLicense and returns the remote mobile group.
                            int result = lm.GetLicenseOnline(newLicense, out phoenixMlg, "BackgroundLicenseUpdater");
                            if (result >= 0)
                            {
                                if (string.IsNullOrEmpty(newLicense.Remark))
                                {
                                    if (string.IsNullOrEmpty(newLicense.LicenseCode))
                                    {
                                        ConsoleLog("UpdateLicense: " + updateInfo.LicenseId + ": License not yet activated in LC");
                                    }
                                    else
                                    {
                                        try
                                        {
                                            PhoenixLicenseItem newLicItem = (PhoenixLicenseItem)newLicense.GetLicenseItemBase();
                                            // CurrentLicense is given the remote license code so
                                            // VerifyLicenseCode tests it against the local fields.
                                            // As in CheckLicenseOnline, a failed check or changed
                                            // general properties leads to replacement.
                                            updateInfo.CurrentLicense.LicenseCode = newLicItem.LicenseCode;
                                            string generalProp = newLicItem.GeneralProperties == null ? "" : newLicItem.GeneralProperties;
                                            if (!updateInfo.CurrentLicense.VerifyLicenseCode(LicenseManager.GetHWKeyB()) || !generalProp.Equals(updateInfo.CurrentLicense.GeneralProperties))
                                            {
                                                lm.RemoveLicense(updateInfo.LicenseId);
                                                if (lm.AddLicense(newLicense) == LicenseManager.ErrNo.NoError)
                                                {
                                                    // If the replacement has a different license ID, the
                                                    // table entry moves to the new key so later requests
                                                    // for that license join this cycle.
                                                    if (updateInfo.LicenseId != newLicItem.LicenseID)
                                                    {
                                                        lock (_coolOffTable)
                                                        {
                                                            if (_coolOffTable.ContainsKey(updateInfo.LicenseId))
                                                            {
                                                                _coolOffTable.Remove(updateInfo.LicenseId);
                                                                _coolOffTable.Add(newLicItem.LicenseID, updateInfo);
                                                            }
                                                        }
                                                    }
                                                    updateInfo.LicenseId = newLicItem.LicenseID;
                                                    updateInfo.CurrentLicense = newLicense;
                                                    hasChanged = true;
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            ConsoleLog("UpdateLicense: " + updateInfo.LicenseId + ": Exception thrown during License update: " + Environment.NewLine + e.Message);
                                        }

                                        try
                                        {
                                            // Same mobile group reconciliation as
                                            // CheckLicenseOnline. mlgHasChanged is true when the
                                            // store call returned a group, and it stays false when
                                            // the hashes are equal.
                                            PhoenixMobileLicenseGroup localPhoenixMlg = lm.GetMobileLicenseGroup(newLicense.ProductCode, newLicense.SNO);
                                            bool hasMobileCheckout = phoenixMlg != null && phoenixMlg.MobileEntryCount > 0;
                                            bool localHasMobileCheckout = localPhoenixMlg != null && localPhoenixMlg.MobileEntryCount > 0;
                                            if (hasMobileCheckout && localHasMobileCheckout)
                                            {
                                                if (localPhoenixMlg.CalculateHashCode() != phoenixMlg.CalculateHashCode())
                                                {
                                                    mlgHasChanged = lm.AddMobileLicenseGroup(phoenixMlg) != null;
                                                }
                                            }
                                            else if (hasMobileCheckout)
                                            {
                                                mlgHasChanged = lm.AddMobileLicenseGroup(phoenixMlg) != null;
                                            }
                                            else if (localHasMobileCheckout)
                                            {
                                                mlgHasChanged = lm.RemoveMobileLicenseGroup(localPhoenixMlg) != null;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            ConsoleLog("UpdateLicense: " + updateInfo.LicenseId + ": Exception thrown during Mobile License Group update: " + Environment.NewLine + e.Message);
                                        }
                                    }
                                }

                                if (hasChanged || mlgHasChanged)
                                {
                                    ConsoleLog("UpdateLicense: " + updateInfo.LicenseId + ": License updated = " + hasChanged + ": Mobile License Group updated = " + mlgHasChanged);

                                    // Uses the copied session list, so sessions can be flagged
                                    // without holding the session table lock. Only sessions whose
                                    // ID matches the license ID, which may have just changed, are
                                    // marked, ignoring case.
                                    foreach (ClientSessionEntity entity in _licenseService.GetSessionList())
                                    {
                                        if (entity.LicenseID.Equals(updateInfo.LicenseId, System.StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            entity.Status = ClientSessionStatus.LicenseUpdated;
                                        }
                                    }
                                }
                                else
                                {
                                    ConsoleLog("UpdateLicense: " + updateInfo.LicenseId + ": Nothing to be updated");
                                }
                            }
                            else if (result == -1)
                            {
                                ConsoleLog("UpdateLicense: " + updateInfo.LicenseId + ": License not found in LC");
                            }
                        }
                        catch (Exception e)
                        {
                            ConsoleLog("UpdateLicense: " + updateInfo.LicenseId + ": Failed: " + Environment.NewLine + e.Message);
                        }
                    }
                    else
                    {
                        ConsoleLog("UpdateLicense: " + updateInfo.LicenseId + ": Failed: No internet connection available");
                    }

                    // Next run after the cool-off. It either refreshes again or, finding no new
                    // request, ends the cycle.
                    updateInfo.CoolOffTimer = new System.Threading.Timer(CoolOffCallback, updateInfo, _coolOffPeriod, System.Threading.Timeout.Infinite);
                }
                else
                {
                    ConsoleLog("UpdateLicense: " + updateInfo.LicenseId + ": Cool-off period ended");
                }
            }

            /// <summary>
            /// Does the same marking as the outer handler, but through GetSessionList, so it never
            /// takes the session table lock itself, and it ignores case.
            /// </summary>
            private void LicenseRemovedHandler(string licenseId)
            {
                foreach (ClientSessionEntity entity in _licenseService.GetSessionList())
                {
                    if (entity.LicenseID.Equals(licenseId, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        entity.Status = ClientSessionStatus.LicenseRemoved;
                    }
                }
            }

            /// <summary>
            /// Aborting the worker raises ThreadAbortException inside it, which runs its timer
            /// clean-up handler. The service reference is then dropped.
            /// </summary>
            public void Dispose()
            {
                if (_thread != null)
                {
                    _thread.Abort();
                    _thread = null;
                }
                _licenseService = null;
            }

            /// <summary>
            /// One queued refresh request. Either field may be empty, and GetLicenseItem's matching
            /// rules apply.
            /// </summary>
            class RequestParam
            {
                public string ProductCode;
                public string Sno;
            }
        }
    }
}
