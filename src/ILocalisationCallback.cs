/// <summary>
/// Interface whose single method maps a string key to another string.
/// </summary>
public interface ILocalisationCallback
{
    string LocalizeKey(string k);
}
