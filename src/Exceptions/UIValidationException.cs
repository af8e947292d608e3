/*
 * Carries the field name and limit of a failed UI check; a null input is stored as an empty string
 * and any other is trimmed.
 */
using System;

namespace Calbedor.Cydevio.PumpControl.Exceptions
{
    public class UIValidationException : Exception
    {
        public UIValidationException(String fieldName, String limit)
        {
            FieldName = fieldName == null ? "" : fieldName.Trim();
            Limit = limit == null ? "" : limit.Trim();
        }

        public String FieldName { get; private set; }
        public String Limit { get; private set; }
    }
}
