namespace Welletec.Cloud.SharedModel
{
    /// <summary>
    /// Holder of enumerations shared by the instructional screens (imported with using static).
    /// </summary>
    public static class CommonUIEnums
    {
    }
}
