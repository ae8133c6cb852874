/*
 * Reads descriptive metadata from an assembly. Each string getter looks up one assembly-level
 * attribute and returns the selected value, or null when the assembly lacks that attribute.
 * GetVersion instead reads the version from the assembly's name.
 */
using System;
using System.Reflection;

namespace DradeTra.Model.Utils
{
		/// <summary>
		/// Helpers to extract attribute info from assemblies.
		/// </summary>
	public static class AssemblyUtils
	{
        public static String GetCompanyString( this Assembly assembly ) { return GetAttribute<AssemblyCompanyAttribute>( assembly, a => a.Company ); }
        public static String GetProductString( this Assembly assembly ) { return GetAttribute<AssemblyProductAttribute>( assembly, a => a.Product ); }
        public static String GetCopyrightString( this Assembly assembly ) { return GetAttribute<AssemblyCopyrightAttribute>( assembly, a => a.Copyright ); }
        public static String GetTrademarkString( this Assembly assembly ) { return GetAttribute<AssemblyTrademarkAttribute>( assembly, a => a.Trademark ); }
        public static String GetTitleString( this Assembly assembly ) { return GetAttribute<AssemblyTitleAttribute>( assembly, a => a.Title ); }
        public static String GetDescriptionString( this Assembly assembly ) { return GetAttribute<AssemblyDescriptionAttribute>( assembly, a => a.Description ); }
        public static String GetConfigurationString( this Assembly assembly ) { return GetAttribute<AssemblyConfigurationAttribute>( assembly, a => a.Configuration ); }
        /// <summary>
        /// This file version comes from an attribute and can differ from GetVersion, which returns
        /// the assembly version.
        /// </summary>
        public static String GetFileVersionString( this Assembly assembly ) { return GetAttribute<AssemblyFileVersionAttribute>( assembly, a => a.Version ); }

        public static Version GetVersion( this Assembly assembly )
        {
            return assembly.GetName().Version;
        }

        /// <summary>
        /// Attribute.GetCustomAttribute throws AmbiguousMatchException if the assembly carries more
        /// than one attribute of type T.
        /// </summary>
        private static String GetAttribute<T>( Assembly assembly, Func<T,String> selector ) where T : Attribute
        {
            // GetCustomAttribute returns null when the attribute is absent, which gives null.
            T attribute = (T)Attribute.GetCustomAttribute( assembly, typeof( T ) );

            return attribute == null ? null : selector( attribute );
        }
	}
}
