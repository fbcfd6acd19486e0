using System;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;

namespace AdminStudio.SCCM.Model
{
  public static class XPObjectExtensions
  {
    /// <summary>
    /// Trims every string member marked with SizeAttribute to its declared length, so a save does
    /// not fail on oversized text.
    /// </summary>
    public static void HandleTruncations(this XPBaseObject self)
    {
      // GetProperties returns only public properties, so fields carrying the attribute are not
      // visited; nor are methods, whose signatures may name types this runtime can't load (WPF).
      foreach (var memberField in self.GetType().GetProperties().Where(
                  m => m.IsDefined(typeof(SizeAttribute), false)))
      {
        self.TruncateField(memberField);
      }
    }

    /// <summary>
    /// Does nothing for non-string members, null values, or sizes of zero or less such as Size(-1);
    /// "abcdef" with Size(4) becomes "abcd".
    /// </summary>
    public static void TruncateField(this XPBaseObject self, MemberInfo memberField)
    {
      var att = Attribute.GetCustomAttribute(memberField, typeof(SizeAttribute));
      if (att != null)
      {
        // see if the value exceeds the allotted size.
        var name = memberField.Name;
        int size = ((SizeAttribute) att).Size; // allowed size of the member variable.
        string value;  // current value of the member variable.

        value = self.GetMemberValue(name) as string;
          
        // is the value exceeding the allotted size?
        if (size > 0 && value != null && value.Length > size)
        {
          // truncate the string and set it back.
          self.SetMemberValue(name, value.Substring(0, size));
        }
      }
    }

  }
}
