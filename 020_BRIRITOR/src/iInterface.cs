// Type: BRIRITOR.iInterface
using System;
using System.EnterpriseServices;
using System.Net.Mail;

namespace BRIRITOR
{
  [Description("Interface Serviced Component")]
  public interface iInterface
      {
        /// <summary>
        /// Only the send operation is declared here; checkConnection is reachable through the class
        /// alone.
        /// </summary>
        int emailSend(string strFromAdd, string strToAdd, string strSubject, string strContent, string strAttcPath);
      }
}
