/// <summary>
/// Interface to set an option by name and a material name by index.
/// </summary>
public interface IStringProperties
{
    void SetOption(string optionName);
    void SetMaterial(int idx, string materialName);
}
