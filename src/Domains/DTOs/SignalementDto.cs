/*
 * Carries a report's id, its reason, an optional other reason and its status, all as text.
 */
using Com.Brimedor.Domains.Entities;

namespace Com.Brimedor.Domains.DTOs
{
    public class SignalementDto
    {
        public long Id { get; set; }
        public string RaisonSignalement { get; set; }
        public string AutreRaison { get; set; }
        public string Statut { get; set; }
    }
}
