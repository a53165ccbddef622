/*
 * Lets CodeDom-based callers compile C# at run time through Roslyn. The nested compiler parses
 * each source, references the platform assemblies plus any extra files, emits into memory, copies
 * Roslyn diagnostics into CompilerResults and loads the assembly from the emitted bytes. Source
 * and file input are supported, while CodeDom tree input throws.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace BelreVan.ScriptExcute.CSharpScript
{
    /// <summary>
    /// The C# code provider of the script engines. CodeDom's own CSharpCodeProvider cannot compile
    /// on .NET (Core); this one compiles with Roslyn and fills the usual CompilerResults. Every
    /// assembly of the running framework is referenced, plus each referenced assembly that names
    /// an existing file.
    /// </summary>
    public sealed class RoslynCodeProvider : CodeDomProvider
    {
        public override string FileExtension => "cs";

        [Obsolete]
        public override ICodeCompiler CreateCompiler() => new Compiler();

        /// <summary>
        /// Code generation is left to the framework's CSharpCodeProvider, and only compiling is
        /// replaced.
        /// </summary>
        [Obsolete]
        public override ICodeGenerator CreateGenerator() => new Microsoft.CSharp.CSharpCodeProvider().CreateGenerator();

        private sealed class Compiler : ICodeCompiler
        {
            public CompilerResults CompileAssemblyFromSource(CompilerParameters options, string source)
                => CompileAssemblyFromSourceBatch(options, new[] { source });

            public CompilerResults CompileAssemblyFromSourceBatch(CompilerParameters options, string[] sources)
            {
                // The results share the caller's temp file collection.
                var results = new CompilerResults(options.TempFiles);
                var trees = sources.Select(s => CSharpSyntaxTree.ParseText(s));
                // Without an output path the assembly gets a unique random name, so repeated
                // compiles do not clash by name; with a path the bare file name is used, so
                // "out/calc.dll" gives "calc".
                var compilation = CSharpCompilation.Create(
                    string.IsNullOrEmpty(options.OutputAssembly) ? "Script" + Guid.NewGuid().ToString("N") : Path.GetFileNameWithoutExtension(options.OutputAssembly),
                    trees, References(options),
                    new CSharpCompilationOptions(options.GenerateExecutable ? OutputKind.ConsoleApplication : OutputKind.DynamicallyLinkedLibrary));
                using (var stream = new MemoryStream())
                {
                    var emit = compilation.Emit(stream);
                    // Only warnings and errors are kept, and hidden and info diagnostics are
                    // dropped; this loop runs whether or not the emit succeeded.
                    foreach (var d in emit.Diagnostics.Where(d => d.Severity >= DiagnosticSeverity.Warning))
                    {
                        var line = d.Location.GetLineSpan().StartLinePosition;
                        // Roslyn positions are zero-based, so one is added to the line and the
                        // column; trees parsed from text carry no path, so the file name is
                        // normally empty.
                        results.Errors.Add(new CompilerError(d.Location.SourceTree?.FilePath ?? string.Empty, line.Line + 1, line.Character + 1, d.Id, d.GetMessage())
                        { IsWarning = d.Severity == DiagnosticSeverity.Warning });
                    }
                    // On failure CompiledAssembly stays unset and Errors holds the reasons.
                    if (emit.Success)
                    {
                        // A file is written only when on-disk output is requested and a path is
                        // given, and in either case the assembly is loaded from the bytes.
                        if (!options.GenerateInMemory && !string.IsNullOrEmpty(options.OutputAssembly))
                        {
                            File.WriteAllBytes(options.OutputAssembly, stream.ToArray());
                            results.PathToAssembly = options.OutputAssembly;
                        }
                        results.CompiledAssembly = Assembly.Load(stream.ToArray());
                    }
                }
                return results;
            }

            private static IEnumerable<MetadataReference> References(CompilerParameters options)
            {
                // The runtime lists framework assembly paths joined by the platform path
                // separator; if that data is absent, no framework references are added.
                var files = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") ?? string.Empty)
                    .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries).ToList();
                // A referenced assembly is added only when its file exists and no listed path has
                // the same file name (case-insensitive), so a second copy of a framework assembly
                // is skipped.
                foreach (var reference in options.ReferencedAssemblies)
                    if (File.Exists(reference) && !files.Any(f => Path.GetFileName(f).Equals(Path.GetFileName(reference), StringComparison.OrdinalIgnoreCase)))
                        files.Add(reference);
                return files.Select(f => MetadataReference.CreateFromFile(f));
            }

            /// <summary>
            /// Compiling from a CodeDom tree is not supported, for single and batch input alike.
            /// </summary>
            public CompilerResults CompileAssemblyFromDom(CompilerParameters options, System.CodeDom.CodeCompileUnit compilationUnit) => throw new NotSupportedException();
            public CompilerResults CompileAssemblyFromDomBatch(CompilerParameters options, System.CodeDom.CodeCompileUnit[] compilationUnits) => throw new NotSupportedException();
            /// <summary>
            /// File input reads each file's text and compiles it exactly like source.
            /// </summary>
            public CompilerResults CompileAssemblyFromFile(CompilerParameters options, string fileName) => CompileAssemblyFromSource(options, File.ReadAllText(fileName));
            public CompilerResults CompileAssemblyFromFileBatch(CompilerParameters options, string[] fileNames) => CompileAssemblyFromSourceBatch(options, fileNames.Select(File.ReadAllText).ToArray());
        }
    }
}
