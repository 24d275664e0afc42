namespace BRIRITOR.Common.LicenseUtils
{
  public static class StringExtension
  {
    /// <summary>
    /// A plain static helper, not an extension method. Returns "" for null, otherwise the same
    /// string.
    /// </summary>
    public static string NullToEmpty(string str)
    {
      if (str != null) { return str; }
      return "";
    }
  }
}
