namespace DORVITRO.Camera
{
    /// <summary>
    /// The names are the camera's TriggerSource entries, written as they are.
    /// </summary>
    public enum TriggerSource
    {
        Line0,
        Line1,
        Line2,
        Line3,
        Software
    }
}
