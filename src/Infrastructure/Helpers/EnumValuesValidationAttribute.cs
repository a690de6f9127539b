/*
 * Checks that a property's value, or every item of a collection value, is the name of a member of
 * a given enum type. The constructor confirms once that the type is an enum. IsValid compares
 * strings against Enum.GetNames using case-sensitive equality.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Com.Brimedor.Infrastructure.Helpers
{
    
    [AttributeUsage(AttributeTargets.Property)]
    public class EnumValuesValidationAttribute : ValidationAttribute
    {
        private readonly Type _enumType;

        public EnumValuesValidationAttribute(Type enumType)
        {
            if (!enumType.IsEnum)
            {
                throw new ArgumentException("Le type doit être une énumération");
            }

            _enumType = enumType;
        }

        public override bool IsValid(object value)
        {
            if (value == null)
            {
                return true; // Nullable values are considered valid
            }

            // Strings are tested before IEnumerable because a string is itself a sequence of chars
            // and would otherwise be checked character by character.
            var stringValue = value as string;
            if (stringValue != null)
            {
                return Enum.GetNames(_enumType).Contains(stringValue);
            }

            var enumerableValue = value as System.Collections.IEnumerable;
            if (enumerableValue != null)
            {
                var validValues = Enum.GetNames(_enumType);

                foreach (var item in enumerableValue)
                {
                    if (item == null || !validValues.Contains(item.ToString()))
                    {
                        return false;
                    }
                }

                // An empty collection passes, since no item fails the check.
                return true;
            }

            // Any other type fails, including an enum value or an integer itself.
            return false;
        }
    }
}
