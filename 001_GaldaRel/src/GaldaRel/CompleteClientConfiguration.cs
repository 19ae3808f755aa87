/*
 * Holds the text of a client configuration file as a router command response.
 */
namespace GaldaRel;

public class CompleteClientConfiguration : RouterCommandResponse
{
    public string ConfigurationFileContent { get; set; }
}
