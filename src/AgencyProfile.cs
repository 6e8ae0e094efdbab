namespace WordPRIRENIA0AddIn
{
    /// <summary>
    /// The issuing unit's details used in the header block and the signature block.
    /// </summary>
    public class AgencyProfile
    {
        public string ProfileName { get; set; }
        public string ParentAgency { get; set; }
        public string IssuingAgency { get; set; }
        public string AgencyShortCode { get; set; }
        public string PlaceName { get; set; }
        public string SignerTitle { get; set; }
        public string SignerName { get; set; }

        public AgencyProfile Clone()
        {
            return (AgencyProfile)MemberwiseClone();
        }

        // List boxes show the profile by its name.
        public override string ToString()
        {
            return ProfileName ?? "";
        }
    }
}
