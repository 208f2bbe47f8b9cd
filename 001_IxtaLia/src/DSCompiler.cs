/*
 * Compiles source text, in one language chosen at construction, into in-memory assemblies, keeps
 * each successful result under a string key, and calls types and methods in them through
 * reflection. The constructor fixes one provider, one compiler and one shared CompilerParameters,
 * so references added with AddReference apply to every later compile. Compile stores a Script
 * record; the keyed Execute, ExecuteMethod and ExecuteStaticMethod overloads set m_oCurrentCode
 * and then delegate to the four-argument Execute, while the keyless overloads reuse whatever
 * record was last selected. Each method wraps failures in a new Exception whose message names a
 * method and whose InnerException is the original.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Reflection;

namespace IxtaLia
{
    [Serializable()]
    public class DSCompiler
    {
        // Local variables
        private struct Script
        {
            /// <summary>
            /// Only records whose compile had no errors are stored in m_oScripts, so a stored
            /// record's CompiledAssembly comes from a successful build.
            /// </summary>
            public CompilerResults m_oCompiledCode;
            public string m_sCode;
            /// <summary>
            /// Same string as the m_oScripts key the record is stored under.
            /// </summary>
            public string m_sKey;
        }

        private CodeDomProvider m_oProvider;
        private ICodeCompiler m_oCompiler;
        private CompilerParameters m_oParam;
        /// <summary>
        /// Holds boxed Script values; Script is a struct, so each cast of GetByKey yields a copy,
        /// and changing that copy would not change the stored record.
        /// </summary>
        private DSSortedList m_oScripts = new DSSortedList();
        /// <summary>
        /// Script is a struct, so until some call assigns this field its m_oCompiledCode is null.
        /// </summary>
        private Script m_oCurrentCode;
        
        // Ennumerations

        public enum Languages
        {
            VB,
            CSharp,
            JScript
        }

        public DSCompiler(Languages nLanguage)
        {
            try
            {
                // If nLanguage matches none of the three branches, m_oProvider stays null and the
                // CreateCompiler call below throws, which the catch wraps.
                if (nLanguage == Languages.CSharp)
                {
                    m_oProvider = new Microsoft.CSharp.CSharpCodeProvider();
                }
                else if (nLanguage == Languages.JScript)
                {
                    // Made in a method of its own, so Microsoft.JScript (missing under Mono) is loaded
                    // only when JScript is asked for.
                    m_oProvider = CreateJScriptProvider();
                }
                else if (nLanguage == Languages.VB)
                {
                    m_oProvider = new Microsoft.VisualBasic.VBCodeProvider();
                }

                // This compiler does the work in the keyed Compile, always with the single
                // m_oParam built next.
                this.m_oCompiler = this.m_oProvider.CreateCompiler();
                this.m_oParam = new CompilerParameters();
                // A library kept in memory writes no file; its assembly is reached through
                // CompilerResults.CompiledAssembly.
                this.m_oParam.GenerateExecutable = false;
                this.m_oParam.GenerateInMemory = true;
                this.m_oParam.IncludeDebugInformation = false;
            }
            catch (Exception ex)
            {
                throw new Exception("IxtaLia.DSCompiler.DSScripts", ex);
            }
        }

        /// <summary>
        /// Without inlining, the JScript type is only resolved when this method itself runs, not
        /// when the constructor is compiled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static CodeDomProvider CreateJScriptProvider()
        {
            return new Microsoft.JScript.JScriptCodeProvider();
        }

        public void AddReference(string sReference)
        {
            try
            {
                // Changes the shared parameters, so the reference applies to all compiles made
                // after this call but not to scripts already compiled.
                this.m_oParam.ReferencedAssemblies.Add(sReference);
            }
            catch (Exception ex)
            {
                throw new Exception("IxtaLia.DSCompiler.DSScripts", ex);
            }
        }

        /// <summary>
        /// Returns the stored source, or null when no successful compile used sKey.
        /// </summary>
        public string GetCode(string sKey)
        {
            string sReturn = null;

            try
            {
                if (this.m_oScripts.ContainsKey(sKey))
                {
                    sReturn = ((Script)this.m_oScripts.GetByKey(sKey)).m_sCode;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("IxtaLia.DSCompiler.GetCode", ex);
            }

            return sReturn;
        }

        public object GetClassInstance(string sCodeKey, string sClassName)
        {
            object oReturn = null;
            Script oCode;
            Type oCodeType = null;

            try
            {
                if (this.m_oScripts.ContainsKey(sCodeKey))
                {
                    oCode = (Script)this.m_oScripts.GetByKey(sCodeKey);
                    // Assembly.GetType returns null for an unknown name, and
                    // Activator.CreateInstance then throws on the null type; the class also needs
                    // a public parameterless constructor.
                    oCodeType = oCode.m_oCompiledCode.CompiledAssembly.GetType(sClassName);

                    oReturn = Activator.CreateInstance(oCodeType);
                }
                else
                {
                    // A missing key yields null rather than an exception, unlike CompiledCode.
                    oReturn = null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("IxtaLia.DSCompiler.GetClassInstance", ex);
            }

            return oReturn;
        }

        public bool Compile(string sCode, ref CompilerErrorCollection oErrors)
        {
            bool bReturn = true;
            // The generated key is never returned, so this script can only be reached through
            // m_oCurrentCode.
            string sKey = DSMisc.GetGUID("Code");

            try
            {
                bReturn = Compile(sKey, sCode, ref oErrors);
                // The code has no key its caller knows, so the keyless Execute overloads run it
                if (bReturn)
                {
                    // On failure the previous selection stays in place, so keyless Execute calls
                    // keep running the older script.
                    m_oCurrentCode = (Script)this.m_oScripts.GetByKey(sKey);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("IxtaLia.DSCompiler.Compile", ex);
            }

            return bReturn;
        }

        public bool Compile(string sKey, string sCode, ref CompilerErrorCollection oErrors)
        {
            Script oNewCode;
            bool bReturn = true;

            try
            {
                // Reset first, so on success the caller's collection comes back null.
                oErrors = null;

                // The old record is removed before compiling, so a failed recompile leaves nothing
                // under sKey, not the previous script.
                if (this.m_oScripts.ContainsKey(sKey))
                {
                    this.m_oScripts.Remove(sKey);
                }

                oNewCode.m_sKey = sKey;
                oNewCode.m_sCode = sCode;
                oNewCode.m_oCompiledCode = this.m_oCompiler.CompileAssemblyFromSource(this.m_oParam, sCode);
                // Warnings alone don't fail the compile.
                bReturn = !oNewCode.m_oCompiledCode.Errors.HasErrors;

                if (!bReturn)
                {
                    oErrors = oNewCode.m_oCompiledCode.Errors;
                }
                else
                {
                    this.m_oScripts.Add(sKey, oNewCode);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("IxtaLia.DSCompiler.Compile", ex);
            }

            return bReturn;
        }

        public bool ExecuteStaticMethod(string sCodeKey, string sFunctionClass, string sFunctionCall, object[] oaFunctionArguments)
        {
            bool bReturn = true;

            try
            {
                // The selection persists after the call, so later keyless Execute calls also run
                // this script.
                m_oCurrentCode = (Script)this.m_oScripts.GetByKey(sCodeKey);
                bReturn = Execute(null, sFunctionClass, sFunctionCall, oaFunctionArguments);
            }
            catch (Exception ex)
            {
                throw new Exception("IxtaLia.DSCompiler.ExecuteStaticMethod", ex);
            }

            return bReturn;
        }

        public bool ExecuteStaticMethod(string sFunctionClass, string sFunctionCall, object[] oaFunctionArguments)
        {
            bool bReturn = true;

            try
            {
                // Runs in whichever script was last selected by Compile or a keyed call.
                bReturn = Execute(null, sFunctionClass, sFunctionCall, oaFunctionArguments);
            }
            catch (Exception ex)
            {
                throw new Exception("IxtaLia.DSCompiler.ExecuteStaticMethod", ex);
            }

            return bReturn;
        }

        public bool ExecuteMethod(string sCodeKey, object oInstance, string sFunctionCall, object[] oaFunctionArguments)
        {
            bool bReturn = true;

            try
            {
                m_oCurrentCode = (Script)this.m_oScripts.GetByKey(sCodeKey);
                // Assembly.GetType expects the full name, namespace included.
                bReturn = Execute(oInstance, oInstance.GetType().FullName, sFunctionCall, oaFunctionArguments);
            }
            catch (Exception ex)
            {
                throw new Exception("IxtaLia.DSCompiler.ExecuteMethod", ex);
            }

            return bReturn;
        }

        public bool ExecuteMethod(object oInstance, string sFunctionCall, object[] oaFunctionArguments)
        {
            bool bReturn = true;

            try
            {
                // A null oInstance makes GetType throw here, and the catch wraps it.
                bReturn = Execute(oInstance, oInstance.GetType().FullName, sFunctionCall, oaFunctionArguments);
            }
            catch (Exception ex)
            {
                throw new Exception("IxtaLia.DSCompiler.ExecuteMethod", ex);
            }

            return bReturn;
        }

        public bool Execute(string sCodeKey, object oInstance, string sFunctionClass, string sFunctionCall, object[] oaFunctionArguments)
        {
            bool bReturn = true;

            try
            {
                // Like the other keyed overloads, this changes the selection for later keyless
                // calls.
                m_oCurrentCode = (Script)this.m_oScripts.GetByKey(sCodeKey);
                bReturn = Execute(oInstance, sFunctionClass, sFunctionCall, oaFunctionArguments);
            }
            catch (Exception ex)
            {
                throw new Exception("IxtaLia.DSCompiler.Execute", ex);
            }

            return bReturn;
        }

        public bool Execute(object oInstance, string sFunctionClass, string sFunctionCall, object[] oaFunctionArguments)
        {
            Assembly oAssembly = null;
            Type oType = null;
            bool bReturn = true;

            try
            {
                // This uses whatever script a keyed call or the keyless Compile last selected.
                // Before any such call m_oCompiledCode is null and this line throws.
                oAssembly = m_oCurrentCode.m_oCompiledCode.CompiledAssembly;
                // Returns null when sFunctionClass isn't a full type name in the assembly, so
                // InvokeMember below fails and the inner catch reports it.
                oType = oAssembly.GetType(sFunctionClass);

                // The value InvokeMember returns is discarded, so callers only learn success or
                // failure.
                try
                {
                    // The binding flags match public static members, and instance ones for the
                    // instance that ExecuteMethod passes.
                    oType.InvokeMember(sFunctionCall, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.InvokeMethod, null, oInstance, oaFunctionArguments);
                }
                catch (Exception exExec)
                {
                    bReturn = false;
                    // Only the message is kept, not the exception; when the invoked script method
                    // itself throws, reflection wraps that in a TargetInvocationException, whose
                    // generic message is what appears here.
                    throw new Exception("The error <" + exExec.Message + "> was received when calling <" +
                                        sFunctionClass + "." + sFunctionCall + ">");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("IxtaLia.DSCompiler.Execute", ex);
            }

            return bReturn;
        }

        /// <summary>
        /// Chains the collection into nested exceptions: for errors A then B it returns
        /// Exception(B) whose InnerException is Exception(A), so the outermost is the last entry.
        /// An empty collection returns null, and warnings are chained too.
        /// </summary>
        public static Exception ConvertCompileErrorsToExceptions(CompilerErrorCollection oErrors)
        {
            string sText = "";
            Exception exReturn = null;

            try
            {
                foreach (CompilerError oError in oErrors)
                {
                    // Each entry's text is rebuilt from scratch; nesting, not concatenation, holds
                    // the earlier entries.
                    sText = "Line " + oError.Line.ToString() + ".  ";

                    if (oError.IsWarning)
                    {
                        sText += "Warning ";
                    }
                    else
                    {
                        sText += "Error ";
                    }

                    sText += oError.ErrorNumber.ToString() + ":  " + oError.ErrorText + "      (" + oError.FileName + ")";

                    exReturn = new Exception(sText, exReturn);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("IxtaLia.DSCompiler.Execute", ex);
            }

            return exReturn;
        }

        /// <summary>
        /// The true argument makes the interface name match ignore case. Only the first matching
        /// type in GetTypes order is instantiated, through its public parameterless constructor;
        /// null is returned when no type matches.
        /// </summary>
        public static object FindInterface(Assembly oDLL, string oInterfaceName)
        {
            object oReturn = null;

            try
            {
                foreach (Type T in oDLL.GetTypes())
                {
                    if (T.GetInterface(oInterfaceName, true) != null)
                    {
                        oReturn = oDLL.CreateInstance(T.FullName);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("IxtaLia.DSCompiler.FindInterface", ex);
            }

            return oReturn;
        }

        /// <summary>
        /// Unlike GetCode and GetClassInstance, a missing key throws; failed compiles are never
        /// stored, so their errors are only available through Compile's oErrors.
        /// </summary>
        public CompilerResults CompiledCode(string sKey)
        {
            Script oCode;
            CompilerResults oReturn = null;

            try
            {
                if (this.m_oScripts.ContainsKey(sKey))
                {
                    oCode = (Script)this.m_oScripts.GetByKey(sKey);
                    oReturn = oCode.m_oCompiledCode;
                }
                else
                {
                    throw new Exception("Unable to locate script with key <" + sKey + ">.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("IxtaLia.DSCompiler.CompiledCode", ex);
            }

            return oReturn;
        }
    }
}
