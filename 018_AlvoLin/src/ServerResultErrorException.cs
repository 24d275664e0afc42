using System;
using System.Runtime.Serialization;

namespace AlvoLin
{
    /// <summary>
    /// The server answered with a negative result; ErrorNumber is that result.
    /// </summary>
    [Serializable]
    public class ServerResultErrorException : ServerResultException
    {
        private int _errorNumber;

        public int ErrorNumber
        {
            get { return _errorNumber; }
        }

        public ServerResultErrorException(int errorNumber, string message) : base(message)
        {
            _errorNumber = errorNumber;
        }

        protected ServerResultErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _errorNumber = info.GetInt32("_errorNumber");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_errorNumber", _errorNumber);
        }
    }
}
