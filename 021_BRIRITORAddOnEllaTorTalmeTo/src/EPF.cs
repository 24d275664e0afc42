/*
 * Holds one EPF contribution record as plain string properties, with no validation or formatting.
 * ELLATOR_FILETYPE is a static, writable field shared by every instance, and it names the file
 * type.
 */
namespace BRIRITOR.AddOn.EllaTor.TalmeTo
{
    /// <summary>
    /// EPF Class for EPF
    /// </summary>
    public class EPF
    {
        public static string ELLATOR_FILETYPE = "EPF FILE";

        public string EPF_EmployeeContribute { get; set; }

        public string EPF_EmployeeInitial { get; set; }

        public string EPF_EmployeeName { get; set; }

        public string EPF_EmployerContribute { get; set; }

        public string EPF_ICNumber { get; set; }

        public string EPF_Number { get; set; }

        public string EPF_TransactionIdentifier { get; set; }

        public string EPF_Wages { get; set; }

    }
}
