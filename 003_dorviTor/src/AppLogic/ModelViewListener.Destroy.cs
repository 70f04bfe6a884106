/*
 * Detaches both handlers from the model view handler's events. A repeated call changes nothing,
 * since removing an absent handler has no effect.
 */
using bridaLia.AppLogic;

namespace dorviTor.AppLogic
{
    public sealed partial class ModelViewListener
    {
        /// <summary>Detaches from the model view handler's events.</summary>
        public void Destroy()
        {
            ModelViewHandler.Instance.ModelViewIntializeEvent -= OnModelViewIntialize;
            ModelViewHandler.Instance.ModelViewChangedEvent -= OnModelViewChanged;
        }
    }
}
