/*
 * Compiles C# source strings or source files into an assembly through CodeDom, adding assembly
 * attribute source to string input, and returns null after writing a readable error report when
 * compilation fails. The constructor fixes the base name and compiler parameters. Every Compile
 * call reapplies the output settings, bumps the static version counter shared by all instances,
 * compiles, and hands the results to Result. Result prints each error and, where it can find the
 * failing source, prints the surrounding lines with a marker inserted at the error column.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.IO;
using System.Reflection;
using System.Linq;
using System.CodeDom;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// コードからアセンブリに変換するクラスを表します。
    /// </summary>
    public partial class CSharpDLLCompiler : PelsaVan.ComponentModel.PelsaVanCore.NonElement, IDisposable
    {
        /// <summary>
        /// Assemblies taken from the option flags in the constructor; they are only exposed through
        /// ReferencedAssemblies.
        /// </summary>
        private readonly IEnumerable<Assembly> _assemblies;
        private readonly string _assembly_name;
        private readonly CompilerParameters _options;
        private readonly CSharpCodeProvider _provider;
        /// <summary>
        /// Static, so the counter is shared by every instance and each Compile call on any instance
        /// moves it on.
        /// </summary>
        private static int _version_number;

        static CSharpDLLCompiler()
        {
        }

        /// <summary>
        /// A null assemblyName falls back to the default base name, and an empty one is rejected by
        /// the length check.
        /// </summary>
        public CSharpDLLCompiler(string assemblyName = null, CompilerOptions options = CompilerOptions.CompoundSimple)
        {
            _assembly_name = "TempAssembly";
            _provider = new CSharpCodeProvider();
            _options = new CompilerParameters();

            _assembly_name = assemblyName ?? _assembly_name;
            Checker.ArgumentTrue(_assembly_name.Length > 0, 1, null);
            _assemblies = options.GetAssemblies();

            _options.SetOptions(options);
            SetOptions();
        }

        /// <summary>
        /// Called again before every compile, so the output file name follows the current version
        /// number; in-memory builds get no file name.
        /// </summary>
        private void SetOptions()
        {
            _options.GenerateExecutable = false;
            _options.IncludeDebugInformation = false;
            _options.OutputAssembly = _options.GenerateInMemory ? null : AssemblyName + ".dll";
        }

        /// <summary>
        /// Yields one extra source text that the string overload compiles with the caller's code,
        /// so the generated assembly carries title, description, configuration and version
        /// attributes.
        /// </summary>
        private IEnumerable<string> AssemblyInfo()
        {
            yield return "\r\nusing System.Reflection;\r\n\r\n[assembly: AssemblyTitle(\"" + _assembly_name + "\")]\r\n" +
                "[assembly: AssemblyDescription(\"Temp\")]\r\n" +
                "[assembly: AssemblyConfiguration(\"RELEASE " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\")]\r\n" +
                "[assembly: AssemblyVersion(\"1." + _version_number + ".*\")]\r\n" +
                "[assembly: AssemblyFileVersion(\"1." + _version_number + ".0.0\")]\r\n";
        }

        public string AssemblyName { get { return _assembly_name + "_v" + _version_number; } }
        public IEnumerable<Assembly> ReferencedAssemblies { get { return _assemblies; } }

        /// <summary>
        /// 指定したコードをコンパイルします。
        /// </summary>
        /// <param name="writer">コンパイルエラーを出力する先(null可能)</param>
        /// <param name="codes">コードリスト</param>
        /// <returns>コンパイルされたアセンブリ。コンパイルエラーが起きた場合は null。</returns>
        public Assembly Compile(TextWriter writer, params string[] codes)
        {
            Checker.ArgumentNotNull(codes, 1, null);

            // The attribute source is built here, before the counter is incremented, so it uses
            // the same number as the file name from SetOptions; with a counter of 0 that gives
            // version 1.0.* and TempAssembly_v0.dll.
            codes = codes.Concat(AssemblyInfo()).Where().ToArray();
            SetOptions();
            
            // Incremented before compiling, so the next call gets a new name and version even if
            // this compile fails.
            _version_number++;
            CompilerResults results = _provider.CompileAssemblyFromSource(_options, codes);
            Assembly result = Result(writer, results, codes);
            return result;
        }
        /// <summary>
        /// 指定したコードをコンパイルします。
        /// </summary>
        /// <param name="writer">コンパイルエラーを出力する先(null可能)</param>
        /// <param name="files">コードリスト</param>
        /// <returns>コンパイルされたアセンブリ。コンパイルエラーが起きた場合は null。</returns>
        public Assembly Compile(TextWriter writer, params FileInfo[] files)
        {
            Checker.ArgumentNotNull(files, 1, null);
            
            SetOptions();
            
            _version_number++;
            // File input gets no attribute source and passes null codes to Result, which then
            // reads the failing file from disk instead.
            CompilerResults results = _provider.CompileAssemblyFromFile(_options, files.Where().Select(file => file.FullName).ToArray());
            Assembly result = Result(writer, results, null);
            return result;
        }

        /// <summary>
        /// Looks for the failing source either in the file the error names (file input) or in the
        /// codes array (string input), then marks the error position.
        /// </summary>
        private static Assembly Result(TextWriter writer, CompilerResults results, string[] codes)
        {
            if(!results.Errors.HasErrors)
            {
                return results.CompiledAssembly;
            }
            else
            {
                writer = writer ?? Console.Out;
                writer.WriteLine("\n\n# Compiled Errors #");

                foreach(CompilerError compilerErrors in results.Errors)
                {
                    writer.WriteLine(compilerErrors.ErrorNumber + " " + compilerErrors.ErrorText);

                    // The error's file name may be empty or invalid, so any exception from
                    // FileInfo just leaves file null.
                    FileInfo file = null;
                    try
                    {
                        file = new FileInfo(compilerErrors.FileName);
                        if(!file.Exists) file = null;
                    }
                    catch(Exception) { }

                    string[] onecode = null;
                    if(codes == null && file != null)
                    {
                        try
                        {
                            using(var reader = new StreamReader(file.FullName))
                            {
                                onecode = reader.ReadToEnd().SplitToLines();
                            }
                        }
                        catch(IOException) { }

                        // エラーを出したファイル
                        writer.WriteLine(file.FullName + " (" + compilerErrors.Line + ")");
                    }
                    else if(codes != null)
                    {
                        // For string input the index of the failing code is read from the
                        // second-last dot-separated part of the error's file name; for "x.2.cs"
                        // the parts are x, 2 and cs, giving index 2.
                        var name = file.Cache().IfNotNull(f => f.Name.Split('.'), () => new string[] { });

                        if(name.Length >= 3)
                        {
                            int index;
                            if(int.TryParse(name[name.Length - 2], out index) && index < codes.Length && codes[index] != null)
                            {
                                onecode = codes[index].SplitToLines();

                                // エラーを出したコード番号
                                writer.WriteLine("CODE No." + index + " (" + compilerErrors.Line + ")");
                            }
                        }
                        else if(codes.Length == 1)
                        {
                            onecode = codes[0].SplitToLines();
                        }
                    }

                    if(onecode != null)
                    {
                        int estep = compilerErrors.Line;
                        int estep_col = compilerErrors.Column;

                        estep--;
                        estep_col--;

                        if(0 <= estep && estep < onecode.Length &&
                           0 <= estep_col && estep_col < onecode[estep].Length)
                        {
                            // Marks the error column, then prints the line before, the line itself
                            // and the line after; WriteCodeLine skips indexes outside the array.
                            onecode[estep] = onecode[estep].Insert(estep_col, "@ERROR@");
                            WriteCodeLine(writer, onecode, estep - 1);
                            WriteCodeLine(writer, onecode, estep);
                            WriteCodeLine(writer, onecode, estep + 1);
                        }
                    }
                    writer.WriteLine();
                }

                writer.WriteLine("\n\n# -------- ------ #");
                return null;
            }
        }

        /// <summary>
        /// The printed number is the 0-based array index, one less than the compiler's line number.
        /// </summary>
        private static void WriteCodeLine(TextWriter writer, string[] codelines, int line)
        {
            if(0 <= line && line < codelines.Length)
            {
                writer = writer ?? Console.Out;
                writer.Write(" ");
                writer.Write(line);
                writer.Write(" > ");
                writer.WriteLine(codelines[line]);
            }
        }

        public sealed override string ToString()
        {
            return AssemblyName;
        }

        /// <summary>
        /// Explicit implementation, so Dispose is reached only through an IDisposable reference or
        /// a using statement.
        /// </summary>
        void IDisposable.Dispose()
        {
            _provider.Dispose();
        }
    }
}
