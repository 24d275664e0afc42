/*
 * Holds the response payload that VFP builds through the With* methods. Each call replaces Data
 * with a new value, so only the last call counts.
 */
using WELTERIA.Core;
using System;

namespace WELTERIA.Client.VFP
{
    /// <summary>
    /// This class is just an adapter for VFP, using it in the managed code!
    /// </summary>
    internal class VfpMessageResponse : IVfpMessasgeResponse
    {
        private readonly MessageResponse _response;

        internal object Data { get; private set; }

        public IVfpMessageHeaders Headers { get; }

        public VfpMessageResponse(MessageResponse response)
        {
            _response = response;
            this.Headers = new VfpMessageHeader(_response.Headers);
        }

        public IVfpObjectWriter WithMappedEntity(object[] entityValues, IVfpEntityMapper entityMapper) => (IVfpObjectWriter)(Data = entityMapper.MapToObj(entityValues));

        public IVfpObjectWriter WithEntity(object[] entityValues, object[,] fieldStructure) => WithMappedEntity(entityValues, new VfpEntityMapper(fieldStructure));

        /// <summary>
        /// The object and list variants store the new container and return it, so it can be filled
        /// in place.
        /// </summary>
        public IVfpObjectWriter WithObject() => (VfpObject)(Data = new VfpObject());

        public IVfpListWriter WithList() => (VfpList)(Data = new VfpList());

        /// <summary>
        /// The usual Convert rules apply: null gives an empty string, 0 or false, and text such as
        /// "abc" throws FormatException in the number and boolean cases.
        /// </summary>
        public void WithString(object value) => Data = Convert.ToString(value);

        public void WithNumber(object value) => Data = Convert.ToDecimal(value);

        public void WithBoolean(object value) => Data = Convert.ToBoolean(value);
    }
}
