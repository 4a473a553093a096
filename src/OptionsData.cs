/// <summary>
/// Options saved as JSON; the initialisers give defaults for fields the file lacks.
/// </summary>
public class OptionsData
{
    public float masterVolume = 1f;
    public float musicVolume = 0.5f;
    public float effectsVolume = 0.8f;
    public bool useScanlines = true;
}
