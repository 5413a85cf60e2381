using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using BelraRo.Interfaces;
using BelraRo.PageLocator;

namespace BelraRo.Extension
{
    public static class Extensions
    {
        /// <summary>
        /// Registers every page and view model of the assembly as itself, and the page locator
        /// that resolves them from the container.
        /// </summary>
        public static void RegisterMvvmComponents(this ContainerBuilder builder, Assembly assembly)
        {
            builder.RegisterAssemblyTypes(assembly)
                .Where(t => (typeof(IBasePage).IsAssignableFrom(t) || typeof(IBaseViewModel).IsAssignableFrom(t)) && t.GetConstructors().Length > 0)
                .AsSelf();

            builder.RegisterType<AutofacPageLocator>()
                .As<IPageLocator>()
                .SingleInstance();
        }

        /// <summary>
        /// The members of an enum type as name/text pairs; the text is the member name.
        /// </summary>
        public static List<KeyValuePair<string, string>> ToList(this Type enumType)
            => System.Enum.GetNames(enumType).Select(name => new KeyValuePair<string, string>(name, name)).ToList();
    }
}
