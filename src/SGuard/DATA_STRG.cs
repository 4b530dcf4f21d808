namespace SGuard
{
    /// <summary>
    /// One storage slot of CSecureVarBase. A struct, so a new slot array holds usable slots.
    /// </summary>
    public struct DATA_STRG
    {
        public byte[] acStorage;
        public byte[] acGarbage;
        public bool bActive;
    }
}
