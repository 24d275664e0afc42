namespace BRIRITOR.Common.LicenseUtils
{
  public static class StringExtension
  {
    /// <summary>
    /// An extension method. Returns "" for null, otherwise the same
    /// string.
    /// </summary>
    public static string NullToEmpty(this string str)
    {
      if (str != null) { return str; }
      return "";
    }
  }
}
