/*
 * Forwards the text and loosely typed arguments unchanged to CustomMessageBox.ShowMessageBox and
 * returns its result.
 */
namespace InfoBox
{
    /// <summary>Short form of CustomMessageBox.ShowMessageBox.</summary>
    public static class InformationBox
    {
        public static InformationBoxResult Show(string text, params object[] args) {
            return CustomMessageBox.ShowMessageBox(text, args);
        }
    }
}
