/*
 * Gives a dynamic object a fixed set of named, typed members, all of which start out null.
 * Assigning a value succeeds only when the value is null or its runtime type exactly equals the
 * declared type, so subclasses and other numeric types are rejected with an exception.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace BelraRo.Core.Helpers
{
    public class DynamicClass: DynamicObject
    {
        private Dictionary<string, KeyValuePair<Type, object>> _fields;

        public DynamicClass(List<Field> fields)
        {
            _fields = new Dictionary<string, KeyValuePair<Type, object>>();
            // A repeated FieldName makes Dictionary.Add throw, so a list with duplicate names
            // cannot be used to build the object.
            fields.ForEach(x => _fields.Add(x.FieldName, new KeyValuePair<Type, object>(x.FieldType, null)));
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            if (_fields.ContainsKey(binder.Name))
            {
                Type type = _fields[binder.Name].Key;
                // Uses an exact type comparison: a boxed int is not accepted for a long field.
                if (value == null || value.GetType() == type)
                {
                    _fields[binder.Name] = new KeyValuePair<Type, object>(type, value);
                    return true;
                }
                else
                {
                    throw new Exception("Value " + value + " is not of type " + type.Name);
                }
            }

            else
            {
                // Returning false for an unknown name lets the dynamic binder raise its own
                // binding error.
                return false;
            }
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Reading a name that was never declared throws KeyNotFoundException from the
            // dictionary indexer.
            result = _fields[binder.Name].Value;
            return true;
        }
    }

    public class Field
    {
        public string FieldName;
        public Type FieldType;

        public Field(string name, Type type)
        {
            FieldName = name;
            FieldType = type;
        }
    }
}
