/*
 * Abstract, serializable contract for a group of mobile licenses. For each online call it supplies
 * a URL and a matching NameValueCollection of parameters. The calls are a maximum-duration query
 * plus check-out and check-in, each split into a request and a confirm step.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using System.Xml;

namespace BRIRITOR.Common.License.Base
{
    [Serializable]
    public abstract class MobileLicenseGroup
    {
        public abstract string Id { get; }
        public abstract XmlDocument GetXML();

        public abstract string GetCheckoutMaxDurationURL();

        public abstract string RequestCheckoutURL();
        public abstract string ConfirmCheckoutURL();
        public abstract string RequestCheckinURL();
        public abstract string ConfirmCheckinURL();

        public abstract NameValueCollection GetCheckoutMaxDurationParam();

        /// <summary>
        /// Only the check-out request takes a duration and remark, while the confirm and check-in
        /// builders each take a moKey instead.
        /// </summary>
        public abstract NameValueCollection RequestCheckoutParam(
            int    validDuration,
            string remark);
        public abstract NameValueCollection ConfirmCheckoutParam(string moKey);
        public abstract NameValueCollection RequestCheckinParam(string moKey);
        public abstract NameValueCollection ConfirmCheckinParam(string moKey);
    }
}
