/*
 * Copies property values from one object onto another of the same type through reflection. It
 * leaves equal simple values alone, replaces collections with the source's and descends into
 * nested objects. Compare drives the work: GetProperties picks the candidate properties,
 * GetPropertyValue reads each one from both objects by searching up the type chain, and
 * SetPropertyValue writes it back on the type that declares it. Values of simple types are written
 * only when Equals reports a difference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BelraRo.Helpers
{
    public static class CompareObjectHelper
    {
        /// <summary>
        /// This also returns true for string, since string implements IEnumerable, so Compare must
        /// test for string before it tests for collections.
        /// </summary>
        private static bool IsEnumerableType(TypeInfo typeInfo)
        {
            return typeof(IEnumerable).GetTypeInfo().IsAssignableFrom(typeInfo);
        }

        /// <summary>
        /// Returns the properties declared on the type plus those declared on its direct base only,
        /// with the base's properties first. For C : B : A, you get B's and C's properties but not
        /// A's. For object itself the list is empty.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetProperties(TypeInfo typeInfo)
        {
            var properties = new List<PropertyInfo>();
            if (typeInfo.AsType() == typeof(object))
            {
                return properties;
            }

            if (typeInfo.BaseType != typeof(object))
            {
                properties.AddRange(typeInfo.BaseType.GetTypeInfo().DeclaredProperties);
            }

            properties.AddRange(typeInfo.DeclaredProperties);
            return properties;
        }

        /// <summary>
        /// Walks up BaseType from typeInfo until some type declares the named property, then reads
        /// it from obj. If nothing up to object declares it, the result is null.
        /// </summary>
        private static object GetPropertyValue(TypeInfo typeInfo, string propertyName, object obj)
        {
            PropertyInfo propertyInfo = null;
            while (propertyInfo == null)
            {
                propertyInfo = typeInfo.GetDeclaredProperty(propertyName);
                if (propertyInfo == null && typeInfo.AsType() == typeof(object))
                {
                    break;
                }

                typeInfo = typeInfo.BaseType.GetTypeInfo();
            }
            return propertyInfo?.GetValue(obj, null);
        }

        /// <summary>
        /// Recurses up the base chain and sets the value through the first type that declares the
        /// name. Compare passes only names it took from GetProperties on the same type.
        /// </summary>
        private static void SetPropertyValue(TypeInfo typeInfo, string propertyName, object obj, object value)
        {
            var prop = typeInfo.GetDeclaredProperty(propertyName);
            if (prop != null)
            {
                prop.SetValue(obj, value);
                return;
            }

            SetPropertyValue(typeInfo.BaseType.GetTypeInfo(), propertyName, obj, value);
        }

        /// <summary>
        /// self is passed by ref so that the null case can replace the caller's reference. inType
        /// lets recursive calls walk the runtime type when T is just object. The names in ignore
        /// are skipped.
        /// </summary>
        public static void Compare<T>(ref T self, T to, Type inType = null, params string[] ignore)
            where T : class
        {
            // When either side is null, self simply takes to's reference, so a null to clears
            // self.
            if (self == null || to == null)
            {
                self = to;
                return;
            }
            var type = inType ?? typeof(T);

            var ignoreProperties = new List<string>(ignore);

            var typeInfo = type.GetTypeInfo();
            foreach (var prop in GetProperties(typeInfo))
            {
                if (ignoreProperties.Contains(prop.Name))
                {
                    continue;
                }

                // Read-only properties are skipped because SetPropertyValue could not write them
                // back.
                if (!prop.CanWrite)
                {
                    continue;
                }

                var selfV = GetPropertyValue(typeInfo, prop.Name, self);
                var toV = GetPropertyValue(typeInfo, prop.Name, to);

                // A null on either side copies to's value, so a set value in self with a null in
                // to becomes null.
                if (selfV == null || toV == null)
                {
                    SetPropertyValue(typeInfo, prop.Name, self, toV);
                    continue;
                }

                var propTypeInfo = prop.PropertyType.GetTypeInfo();

                // If value is a primitive , enum or immutable.
                if (propTypeInfo.IsPrimitive ||
                    propTypeInfo.IsEnum ||
                    prop.PropertyType == typeof(string) ||
                    prop.PropertyType == typeof(DateTimeOffset) ||
                    prop.PropertyType == typeof(DateTimeOffset?) ||
                    prop.PropertyType == typeof(DateTime) ||
                    prop.PropertyType == typeof(DateTime?) ||
                    prop.PropertyType == typeof(decimal) ||
                    prop.PropertyType == typeof(decimal?) ||
                    (Nullable.GetUnderlyingType(prop.PropertyType)?.GetTypeInfo().IsPrimitive ?? false) ||
                    prop.PropertyType == typeof(Guid) ||
                    prop.PropertyType == typeof(Guid?) ||
                    prop.PropertyType == typeof(TimeSpan) ||
                    prop.PropertyType == typeof(TimeSpan?))
                {
                    // This is Equals on boxed values, so it compares by value. Self's 5 against
                    // to's 5 writes nothing, while 5 against 7 writes 7.
                    var equals = selfV.Equals(toV);
                    if (!equals)
                    {
                        SetPropertyValue(typeInfo, prop.Name, self, toV);
                    }
                    continue;
                }

                //if value if an IEnumarable
                if (IsEnumerableType(propTypeInfo))
                {
                    // Cast<object> gives untyped access for Count and ElementAt. Both re-enumerate
                    // the source on every call.
                    var selfEnum = ((IEnumerable)selfV).Cast<object>();
                    var toEnum = ((IEnumerable)toV).Cast<object>();

                    if (selfEnum.Count() != toEnum.Count())
                    {
                        SetPropertyValue(typeInfo, prop.Name, self, toV);
                        continue;
                    }

                    for (var i = 0; i <= selfEnum.Count() - 1; i++)
                    {
                        var selfItem = selfEnum.ElementAt(i);
                        var toItem = toEnum.ElementAt(i);
                        if (selfItem == null && toItem == null)
                        {
                            continue;
                        }

                        // The runtime type of the item, taken from to's item or from self's when
                        // to's is null, picks which properties the recursive call walks.
                        var tType = toItem?.GetType() ?? selfItem.GetType();
                        Compare(ref selfItem, toItem, tType, Array.Empty<string>());
                    }

                    // After the item-by-item pass, the property still ends up pointing at to's
                    // collection.
                    SetPropertyValue(typeInfo, prop.Name, self, toV);
                    continue;
                }

                // Any other reference value is merged member by member in place. selfV is a local,
                // so the property on self keeps its existing object.
                Compare(ref selfV, toV, selfV.GetType(), Array.Empty<string>());
            }
        }
    }
}
