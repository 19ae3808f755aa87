namespace GaldaRel.NetConfig;

using GaldaRel.XmlRpc;

/// <summary>
/// A channel description built either from a typed RPC record or from raw struct members. Valid
/// tells whether construction succeeded.
/// </summary>
public class RpcChannel
{
    /// <summary>
    /// The typed source always produces a valid channel. AesActive is true for any non-zero value.
    /// </summary>
    public RpcChannel(RpcDeviceOrChannel rpcDeviceOrChannel)
    {
        this.Index = rpcDeviceOrChannel.Index;
        this.ChannelAddress = rpcDeviceOrChannel.Address;
        this.ChannelType = rpcDeviceOrChannel.DeviceOrChannelType;
        this.LinkSourceRoles = rpcDeviceOrChannel.LinkSourceRoles;
        this.Parent = rpcDeviceOrChannel.Parent;
        this.ParentType = rpcDeviceOrChannel.ParentType;
        this.LinkTargetRoles = rpcDeviceOrChannel.LinkTargetRoles;
        this.AesActive = rpcDeviceOrChannel.AesActive != 0;
        this.Version = rpcDeviceOrChannel.Version;
        this.Flags = rpcDeviceOrChannel.Flags;
        this.Direction = rpcDeviceOrChannel.Direction;
        this.Valid = true;
    }

    /// <summary>
    /// Fills the channel from raw struct members. Valid stays false when the struct type was not
    /// identified, when it was identified as a device, or when any value has an unexpected type.
    /// </summary>
    public RpcChannel(RpcStructProperties values)
    {
        this.Valid = false;
        if (!values.TypeIdentified)
        {
            return;
        }

        if (values.IsDevice)
        {
            return;
        }

        try
        {
            // Keys without a case, such as TEAM_CHANNELS, are skipped silently. CHILDREN and the
            // firmware keys are accepted but not stored.
            foreach (var property in values.StructProperties)
            {
                var value = property.Value;
                switch (property.Key)
                {
                    case "INDEX":
                        {
                            // A boxed value of another type, such as a long or a string, makes
                            // this cast throw. A null value also throws for int fields, while
                            // string fields accept null.
                            this.Index = (int)value;
                            break;
                        }

                    case "ADDRESS":
                        {
                            this.ChannelAddress = (string)value;
                            break;
                        }

                    case "TYPE":
                        {
                            this.ChannelType = (string)value;
                            break;
                        }

                    case "LINK_SOURCE_ROLES":
                        {
                            this.LinkSourceRoles = (string)value;
                            break;
                        }

                    case "PARENT":
                        {
                            this.Parent = (string)value;
                            break;
                        }

                    case "PARENT_TYPE":
                        {
                            this.ParentType = (string)value;
                            break;
                        }

                    case "LINK_TARGET_ROLES":
                        {
                            this.LinkTargetRoles = (string)value;
                            break;
                        }

                    case "GROUP":
                        {
                            this.Group = (string)value;
                            break;
                        }

                    case "AES_ACTIVE":
                        {
                            this.AesActive = (int)value != 0;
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

                    case "INTERFACE":
                        {
                            this.Interface = (string)value;
                            break;
                        }

                    case "TEAM":
                        {
                            this.Team = (string)value;
                            break;
                        }

                    case "TEAM_TAG":
                        {
                            this.TeamTag = (string)value;
                            break;
                        }

                    case "ROAMING":
                        {
                            this.Roaming = (int)value != 0;
                            break;
                        }

                    case "DIRECTION":
                        {
                            this.Direction = (int)value;
                            break;
                        }

                    case "CHILDREN":
                        {
                            break;
                        }

                    case "FIRMWARE":
                        {
                            break;
                        }

                    case "AVAILABLE_FIRMWARE":
                        {
                            break;
                        }

                    case "FIRMWARE_UPDATE_STATE":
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

        // Reached only when every member converted.
        this.Valid = true;
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="RpcChannel"/> is valid.
    /// </summary>
    /// <value>
    ///   <c>true</c> if valid; otherwise, <c>false</c>.
    /// </value>
    public bool Valid { get; set; }

    /// <summary>
    /// Gets the type of the HomeMatic channel to create.
    /// </summary>
    /// <value>
    /// The type of the channel.
    /// </value>
    public string? ChannelType { get; set; }

    /// <summary>
    /// Gets or sets the HomeMatic channel address.
    /// </summary>
    /// <value>
    /// The channel address.
    /// </value>
    public string? ChannelAddress { get; set; }

    /// <summary>
    /// Gets or sets the parent.
    /// </summary>
    /// <value>
    /// The parent.
    /// </value>
    public string? Parent { get; set; }

    /// <summary>
    /// Gets or sets the type of the parent.
    /// </summary>
    /// <value>
    /// The type of the parent.
    /// </value>
    public string? ParentType { get; set; }

    /// <summary>
    /// Gets or sets the index.
    /// </summary>
    /// <value>
    /// The index.
    /// </value>
    public int Index { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [aes active].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [aes active]; otherwise, <c>false</c>.
    /// </value>
    public bool AesActive { get; set; }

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
    /// Gets or sets the link roles of the source device.
    /// </summary>
    /// <value>
    /// The link roles of the source device.
    /// </value>
    public string? LinkSourceRoles { get; set; }

    /// <summary>
    /// Gets or sets the link roles of the target device.
    /// </summary>
    /// <value>
    /// The link roles.
    /// </value>
    public string? LinkTargetRoles { get; set; }

    /// <summary>
    /// Gets or sets the direction.
    /// </summary>
    /// <value>
    /// The direction.
    /// </value>
    public int Direction { get; set; }

    /// <summary>
    /// Gets or sets the group.
    /// </summary>
    /// <value>
    /// The group.
    /// </value>
    public string? Group { get; set; }

    /// <summary>
    /// Gets or sets the team.
    /// </summary>
    /// <value>
    /// The team.
    /// </value>
    public string? Team { get; set; }

    /// <summary>
    /// Gets or sets the team tag.
    /// </summary>
    /// <value>
    /// The team tag.
    /// </value>
    public string? TeamTag { get; set; }

    /// <summary>
    /// Gets or sets the channels interface address.
    /// </summary>
    /// <value>
    /// The channels interface.
    /// </value>
    public string? Interface { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="RpcChannel"/> is roaming.
    /// </summary>
    /// <value>
    ///   <c>true</c> if roaming; otherwise, <c>false</c>.
    /// </value>
    public bool Roaming { get; set; }
}
