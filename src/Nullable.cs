/// <summary>
/// Base of the table rows, so a row can be tested as a bool: null is false.
/// </summary>
public class Nullable
{
    public static implicit operator bool(Nullable exists)
    {
        return !ReferenceEquals(exists, null);
    }
}
