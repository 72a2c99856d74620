/// <summary>
/// Three kinds of option control; Slider is 0, so it is the default.
/// </summary>
public enum OptionType
{
    Slider,
    Toggle,
    Dropdown
}
