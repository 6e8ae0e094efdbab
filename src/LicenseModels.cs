namespace WordPRIRENIA0AddIn
{
    /// <summary>A payment order for a licence plan, paid by bank transfer through a VietQR code.</summary>
    public class VietQrOrderInfo
    {
        public string OrderCode { get; set; }
        public long AmountVnd { get; set; }
        public string BankId { get; set; }
        public string AccountNo { get; set; }
        public string AccountName { get; set; }
        public string QrImageUrl { get; set; }
        public string Status { get; set; }
        public string LicenseKey { get; set; }
    }

    /// <summary>The licence state of this machine, as LicenseForm shows it.</summary>
    public class LicenseStatusInfo
    {
        public bool IsActivated { get; set; }
        public string HardwareId { get; set; }
        public string LicenseKey { get; set; }
        public string Message { get; set; }
    }
}
