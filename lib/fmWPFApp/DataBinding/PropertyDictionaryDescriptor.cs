/*
 * Exposes one key of a DentalPropertyDictionary to a property grid as a PropertyDescriptor. Reads
 * and writes go to the dictionary given at construction through ReadValue and WriteValue, and the
 * component the grid passes is ignored. Only an accepted write raises the value-changed
 * notification.
 */
using System;
using System.ComponentModel;
using Sylenix.Dental;

namespace fmWPFApp.DataBinding
{
    /// <summary>Describes one entry of a DentalPropertyDictionary for a property grid; value access goes through the dictionary.</summary>
    public class PropertyDictionaryDescriptor : PropertyDescriptor
    {
        private readonly DentalPropertyDictionary mDictionary;

        public PropertyDictionaryDescriptor(string key, PropertyInfo propInfo, DentalPropertyDictionary dictionary)
            : base(key, null)
        {
            Key = key;
            PropInfo = propInfo;
            mDictionary = dictionary;
        }

        public string Key { get; }
        public PropertyInfo PropInfo { get; }
        /// <summary>The position of the property in the grid.</summary>
        public int OrderIndex { get; set; }
        public DentalPropertyDictionary Dictionary => mDictionary;

        public override string DisplayName => PropInfo?.Name ?? Key;
        public override Type ComponentType => typeof(DentalPropertyDictionary);
        /// <summary>
        /// A property without info counts as read-only, so SetValue ignores it.
        /// </summary>
        public override bool IsReadOnly => PropInfo == null || PropInfo.IsConstant || PropInfo.IsDisabled;
        public override Type PropertyType
        {
            get
            {
                // The type comes from the current value on each call, so it can change with the
                // value; a null value gives object.
                object value = mDictionary.ReadValue(Key);
                return value?.GetType() ?? typeof(object);
            }
        }

        public override bool CanResetValue(object component) { return false; }
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) { return false; }

        public override object GetValue(object component)
        {
            return mDictionary.ReadValue(Key);
        }

        public override void SetValue(object component, object value)
        {
            // Listeners are told only when the dictionary reports that the write succeeded.
            if (!IsReadOnly && mDictionary.WriteValue(Key, value))
            {
                OnValueChanged(mDictionary, EventArgs.Empty);
            }
        }
    }
}
