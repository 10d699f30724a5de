/// <summary>
/// Saved as an int, so OFF is 0 and ON is 1.
/// </summary>
public enum FLAG
{
    OFF,
    ON,
}
