/*
 * Checks the app's wiring without loading WPF by reading the built assembly's metadata with
 * PEReader and MetadataReader and parsing the XAML views from the source folder as XML. The
 * helpers find a view, open the built DLL and list a type's property names. The tests then compare
 * the entry point, the startup window and the bindings with what the assembly declares.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Xunit;

namespace TremendoMemoryLeak.Tests
{
    // WPF cannot load on Linux: the built assembly is read as metadata and the views as XML.
    public class ProgramTests
    {
        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time, so views are found
        /// relative to the source tree rather than the output folder.
        /// </summary>
        static XElement Xaml(string name, [CallerFilePath] string here = "") =>
            XElement.Load(Path.Combine(Path.GetDirectoryName(here), "../src", name));

        static PEReader Built() =>
            new PEReader(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "TremendoMemoryLeak.dll")));

        static string FullName(MetadataReader md, TypeDefinitionHandle handle)
        {
            var type = md.GetTypeDefinition(handle);
            return md.GetString(type.Namespace) + "." + md.GetString(type.Name);
        }

        /// <summary>
        /// First throws when no type has that full name, which fails the calling test.
        /// </summary>
        static string[] Properties(MetadataReader md, string type) =>
            md.GetTypeDefinition(md.TypeDefinitions.First(t => FullName(md, t) == type)).GetProperties()
                .Select(p => md.GetString(md.GetPropertyDefinition(p).Name)).ToArray();

        [Fact]
        public void StartRunsAppWhichOpensMainWindow()
        {
            using var pe = Built();
            var md = pe.GetMetadataReader();
            // For a managed entry point this header field holds a metadata token, which is turned
            // into a method handle.
            var main = md.GetMethodDefinition((MethodDefinitionHandle)MetadataTokens.EntityHandle(pe.PEHeaders.CorHeader.EntryPointTokenOrRelativeVirtualAddress));
            Assert.Equal("TremendoMemoryLeak.App.Main", FullName(md, main.GetDeclaringType()) + "." + md.GetString(main.Name));
            // StartupUri names the view opened at startup, and that view's x:Class must be
            // MainWindow.
            var window = Xaml((string)Xaml("App.xaml").Attribute("StartupUri"));
            Assert.Equal("TremendoMemoryLeak.MainWindow", (string)window.Attribute(XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml") + "Class"));
        }

        [Fact]
        public void WindowShowsEachHmisRow()
        {
            var window = Xaml("MainWindow.xaml");
            Assert.Equal("{Binding RelativeSource={RelativeSource Self}}", (string)window.Attribute("DataContext"));
            // Single throws unless exactly one element sets ItemsSource.
            var list = window.Descendants().Single(e => e.Attribute("ItemsSource") != null);
            Assert.Equal("{Binding Hmis}", (string)list.Attribute("ItemsSource"));
            // Takes every attribute value under the list, so a binding is matched wherever it sits
            // in the item template.
            var bound = list.Descendants().Attributes().Select(a => a.Value).ToArray();
            using var pe = Built();
            var md = pe.GetMetadataReader();
            Assert.Contains("Hmis", Properties(md, "TremendoMemoryLeak.MainWindow"));
            var datos = Properties(md, "TremendoMemoryLeak.Datos");
            foreach (var name in new[] { "Estado", "Dato1", "Dato2" })
            {
                Assert.Contains("{Binding " + name + "}", bound);
                Assert.Contains(name, datos);
            }
        }
    }
}
