/*
 * Keeps a show or hide flag per info item in the application settings, under the key "InfoItem_"
 * plus the item id, stored as the text of a bool. A single instance is created on first access to
 * Instance.
 */
using Sylenix.AppBase;
using Sylenix.Dental;
using fmWPFBase.Interfaces;
using Sylenix.AppBase;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using fmWPFApp;
using fmWPFBase;
using fmUtilities;
using fmWPFBase.Utilities;

namespace bridaLia.AppLogic
{
    public class InfoItemManager : IDestroyable
    {
        #region Singleton

        private static InfoItemManager mInstance;

        public static InfoItemManager Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new InfoItemManager();
                }
                return mInstance;
            }
        }

        #endregion

        #region Constructors

        protected InfoItemManager()
        {

        }

        #endregion

        #region Methods

        public void Destroy()
        {

        }

        /// <summary>
        /// Defaults to showing. A null or empty id gives false, but a missing setting, a non-string
        /// value or text that is not a bool all give true, so only text that parses as false hides
        /// the item.
        /// </summary>
        public bool InfoItem_GetShow(string infoItemID)
        {
            if (string.IsNullOrEmpty(infoItemID))
            {
                return false;
            }

            Sylenix.AppBase.Application app = Sylenix.AppBase.Application.Instance;
            AppGlobals appSettings = app != null ? app.AppSettings : null;
            object oValue = appSettings != null ? appSettings.GetValue(InfoItemPrefix + infoItemID) : null;
            string sVariant = oValue != null ? oValue as string : null;
            if (string.IsNullOrEmpty(sVariant))
            {
                return true;
            }
            bool bResult = true;
            if (bool.TryParse(sVariant, out bResult))
            {
                return bResult;
            }
            return true;
        }

        public void InfoItem_SetShow(string infoItemID, bool show)
        {
            if (string.IsNullOrEmpty(infoItemID))
            {
                return;
            }

            Sylenix.AppBase.Application app = Sylenix.AppBase.Application.Instance;
            AppGlobals appSettings = app != null ? app.AppSettings : null;
            if (appSettings != null)
            {
                // The flag is written as bool.ToString, "True" or "False", which InfoItem_GetShow
                // parses back with bool.TryParse.
                appSettings.SetUndefinedValue(InfoItemPrefix + infoItemID, show.ToString());
            }
        }

        #endregion

        #region Statics

        private const string InfoItemPrefix = "InfoItem_";

        #endregion
    }
}
