namespace WELTERIA.Core.Text
{
    public static class StringExtension
    {
        public static bool HasSomething(this string value) => !string.IsNullOrEmpty(value);

        public static bool NotBlank(this string value) => !string.IsNullOrWhiteSpace(value);

        public static bool TryGetIndexOf(this string value, char c, out int index) => (index = value.IndexOf(c)) >= 0;
    }
}
