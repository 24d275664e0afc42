/*
 * Signature for a callback taking two strings, sno and activationCode.
 */
namespace BRIRITOR.Common.OnlineProductStore.PurchaseLicenseForm
{
    public delegate void PurchaseSuccessfulDelegate(string sno, string activationCode);
}
