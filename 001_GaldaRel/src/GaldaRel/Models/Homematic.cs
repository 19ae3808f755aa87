/*
 * Form model with two required strings. By default, RequiredAttribute rejects null, empty or
 * whitespace-only values and reports the message attached to it.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace GaldaRel.Models
{
    public class Homematic
    {
        [Required(ErrorMessage = "Eine IP-Adresse ist erforderlich")]
        [DisplayName("IP-Adresse")]
        public string IpAddress { get; set; }

        [Required(ErrorMessage = "Die Seriennummer ist erforderlich")]
        [DisplayName("Seriennummer")]
        public string Serialnumber { get; set; }
    }
}
