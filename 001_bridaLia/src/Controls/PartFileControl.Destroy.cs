/*
 * Tears down the panel's user action recordings, then its view model.
 */
namespace bridaLia.Controls
{
    public partial class PartFileControl
    {
        public void Destroy()
        {
            ReleaseUserActionRecordings();
            ViewModel?.OnClosing();
        }
    }
}
