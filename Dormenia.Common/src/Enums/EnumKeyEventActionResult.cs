namespace Dormenia.Common.Enums
{
    /// <summary>
    /// The outcome of a transfer key operation; reports write the member name.
    /// </summary>
    public enum EnumKeyEventActionResult
    {
        successful,
        failed
    }
}
