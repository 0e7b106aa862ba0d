// Stand-in for Xamarin.Forms.Xaml (not served here): XamlCompilation/XamlFilePath attributes and XamlParseException.
using System;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    [Flags]
    public enum XamlCompilationOptions
    {
        Skip = 1 << 0,
        Compile = 1 << 1,
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        /// <summary>
        /// Lacks the [CallerFilePath] that Xamarin.Forms puts on this parameter, so leaving it out
        /// gives an empty path, not the caller's file.
        /// </summary>
        public XamlFilePathAttribute(string filePath = "") { FilePath = filePath; }
        public string FilePath { get; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, IXmlLineInfo xmlInfo = null, Exception innerException = null)
            : base(xmlInfo != null && xmlInfo.HasLineInfo() ? $"Position {xmlInfo.LineNumber}:{xmlInfo.LinePosition}. {message}" : message, innerException)
        {
            XmlInfo = xmlInfo;
        }

        public IXmlLineInfo XmlInfo { get; }
    }
}
