/*
 * Outcome of an operation on a device: result and action enums, an error value range, the ids and
 * values as single strings, an error text and a NoFurtherOperation flag.
 */
using GaldaRel.Enums;

namespace GaldaRel.Models
{
    public class OperateOnDeviceResult
    {
        public bool NoFurtherOperation { get; set; }
        public DeviceActionResultEnum Result { get; set; }
        public OperateOnDeviceActionEnum HomematicAction { get; set; }
        public decimal ErrorMinimumValue { get; set; }
        public decimal ErrorMaximumValue { get; set; }
        public string AllIseIds { get; set; }
        public string AllIseValues { get; set; }
        public string OperationErrorString { get; set; }

        /// <summary>
        /// Starts both enums at None and the range at 0 to 0, and sets the id and value strings to
        /// empty rather than null. OperationErrorString is left null.
        /// </summary>
        public OperateOnDeviceResult()
        {
            Result = DeviceActionResultEnum.None;
            HomematicAction = OperateOnDeviceActionEnum.None;
            ErrorMaximumValue = 0;
            ErrorMinimumValue = 0;
            AllIseIds = string.Empty;
            AllIseValues = string.Empty;
            NoFurtherOperation = false;
        }
    }
}
