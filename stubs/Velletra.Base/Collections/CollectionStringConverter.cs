// Part of the stand-in for the absent Velletra.Base library.
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Velletra.Base.Collections
{
    /// <summary>
    /// Shows a collection as its items joined with ", " (for property displays).
    /// </summary>
    public class CollectionStringConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is IEnumerable items && !(value is string))
            {
                return string.Join(", ", items.Cast<object>());
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
