/*
 * Holds the outcome of one RPC command: the Fail and Success factories fill the flags, the
 * response text and the error message, and RpcClient reads HasFailure, Unauthorized and
 * Unavailable to update its state.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using GaldaRel.NetConfig;

namespace GaldaRel.XmlRpc
{

    public class RpcCommandResult
    {
        public bool HasFailure { get; private init; }
        public string Result { get; private set; }
        public string ErrorMessage { get; private init; }
        public bool Unauthorized { get; private set; }
        public bool Unavailable { get; private set; }
        public BidCosInterface InterfaceType { get; }

        public override string ToString()
        {
            return HasFailure ? $"ERROR: {ErrorMessage}" : $"OK: {Result}";
        }

        /// <summary>
        /// Replaces every ,"VALUES","VALUES"]} with ]}, so ["A","VALUES","VALUES"]} becomes ["A"]}.
        /// </summary>
        public void FixCuxDResponse()
        {
            Result = Result.Replace(",\"VALUES\",\"VALUES\"]}", "]}");
        }
        
        public static RpcCommandResult Fail(string errorMessage, BidCosInterface interfaceType, bool unauthorized = false) => new (interfaceType)
        {
            Unauthorized = unauthorized,
            HasFailure = true,
            ErrorMessage = errorMessage,
            Result = string.Empty
        };

        /// <summary>
        /// Unavailable is true when the text equals UNAVAILABLE in any letter case.
        /// </summary>
        public static RpcCommandResult Success(string okResult, BidCosInterface interfaceType) => new (interfaceType)
        {
            HasFailure = false,
            Result = okResult,
            ErrorMessage = string.Empty,
            Unavailable = "UNAVAILABLE".Equals(okResult, StringComparison.OrdinalIgnoreCase)
        };

        public RpcCommandResult(BidCosInterface interfaceType)
        {
            InterfaceType = interfaceType;
        }
    }
}
