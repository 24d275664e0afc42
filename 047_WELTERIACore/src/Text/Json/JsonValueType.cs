namespace WELTERIA.Core.Text.Json
{
    public enum JsonValueType
    {
        Object,
        Array,
        String,
        Number,
        Boolean,
    }
}
