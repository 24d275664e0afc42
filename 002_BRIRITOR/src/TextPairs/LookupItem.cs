/*
 * Pairs a code string with a name string as public, settable fields.
 */
namespace TextPairs
{
    internal class LookupItem
    {
        public LookupItem()
        {

        }
        /// <summary>
        /// Both fields stay null until a caller assigns them.
        /// </summary>
        public string Code;
        public string Name;
    }
}
