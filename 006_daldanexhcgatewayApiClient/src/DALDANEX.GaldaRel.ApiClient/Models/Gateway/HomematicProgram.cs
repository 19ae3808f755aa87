/*
 * Plain data holder for a program: numeric id, name, description and two independent boolean
 * flags.
 */
namespace DALDANEX.GaldaRel.ApiClient.Models.Gateway;

public class HomematicProgram
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public bool IsActive { get; set; }
    public bool IsAlexaActivated { get; set; }
}
