/*
 * Builds a plain-text crash report for one exception. ToString first writes an [ExecutingAssembly]
 * section. It then writes a [LoadedAssembly] section for each non-dynamic, non-system assembly in
 * the current AppDomain other than the executing one. Last comes an [UnhandledException] section
 * with the exception's own ToString text. Each assembly section lists the standard assembly
 * attributes the assembly carries, one per line as [AttributeName("value")], and skips those it
 * lacks. A null object in any section prints the word null instead.
 */
using System;
using System.Text;
using System.Reflection;

namespace Overburdened
{
	public class UnhandledExceptionContext
	{
		/// <summary>
		/// May be null; the report then prints null in the exception section.
		/// </summary>
		public readonly Exception UnhandledException;

		public UnhandledExceptionContext(Exception unhandledException)
		{
			this.UnhandledException = unhandledException;
		}

		#region ToString
		
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();

			builder.AppendLine("[ExecutingAssembly]");
			Assembly executing = Assembly.GetExecutingAssembly();
			AppendNonNullObject(builder, executing, AppendAssemblyString);
			builder.AppendLine();

			// Every assembly loaded in the current AppDomain is considered, then filtered by
			// ShouldPrintLoadedAssembly.
			Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly assembly in loadedAssemblies)
				if (ShouldPrintLoadedAssembly(executing, assembly))
				{
					builder.AppendLine("[LoadedAssembly]");
					AppendNonNullObject(builder, assembly, AppendAssemblyString);
					builder.AppendLine();
				}

			builder.AppendLine("[UnhandledException]");
			AppendNonNullObject(
				builder,
				UnhandledException,
				(StringBuilder b, Exception e) => { b.AppendLine(e.ToString()); }
			);

			return builder.ToString();
		}

		private static void AppendNonNullObject<T>(StringBuilder builder, T obj, Action<StringBuilder, T> append) where T : class
		{
			if (obj != null)
				append(builder, obj);
			else
				builder.AppendLine("null");
		}

		private static void AppendAssemblyString(StringBuilder builder, Assembly assembly)
		{
			// Writes up to eleven lines in this fixed order, one for each attribute the assembly
			// actually carries.
			AppendAssemblyAttributeValue<AssemblyTitleAttribute>(builder, assembly, (a) => a.Title, "[AssemblyTitle({0})]");
			AppendAssemblyAttributeValue<AssemblyProductAttribute>(builder, assembly, (a) => a.Product, "[AssemblyProduct({0})]");
			AppendAssemblyAttributeValue<AssemblyDescriptionAttribute>(builder, assembly, (a) => a.Description, "[AssemblyDescription({0})]");
			AppendAssemblyAttributeValue<AssemblyConfigurationAttribute>(builder, assembly, (a) => a.Configuration, "[AssemblyConfiguration({0})]");
			AppendAssemblyAttributeValue<AssemblyCompanyAttribute>(builder, assembly, (a) => a.Company, "[AssemblyCompany({0})]");
			AppendAssemblyAttributeValue<AssemblyCopyrightAttribute>(builder, assembly, (a) => a.Copyright, "[AssemblyCopyright({0})]");
			AppendAssemblyAttributeValue<AssemblyTrademarkAttribute>(builder, assembly, (a) => a.Trademark, "[AssemblyTrademark({0})]");
			AppendAssemblyAttributeValue<AssemblyCultureAttribute>(builder, assembly, (a) => a.Culture, "[AssemblyCulture({0})]");
			AppendAssemblyAttributeValue<AssemblyVersionAttribute>(builder, assembly, (a) => a.Version, "[AssemblyVersion({0})]");
			AppendAssemblyAttributeValue<AssemblyFileVersionAttribute>(builder, assembly, (a) => a.Version, "[AssemblyFileVersion({0})]");
			AppendAssemblyAttributeValue<AssemblyInformationalVersionAttribute>(builder, assembly, (a) => a.InformationalVersion, "[AssemblyInformationalVersion({0})]");
		}

		/// <summary>
		/// A missing attribute writes nothing, while a present attribute whose value is null writes
		/// null without quotes.
		/// </summary>
		private static void AppendAssemblyAttributeValue<TAttribute>(StringBuilder builder, Assembly assembly, Func<TAttribute, string> attributeValueGetter, string format) where TAttribute : Attribute
		{
			TAttribute attribute = GetAssemblyAttribute<TAttribute>(assembly);
			if (attribute != null)
				builder.AppendLine(FormatAttributeStringValue(format, attributeValueGetter(attribute)));
		}

		private static TAttribute GetAssemblyAttribute<TAttribute>(Assembly element) where TAttribute : Attribute
		{
			return Attribute.GetCustomAttribute(element, typeof(TAttribute)) as TAttribute;
		}

		private static string FormatAttributeStringValue(string format, string value)
		{
			// For example, the format "[AssemblyCulture({0})]" with the value "en" yields
			// [AssemblyCulture("en")], and a null value yields [AssemblyCulture(null)].
			return string.Format(format, value != null ? '"' + value + '"' : "null");
		}

		private static bool ShouldPrintLoadedAssembly(Assembly executing, Assembly assembly)
		{
			// Skips null and dynamic assemblies, and the executing assembly, which already has its
			// own section.
			if (assembly != null && !assembly.IsDynamic && assembly != executing)
			{
				AssemblyName name = assembly.GetName();
				if (name != null && !IsSystemAssembly(name.Name))
					return true;
			}

			return false;
		}

		private static bool IsSystemAssembly(string name)
		{
			// Matches whole names or dotted prefixes: "System.Xml" and "Microsoft.Xna.Framework"
			// count as system, while "SystemX" does not.
			return
				name == "mscorlib" || name == "System" || name.StartsWith("System.") ||
				name.StartsWith("Microsoft.") || name.StartsWith("Mono.") || name.StartsWith("MonoDevelop.");
		}
		
		#endregion
	}
}
