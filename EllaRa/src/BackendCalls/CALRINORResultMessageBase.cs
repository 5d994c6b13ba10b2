namespace EllaRa.BackendCalls
{
    /// <summary>
    /// The message field that every backend answer carries.
    /// </summary>
    [System.Serializable]
    public class CALRINORResultMessageBase
    {
        public string message;
    }
}
