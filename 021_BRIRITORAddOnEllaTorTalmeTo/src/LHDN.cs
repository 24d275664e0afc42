namespace BRIRITOR.AddOn.EllaTor.TalmeTo
{
    /// <summary>
    /// LHDN class for LHDN (income tax deduction) file type
    /// </summary>
    public class LHDN
    {
        public static string ELLATOR_FILETYPE = "LHDN FILE";
    }
}
