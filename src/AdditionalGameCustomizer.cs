/// <summary>
/// Extra game options, read from the bools that the options menu saves under the same names.
/// </summary>
public class AdditionalGameCustomizer
{
    public static AdditionalGameCustomizer Instance { get; } = new AdditionalGameCustomizer();

    public bool FreeRoamCamera => PlayerPrefsExtension.GetBool("FreeRoamCamera");

    public bool NoYCTP => PlayerPrefsExtension.GetBool("NoYCTP");

    // Gauges stay on until the option is saved off.
    public bool Gauges => PlayerPrefsExtension.GetBool("Gauges", true);
}
