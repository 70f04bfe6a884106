/*
 * Wraps a SinterPinProfile for WPF data binding and gives it a display name, a thumbnail loaded on
 * first use, and equality based on the wrapped profile. A profile that is null or has an empty
 * name is treated as the preset profile, and its name is a translated string. Destroy drops the
 * profile reference, so the item then reports itself as the preset.
 */
using Sylenix.Dental;

using bridaLia.AppLogic;

using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace bridaLia.DataBinding {
    public class SinterpinProfileItem : INotifyPropertyChanged, IDestroyable {
        public SinterpinProfileItem(SinterPinProfile sinterpinProfile) {
            SinterpinProfile = sinterpinProfile;
        }
        public void Destroy() {
            if (SinterpinProfile is not null) {
                SinterpinProfile = null;
            }
        }
        public SinterPinProfile SinterpinProfile { get; private set; }
        /// <summary>
        /// True when there is no profile or its name is null or empty, so a profile named "" also
        /// counts as the preset.
        /// </summary>
        public bool IsPresetProfile {
            get {
                if (SinterpinProfile is not null && !string.IsNullOrEmpty(SinterpinProfile.Name)) {
                    return false;
                } else {
                    return true;
                }
            }
        }
        public string Name {
            get {
                if (IsPresetProfile) {
                    return MultiLanguageUtil.TranslateStringID("Form_Operation_SetConnectors_PresetProfile", "Preset profile");
                } else {
                    if (SinterpinProfile is not null) {
                        return SinterpinProfile.Name;
                    } else {
                        return string.Empty;
                    }
                }
            }
        }
        public override string ToString() {
            return Name;
        }
        /// <summary>
        /// Two items are equal when both wrap null, or when their profiles compare equal with ==.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is null) {
                return false;
            }
            if (obj is not SinterpinProfileItem other) {
                return false;
            }
            if (SinterpinProfile is null && other.SinterpinProfile is not null) {
                return false;
            }
            if (SinterpinProfile is not null && other.SinterpinProfile is null) {
                return false;
            }
            if (SinterpinProfile is null && other.SinterpinProfile is null) {
                return true;
            }
            return SinterpinProfile == other.SinterpinProfile;
        }
        public override int GetHashCode() {
            // When a profile is present, the hash comes from it, so items wrapping the same
            // profile share a hash.
            return SinterpinProfile?.GetHashCode() ?? base.GetHashCode();
        }

        private ImageSource mThumbnail = null;
        public ImageSource Thumbnail {
            get {
                if (mThumbnail is not null) {
                    return mThumbnail;
                }
                // Fetched on the first read and cached after that, so later changes to the profile
                // do not update it; a null result is fetched again on the next read.
                mThumbnail = ObjectImages.GetSinterPinImage(SinterpinProfile);
                return mThumbnail;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name; an empty name raises no event.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string? propertyName = null) {
            if (string.IsNullOrEmpty(propertyName)) {
                return;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
