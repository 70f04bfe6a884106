/*
 * Names the bottom dock modes; Collapsed and Flyout share Auto's value.
 */
namespace dorviTor
{
    public enum BottomDockMode
    {
        Auto,
        Splitter,
        Collapsed = Auto,
        Flyout = Auto
    }
}
