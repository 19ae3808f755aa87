namespace GaldaRel.NetConfig;

using System;
using GaldaRel.XmlRpc;

/// <summary>
/// A device description built either from a typed RPC record or from raw struct members. Valid
/// tells whether construction succeeded.
/// </summary>
public class RpcDevice
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RpcDevice" /> class.
    /// </summary>
    /// <param name="rpcDeviceOrChannel">The RPC client.</param>
    /// <param name="interfaceType">Type of the interface.</param>
    public RpcDevice(RpcDeviceOrChannel rpcDeviceOrChannel, BidCosInterface interfaceType)
    {
        // RfAddress, AvailableFirmware, Updatable, Roaming and RxMode are not copied by this
        // constructor and keep their defaults.
        this.Valid = false;
        this.Interface = this.GetInterfaceString(interfaceType);

        this.DeviceType = rpcDeviceOrChannel.DeviceOrChannelType;
        this.DeviceAddress = rpcDeviceOrChannel.Address;
        this.Parent = rpcDeviceOrChannel.Parent;
        this.Firmware = rpcDeviceOrChannel.Firmware;
        this.Version = rpcDeviceOrChannel.Version;
        this.Flags = rpcDeviceOrChannel.Flags;
        this.Valid = true;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RpcDevice" /> class.
    /// </summary>
    /// <param name="values">The values.</param>
    /// <param name="interfaceType">Type of the interface.</param>
    public RpcDevice(RpcStructProperties values, BidCosInterface interfaceType)
    {
        this.Valid = false;
        // Set before the early returns, so even an invalid device reports its interface name.
        this.Interface = this.GetInterfaceString(interfaceType);

        if (!values.TypeIdentified)
        {
            return;
        }

        // Channel structs are rejected here, since RpcChannel handles them.
        if (!values.IsDevice)
        {
            return;
        }

        try
        {
            // Keys without a case are skipped silently. The channel-only keys listed below are
            // accepted but not stored.
            foreach (var property in values.StructProperties)
            {
                var value = property.Value;
                switch (property.Key)
                {
                    case "TYPE":
                        {
                            this.DeviceType = (string)value;
                            break;
                        }

                    case "ADDRESS":
                        {
                            this.DeviceAddress = (string)value;
                            break;
                        }

                    case "RF_ADDRESS":
                        {
                            this.RfAddress = (int)value;
                            break;
                        }

                    case "PARENT":
                        {
                            this.Parent = (string)value;
                            break;
                        }

                    case "FIRMWARE":
                        {
                            this.Firmware = (string)value;
                            break;
                        }

                    case "AVAILABLE_FIRMWARE":
                        {
                            this.AvailableFirmware = (string)value;
                            break;
                        }

                    case "UPDATABLE":
                        {
                            // UPDATABLE may arrive as a boolean or as an integer, where non-zero
                            // means true. Any other type makes the cast throw and leaves the
                            // device invalid.
                            if (value is bool updatable)
                            {
                                this.Updatable = updatable;
                            }
                            else
                            {
                                this.Updatable = (int)value != 0;
                            }

                            break;
                        }

                    case "VERSION":
                        {
                            this.Version = (int)value;
                            break;
                        }

                    case "FLAGS":
                        {
                            this.Flags = (int)value;
                            break;
                        }

                    case "ROAMING":
                        {
                            this.Roaming = (int)value != 0;
                            break;
                        }

                    case "RX_MODE":
                        {
                            this.RxMode = (int)value;
                            break;
                        }

                    case "INDEX":
                        {
                            break;
                        }

                    case "GROUP":
                        {
                            break;
                        }

                    case "PARENT_TYPE":
                        {
                            break;
                        }

                    case "FIRMWARE_UPDATE_STATE":
                        {
                            break;
                        }

                    case "LINK_SOURCE_ROLES":
                        {
                            break;
                        }

                    case "LINK_TARGET_ROLES":
                        {
                            break;
                        }
                }
            }
        }
        catch
        {
            // Fields assigned before the failing member keep their values, but Valid remains
            // false.
            return;
        }

        this.Valid = true;
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="RpcDevice"/> is valid.
    /// </summary>
    /// <value>
    ///   <c>true</c> if valid; otherwise, <c>false</c>.
    /// </value>
    public bool Valid { get; set; }

    /// <summary>
    /// Gets the type of the HomeMatic device to create.
    /// </summary>
    /// <value>
    /// The type of the device.
    /// </value>
    public string? DeviceType { get; set; }

    /// <summary>
    /// Gets or sets the Homematic device address.
    /// </summary>
    /// <value>
    /// The device address.
    /// </value>
    public string? DeviceAddress { get; set; }

    /// <summary>
    /// Gets or sets the Homematic rf address.
    /// </summary>
    /// <value>
    /// The rf address.
    /// </value>
    public int RfAddress { get; set; }

    /// <summary>
    /// Gets or sets the parent.
    /// </summary>
    /// <value>
    /// The parent.
    /// </value>
    public string? Parent { get; set; }

    /// <summary>
    /// Gets or sets the firmware.
    /// </summary>
    /// <value>
    /// The firmware.
    /// </value>
    public string? Firmware { get; set; }

    /// <summary>
    /// Gets or sets the available firmware.
    /// </summary>
    /// <value>
    /// The available firmware.
    /// </value>
    public string? AvailableFirmware { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="RpcDevice"/> is updatable.
    /// </summary>
    /// <value>
    ///   <c>true</c> if updatable; otherwise, <c>false</c>.
    /// </value>
    public bool Updatable { get; set; }

    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    /// <value>
    /// The version.
    /// </value>
    public int Version { get; set; }

    /// <summary>
    /// Gets or sets the flags.
    /// </summary>
    /// <value>
    /// The flags.
    /// </value>
    public int Flags { get; set; }

    /// <summary>
    /// Gets the name of the interface to which the device is connected.
    /// </summary>
    /// <value>
    /// The interface.
    /// </value>
    public string? Interface { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="RpcDevice"/> is roaming.
    /// </summary>
    /// <value>
    ///   <c>true</c> if roaming; otherwise, <c>false</c>.
    /// </value>
    public bool Roaming { get; set; }

    /// <summary>
    /// Gets or sets the RX mode of the HomeMatic device.
    /// </summary>
    /// <value>
    /// The rx mode.
    /// </value>
    public int RxMode { get; set; }

    private string GetInterfaceString(BidCosInterface interfaceType)
    {
        // Values outside the listed members also map to "Unknown".
        return interfaceType switch
        {
            BidCosInterface.Unknown => "Unknown",
            BidCosInterface.BidCosRf => "BidCos-RF",
            BidCosInterface.Hvl => "Hvl",
            BidCosInterface.HmIp => "HmIP-RF",
            BidCosInterface.BidCosWired => "BidCos-Wired",
            BidCosInterface.VirtualDevices => "VirtualDevices",
            BidCosInterface.CuxD => "CUxD",
            _ => "Unknown",
        };
    }
}
