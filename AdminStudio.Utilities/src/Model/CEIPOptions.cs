
/*
 * Holds the CEIP participation setting as a short, with a fixed web address.
 */
namespace AdminStudio.Utilities.Model
{
    public class CEIPOptions
    {
        public const string CEIPURL = "http://www.vendor.example/ceip";

        public short ParticipateInCEIP { get; set; }
    }
}
