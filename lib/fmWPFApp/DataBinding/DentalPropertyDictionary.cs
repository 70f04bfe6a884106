using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Sylenix.Dental;

namespace fmWPFApp.DataBinding
{
    /// <summary>
    /// The properties of a dental object (Sylenix.Dental.Properties) as a dictionary that a property
    /// grid shows: one entry and one descriptor per visible property; values are read and written
    /// through GetValue/SetValue, which derived dictionaries override. With overwrite, values go to
    /// the overwriting layer of the properties.
    /// </summary>
    public class DentalPropertyDictionary : Dictionary<string, object>, ICustomTypeDescriptor
    {
        protected Properties mProperties;
        protected Dictionary<string, PropertyInfo> mPropInfos = new Dictionary<string, PropertyInfo>();
        protected PropertyDescriptorCollection mPropCollection;
        protected bool mWasBuild;

        public DentalPropertyDictionary(Properties properties, bool overwrite)
        {
            mProperties = properties;
            Overwrite = overwrite;
        }

        public Properties Properties => mProperties;
        /// <summary>True when values are written to the overwriting layer.</summary>
        public bool Overwrite { get; }

        /// <summary>Builds the entries and descriptors once (until mWasBuild is cleared).</summary>
        protected virtual PropertyDescriptorCollection BuildProperties()
        {
            if (mWasBuild)
            {
                return mPropCollection;
            }
            mWasBuild = true;
            Clear();
            List<PropertyDescriptor> descriptors = new List<PropertyDescriptor>();
            foreach (string key in mProperties?.GetProperties() ?? new string[0])
            {
                PropertyInfo info = GetPropertyInfo(key);
                if (string.IsNullOrEmpty(key) || !IsPropertyVisible(key, info))
                {
                    continue;
                }
                Add(key, GetValue(key));
                descriptors.Add(new PropertyDictionaryDescriptor(key, info, this) { OrderIndex = descriptors.Count });
            }
            mPropCollection = new PropertyDescriptorCollection(descriptors.ToArray());
            return mPropCollection;
        }

        /// <summary>The info of a property (cached), or null.</summary>
        protected PropertyInfo GetPropertyInfo(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            if (!mPropInfos.TryGetValue(key, out PropertyInfo info))
            {
                info = mProperties?.GetInfo(key);
                if (info != null)
                {
                    mPropInfos[key] = info;
                }
            }
            return info;
        }

        /// <summary>Shown are the properties that have an info and are not disabled.</summary>
        protected virtual bool IsPropertyVisible(string key, PropertyInfo propInfo)
        {
            return propInfo != null && !propInfo.IsDisabled;
        }

        protected virtual object GetValue(string name)
        {
            return string.IsNullOrEmpty(name) ? null : mProperties?.GetValue(name);
        }

        protected virtual bool SetValue(string name, object val)
        {
            return !string.IsNullOrEmpty(name) && mProperties != null && mProperties.SetValue(name, val, Overwrite, false);
        }

        /// <summary>An editor of the application for the property, or null for the grid's default editor.</summary>
        protected virtual FrameworkElement GetCustomEditor(PropertyInfo propInfo, object value, bool isReadOnly)
        {
            return null;
        }

        /// <summary>Puts a custom editor back to the original value; false when the grid must do it.</summary>
        protected virtual bool OnSetOriginalValue(FrameworkElement valueElement, PropertyInfo propInfo, object origVal)
        {
            return false;
        }

        /// <summary>Called when the grid drops a custom editor.</summary>
        protected virtual void ReleaseCustomEditor(object obj)
        {
        }

        /// <summary>The template selector for the property's items: the application resource "&lt;name&gt;TemplateSelector", or null.</summary>
        protected object GetDataTemplate(PropertyInfo propInfo)
        {
            return propInfo == null ? null : Application.Current?.TryFindResource(propInfo.Name + "TemplateSelector");
        }

        public virtual void Destroy()
        {
            Clear();
            mPropInfos?.Clear();
            mPropCollection = null;
            mWasBuild = false;
        }

        #region Access for the grid
        internal object ReadValue(string key) { return GetValue(key); }

        internal bool WriteValue(string key, object value)
        {
            bool ok = SetValue(key, value);
            if (ok)
            {
                this[key] = value;
            }
            return ok;
        }

        internal FrameworkElement CreateEditor(PropertyInfo info, object value, bool isReadOnly) { return GetCustomEditor(info, value, isReadOnly); }
        internal bool ResetEditor(FrameworkElement editor, PropertyInfo info, object value) { return OnSetOriginalValue(editor, info, value); }
        internal void ReleaseEditor(object editor) { ReleaseCustomEditor(editor); }
        #endregion

        #region ICustomTypeDescriptor
        public PropertyDescriptorCollection GetProperties() { return BuildProperties() ?? PropertyDescriptorCollection.Empty; }
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes) { return GetProperties(); }
        public AttributeCollection GetAttributes() { return AttributeCollection.Empty; }
        public string GetClassName() { return GetType().Name; }
        public string GetComponentName() { return null; }
        public TypeConverter GetConverter() { return null; }
        public EventDescriptor GetDefaultEvent() { return null; }
        public PropertyDescriptor GetDefaultProperty() { return null; }
        public object GetEditor(Type editorBaseType) { return null; }
        public EventDescriptorCollection GetEvents() { return EventDescriptorCollection.Empty; }
        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return EventDescriptorCollection.Empty; }
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }
        #endregion
    }
}
