/// <summary>
/// Interface whose only member returns a name string for the payload.
/// </summary>
public interface ISignalPayload
{
    string GetName();
}
