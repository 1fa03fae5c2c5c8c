/*
 * Converts an enum value from a WPF binding into display text. Convert casts the value to Enum and
 * passes it to GetEnumDescription, which returns the text of the member's first attribute read as
 * a DescriptionAttribute, or the member name when the member has no attributes. ConvertBack
 * returns the value unchanged.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace SIBAS_Application.Converters
{
    public class EnumToStringConverter : IValueConverter
    {      
        private string GetEnumDescription(Enum enumObj)
        {
            // Reads the attributes of the field named after the member, so ReactionType.S yields
            // its Russian caption.
            object[] attribs = enumObj.GetType().GetField(enumObj.ToString()).GetCustomAttributes(false);
            if (attribs.Length == 0)
            {
                return enumObj.ToString();
            }
            else
            {
                DescriptionAttribute attrib = attribs[0] as DescriptionAttribute;
                return attrib.Description;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Enum myEnum = (Enum)value;
            return GetEnumDescription(myEnum);
        }
       
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
