using System;

namespace fmUtilities
{
    /// <summary>General helpers.</summary>
    public static class CommonUtil
    {
        /// <summary>True when the object is of the type or of a type derived from it (or implementing it).</summary>
        public static bool IsFromBaseType(Type baseType, object obj) {
            return baseType != null && obj != null && baseType.IsInstanceOfType(obj);
        }
    }
}
