/// <summary>
/// Four location kinds; Default is 0, so an unset field reads as Default.
/// </summary>
public enum LocationType
{
    Default,
    Hall,
    Room,
    Present
}
