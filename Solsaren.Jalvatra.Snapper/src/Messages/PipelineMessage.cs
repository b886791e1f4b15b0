/*
 * Serializable message pairing a pipeline message type with its string arguments. The array
 * reference is stored as passed in.
 */
using System;
using Solsaren.Jalvatra.Snapper.Enum;

namespace Solsaren.Jalvatra.Snapper.Messages
{
    [Serializable]
    public class PipelineMessage
    {
        public PipelineMessage(PipelineMessageType type, string[] arguments)
        {
            Type = type;
            Arguments = arguments;
        }

        #region Properties

        public PipelineMessageType Type { get; set; }

        public string[] Arguments { get; set; }

        #endregion
    }
}
