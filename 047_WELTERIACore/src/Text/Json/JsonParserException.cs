using System;

namespace WELTERIA.Core.Text.Json
{
    public class JsonParserException : Exception
    {
        public JsonParserException(string message) : base(message)
        {
        }
    }
}
