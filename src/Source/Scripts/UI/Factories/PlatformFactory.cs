/*
 * Size and style choices for buttons and input fields, where Plain is each enum's default value 0.
 */
namespace Sydenor.UI.Factories
{
    public enum ButtonSize
    {
        Plain,
        Large,
        Small
    }

    public enum ButtonStyle
    {
        Plain,
        Round,
    }

    public enum InputFieldSize
    {
        Plain,
        Small,
        Large,
    }
}
