/*
 * Validation rule that fails when a value-type property equals its type's default, such as
 * Guid.Empty or 0; null and reference-type values always pass.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Communication.Validation
{
    public class NotDefaultAttribute : ValidationAttribute
    {
        public override bool IsValid(object? value)
        {
            if (value == null)
                return true;
            
            var type = value.GetType();
            if (type.IsValueType)
            {
                // Gets a boxed default from Activator and compares it with value.Equals.
                object defaultValue = Activator.CreateInstance(type);
                return !value.Equals(defaultValue);
            }

            return true;
        }
    }
}
