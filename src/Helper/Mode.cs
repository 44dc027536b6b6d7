namespace F500BacNetEvaluation.Helper
{
    /// <summary>
    /// How the assigner searches for and assigns device IDs: one ID, or a From/To range.
    /// </summary>
    public enum Mode
    {
        Single,
        Range
    }
}
