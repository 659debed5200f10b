/*
 * Maps enum values to and from the text of their DescriptionAttribute using reflection over the
 * enum's fields.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Renmeza.Torridon.LookAndFeel
{
  public static class EnumHandler
  {
    public static string GetDescriptionFromEnum(Object EnumValue)
    {
      // The field is found by the value's name. A value with no named member, such as a
      // combination of flags, gets no field and falls through to the fallback string.
      FieldInfo fi = EnumValue.GetType().GetField(EnumValue.ToString());

      if (fi != null)
      {
        object[] attributes = fi.GetCustomAttributes(typeof(DescriptionAttribute), true);

        if (attributes != null && attributes.Length > 0)
        {
          return ((DescriptionAttribute)attributes[0]).Description;
        }
      }
      return ("[Unable to resolve Type]");
    }

    public static T GetEnumFormDescription<T>(string Description)
    {
      System.Reflection.FieldInfo[]  fi = typeof(T).GetFields();

      foreach (FieldInfo fldInfo in fi)
      {
        object[] attributes = fldInfo.GetCustomAttributes(typeof(DescriptionAttribute), true);

        if (attributes != null && attributes.Length > 0)
        {
          foreach (DescriptionAttribute Attribute in attributes) {
              if (Attribute.Description.Equals(Description)) {
                  return (T)(fldInfo.GetValue(null));
              }
          }
        }
      }

      // Matching is exact and case-sensitive, and the first field in reflection order wins. With
      // no match the result is default(T), which for an enum is its zero value.
      return (default(T));
    }

  }
}
