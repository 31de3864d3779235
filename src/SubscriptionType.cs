/// <summary>
/// Three subscription levels, with None as the zero default value.
/// </summary>
public enum SubscriptionType
{
    None,
    Standard,
    Superpack
}
