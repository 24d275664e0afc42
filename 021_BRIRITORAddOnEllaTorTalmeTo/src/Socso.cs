/*
 * Holds one SOCSO payment record as plain string properties; the static, writable ELLATOR_FILETYPE
 * field is shared by every instance and names its file type.
 */
namespace BRIRITOR.AddOn.EllaTor.TalmeTo
{
    /// <summary>
    /// Socso class for Socso Payment Text Structure
    /// </summary>
    public class Socso
    {
        public static string ELLATOR_FILETYPE = "SOCSO FILE";

        public string SOCSO_Amount { get; set; }

        public string SOCSO_EmployeeName { get; set; }

        public string SOCSO_ICNumber { get; set; }

        public string SOCSO_SOCSONumber { get; set; }

        public string SOCSO_TransactionIdentifier { get; set; }
    }
}
