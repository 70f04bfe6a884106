namespace fmWPFApp
{
    /// <summary>Navigation settings of the perspective model views.</summary>
    public static class PerspectiveNavigation
    {
        /// <summary>Values of the "navigationModeTouchControl" setting: which touch navigation control is shown.</summary>
        public enum ModeTouch
        {
            None = 0,
            NavTouch = 1,
            NavSingleTouch = 2,
        }
    }
}
