/*
 * Holds software identification tag settings: an on/off flag, plus creator name and registration
 * id strings that stay null until set.
 */
namespace AdminStudio.Utilities.Model
{
    public class AdminStudioSoftwareTagOptions
    {
        private bool enableSoftwareIdTagCreation;
        private string creatorName;
        private string creatorRegId;

        public bool EnableSoftwareIdTagCreation { get => enableSoftwareIdTagCreation; set => enableSoftwareIdTagCreation = value; }
        public string CreatorName { get => creatorName; set => creatorName = value; }
        public string CreatorRegId { get => creatorRegId; set => creatorRegId = value; }
    }
}
