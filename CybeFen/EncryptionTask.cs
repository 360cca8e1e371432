namespace CybeFen
{
    /// <summary>
    /// One step of the encryption wizard's summary page, shown as a row of its task grid.
    /// </summary>
    public class EncryptionTask
    {
        public string Name { get; set; }
        public TaskStatus Status { get; set; }
        public string ErrorMessage { get; set; }
    }
}
