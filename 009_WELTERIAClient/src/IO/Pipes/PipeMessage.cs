/*
 * Pairs a message type name with a JSON payload value.
 */
using WELTERIA.Core.Text.Json;
using System;

namespace WELTERIA.Client.IO.Pipes
{
    public class PipeMessage
    {
        public string Type { get; set; }

        public IJsonValue Payload { get; set; }
    }
}
