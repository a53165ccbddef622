/*
 * Loads an extracted FMU folder and drives co-simulation slaves through its native FMI 2.0
 * functions. ModelImpl reads the model description, builds the name-to-variable map and loads the
 * platform library; InstanceImpl looks up each exported function through ModelImpl.Function on
 * every use and calls it through an unmanaged function pointer. An instance is created, given
 * start values, started with StartTime, then stepped with reads and writes between steps, and must
 * be disposed before its model, because Function fails once the library is freed. Native callbacks
 * find their InstanceImpl through a GCHandle passed as the component environment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace BelreVan.ScriptExcute.Fmu.Service.InternalService
{
    /// <summary>
    /// An FMU extracted to a folder: reads modelDescription.xml and loads
    /// binaries/&lt;platform&gt;/&lt;modelIdentifier&gt; of the co-simulation interface.
    /// </summary>
    internal sealed unsafe class ModelImpl : IModel
    {
        private readonly string _folder;
        private readonly Fmi2Model _description;
        private IntPtr _library;

        public ModelImpl(string fmuFolder)
        {
            // A full path is kept so the binaries path and the resources URI are absolute whatever
            // the current directory.
            _folder = Path.GetFullPath(fmuFolder);
            _description = new Fmi2Model(XDocument.Load(Path.Combine(_folder, "modelDescription.xml")).Root);
            // Variables without a name are left out, and where names repeat only the first in
            // document order is kept, so building the dictionary never fails on duplicate keys.
            Variables = _description.ModelVariables.Where(v => v.Name != null)
                .GroupBy(v => v.Name).ToDictionary(g => g.Key, g => (IVariable)new Variable(g.First()));
            string identifier = _description.CoSimulation.ModelIdentifier;
            // Builds the FMI platform folder name, such as "win64" for a 64-bit process on Windows
            // or "linux32" for a 32-bit one on Linux; any system that is neither Windows nor macOS
            // takes the linux name.
            string platform = (OperatingSystem.IsWindows() ? "win" : OperatingSystem.IsMacOS() ? "darwin" : "linux") + (Environment.Is64BitProcess ? "64" : "32");
            string extension = OperatingSystem.IsWindows() ? ".dll" : OperatingSystem.IsMacOS() ? ".dylib" : ".so";
            // NativeLibrary.Load throws if the file is missing or cannot be loaded, so a
            // constructed model holds a loaded library until Dispose.
            _library = NativeLibrary.Load(Path.Combine(_folder, "binaries", platform, identifier + extension));
        }

        public IReadOnlyDictionary<string, IVariable> Variables { get; }

        public IInstance CreateCoSimulationInstance(string name, ICallbacks callbacks)
        {
            // The resources folder is passed as a file URI ending in a separator, the form FMI 2.0
            // uses for fmuResourceLocation.
            string resources = new Uri(Path.Combine(_folder, "resources") + Path.DirectorySeparatorChar).AbsoluteUri;
            return new InstanceImpl(this, name, _description.Guid, resources, callbacks);
        }

        /// <summary>
        /// Resolves the export by name on each call; NativeLibrary.GetExport throws when the symbol
        /// is absent, and a disposed model throws ObjectDisposedException.
        /// </summary>
        internal IntPtr Function(string name)
        {
            if (_library == IntPtr.Zero)
                throw new ObjectDisposedException(nameof(ModelImpl));
            return NativeLibrary.GetExport(_library, name);
        }

        public void Dispose()
        {
            // Zeroing the handle makes a second Dispose do nothing and turns later Function calls
            // into ObjectDisposedException.
            if (_library != IntPtr.Zero)
            {
                NativeLibrary.Free(_library);
                _library = IntPtr.Zero;
            }
        }

        private sealed class Variable : IVariable
        {
            public Variable(ScalarVariable scalar)
            {
                Name = scalar.Name;
                Description = scalar.Description;
                ValueReference = scalar.ValueReference;
            }

            public string Name { get; }
            public string Description { get; }
            public uint ValueReference { get; }
        }
    }

    /// <summary>One fmi2Component of a <see cref="ModelImpl"/>.</summary>
    internal sealed unsafe class InstanceImpl : IInstance
    {
        /// <summary>
        /// Mirrors fmi2CallbackFunctions field for field; the sequential layout keeps the order the
        /// native side reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CallbackFunctions
        {
            public IntPtr Logger;
            public IntPtr AllocateMemory;
            public IntPtr FreeMemory;
            /// <summary>
            /// Left as a null pointer by the zeroed allocation, so the slave gets no step-finished
            /// callback.
            /// </summary>
            public IntPtr StepFinished;
            public IntPtr ComponentEnvironment;
        }

        private readonly ModelImpl _model;
        private readonly ICallbacks _callbacks;
        /// <summary>
        /// Held in native memory so its address never moves and stays valid from fmi2Instantiate
        /// until Release, which runs after fmi2FreeInstance.
        /// </summary>
        private CallbackFunctions* _functions;
        /// <summary>
        /// Keeps this object reachable and gives the native side an opaque value that the static
        /// Log callback turns back into the instance.
        /// </summary>
        private GCHandle _self;
        private IntPtr _component;
        /// <summary>
        /// Set only after initialization succeeds; Dispose calls fmi2Terminate only when it is
        /// true.
        /// </summary>
        private bool _initialized;

        public InstanceImpl(ModelImpl model, string name, string guid, string resources, ICallbacks callbacks)
        {
            _model = model;
            _callbacks = callbacks;
            _self = GCHandle.Alloc(this);
            // Zeroed memory leaves every field not set below as a null pointer.
            _functions = (CallbackFunctions*)NativeMemory.AllocZeroed((nuint)sizeof(CallbackFunctions));
            _functions->Logger = (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, int, IntPtr, IntPtr, void>)&Log;
            _functions->AllocateMemory = (IntPtr)(delegate* unmanaged[Cdecl]<nuint, nuint, void*>)&Allocate;
            _functions->FreeMemory = (IntPtr)(delegate* unmanaged[Cdecl]<void*, void>)&Free;
            _functions->ComponentEnvironment = GCHandle.ToIntPtr(_self);
            // Argument order follows fmi2Instantiate: instance name, fmu type, GUID, resource
            // location, callbacks, then visible and loggingOn, both passed as false.
            var instantiate = (delegate* unmanaged[Cdecl]<IntPtr, int, IntPtr, IntPtr, CallbackFunctions*, int, int, IntPtr>)model.Function("fmi2Instantiate");
            // The strings are needed only during the call, so their UTF-8 copies are freed right
            // after it, also when it throws.
            IntPtr n = Marshal.StringToCoTaskMemUTF8(name), g = Marshal.StringToCoTaskMemUTF8(guid), r = Marshal.StringToCoTaskMemUTF8(resources);
            try
            {
                _component = instantiate(n, 1 /* fmi2CoSimulation */, g, r, _functions, 0, 0);
            }
            finally
            {
                Marshal.FreeCoTaskMem(n);
                Marshal.FreeCoTaskMem(g);
                Marshal.FreeCoTaskMem(r);
            }
            // A null component means instantiation failed; the handle and callback memory are
            // released here because a constructor that throws leaves nothing to dispose.
            if (_component == IntPtr.Zero)
            {
                Release();
                throw new InvalidOperationException("fmi2Instantiate failed for " + name);
            }
        }

        public double CurrentTime { get; private set; }

        public void StartTime(double startTime)
        {
            var setup = (delegate* unmanaged[Cdecl]<IntPtr, int, double, double, int, double, int>)_model.Function("fmi2SetupExperiment");
            // Passes no tolerance and no stop time, only the start time; values written before
            // this call act as start values.
            Check(setup(_component, 0, 0, startTime, 0, 0), "fmi2SetupExperiment");
            // Initialization mode is entered and left at once, so the slave is ready for
            // fmi2DoStep when this returns.
            Check(Call("fmi2EnterInitializationMode"), "fmi2EnterInitializationMode");
            Check(Call("fmi2ExitInitializationMode"), "fmi2ExitInitializationMode");
            _initialized = true;
            // CurrentTime and _initialized are set only after all three calls pass Check; a
            // failure leaves the instance uninitialized.
            CurrentTime = startTime;
        }

        public void AdvanceTime(double step)
        {
            var doStep = (delegate* unmanaged[Cdecl]<IntPtr, double, double, int, int>)_model.Function("fmi2DoStep");
            // Steps from CurrentTime by step with noSetFMUStatePriorToCurrentPoint true;
            // CurrentTime moves only when the step passes Check, so from 0.0 three steps of 0.1
            // give about 0.3.
            Check(doStep(_component, CurrentTime, step, 1), "fmi2DoStep");
            CurrentTime += step;
        }

        public IEnumerable<double> ReadReal(params IVariable[] variables) => Read<double, double>("fmi2GetReal", variables, v => v);
        public IEnumerable<int> ReadInteger(params IVariable[] variables) => Read<int, int>("fmi2GetInteger", variables, v => v);
        /// <summary>
        /// fmi2Boolean is an int on the native side; any nonzero value reads as true.
        /// </summary>
        public IEnumerable<bool> ReadBoolean(params IVariable[] variables) => Read<int, bool>("fmi2GetBoolean", variables, v => v != 0);
        /// <summary>
        /// The returned pointers belong to the FMU; Read copies each into a managed string before
        /// it returns.
        /// </summary>
        public IEnumerable<string> ReadString(params IVariable[] variables) => Read<IntPtr, string>("fmi2GetString", variables, Marshal.PtrToStringUTF8);

        public void WriteReal(params Tuple<IVariable, double>[] variables) => Write("fmi2SetReal", variables, v => v);
        public void WriteInteger(params Tuple<IVariable, int>[] variables) => Write("fmi2SetInteger", variables, v => v);
        public void WriteBoolean(params Tuple<IVariable, bool>[] variables) => Write("fmi2SetBoolean", variables, v => v ? 1 : 0);

        public void WriteString(params Tuple<IVariable, string>[] variables)
        {
            // Each string gets its own UTF-8 copy whose pointer is written in place of the text,
            // and all copies are freed after the call whether or not it fails.
            var texts = variables.Select(v => Marshal.StringToCoTaskMemUTF8(v.Item2)).ToArray();
            try
            {
                Write("fmi2SetString", variables.Select((v, i) => Tuple.Create(v.Item1, texts[i])).ToArray(), v => v);
            }
            finally
            {
                foreach (var t in texts) Marshal.FreeCoTaskMem(t);
            }
        }

        private IEnumerable<TResult> Read<TNative, TResult>(string function, IVariable[] variables, Func<TNative, TResult> convert) where TNative : unmanaged
        {
            // References and values are parallel arrays in the order given, so result i belongs to
            // variables[i]; both are pinned only for the native call.
            var references = variables.Select(v => v.ValueReference).ToArray();
            var values = new TNative[references.Length];
            var get = (delegate* unmanaged[Cdecl]<IntPtr, uint*, nuint, TNative*, int>)_model.Function(function);
            fixed (uint* r = references)
            fixed (TNative* v = values)
                Check(get(_component, r, (nuint)references.Length, v), function);
            // ToArray converts at once, so string pointers are copied before any later FMU call
            // and callers get a fixed snapshot.
            return values.Select(convert).ToArray();
        }

        private void Write<TValue, TNative>(string function, Tuple<IVariable, TValue>[] variables, Func<TValue, TNative> convert) where TNative : unmanaged
        {
            var references = variables.Select(v => v.Item1.ValueReference).ToArray();
            // Values are converted before pinning, for example true becomes 1 for fmi2SetBoolean.
            var values = variables.Select(v => convert(v.Item2)).ToArray();
            var set = (delegate* unmanaged[Cdecl]<IntPtr, uint*, nuint, TNative*, int>)_model.Function(function);
            fixed (uint* r = references)
            fixed (TNative* v = values)
                Check(set(_component, r, (nuint)references.Length, v), function);
        }

        private int Call(string function) => ((delegate* unmanaged[Cdecl]<IntPtr, int>)_model.Function(function))(_component);

        private static void Check(int status, string function)
        {
            // fmi2OK and fmi2Warning pass; Discard, Error, Fatal and Pending throw with the
            // function name and status.
            if (status > (int)Status.Warning)
                throw new InvalidOperationException(function + " returned " + (Status)status);
        }

        public void Dispose()
        {
            // Terminate is called only for an initialized slave, then the instance is freed and
            // the pointer zeroed, so a repeated Dispose only reaches Release.
            if (_component != IntPtr.Zero)
            {
                if (_initialized)
                    Call("fmi2Terminate");
                ((delegate* unmanaged[Cdecl]<IntPtr, void>)_model.Function("fmi2FreeInstance"))(_component);
                _component = IntPtr.Zero;
            }
            Release();
        }

        /// <summary>
        /// Frees the self handle and the callback block; both checks make repeated calls do
        /// nothing, which both the failed-constructor path and Dispose rely on.
        /// </summary>
        private void Release()
        {
            if (_self.IsAllocated)
                _self.Free();
            if (_functions != null)
            {
                NativeMemory.Free(_functions);
                _functions = null;
            }
        }

        // The FMU's logger is variadic; the message is passed on as the FMU wrote it.
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static void Log(IntPtr environment, IntPtr instanceName, int status, IntPtr category, IntPtr message)
        {
            // The callback is static, so the instance is recovered from the environment value
            // given at instantiation; a zero environment or a target that is not an InstanceImpl
            // is ignored, and instanceName is unused.
            if (environment == IntPtr.Zero || !(GCHandle.FromIntPtr(environment).Target is InstanceImpl instance))
                return;
            instance._callbacks?.Logger(instance, (Status)status, Marshal.PtrToStringUTF8(category), Marshal.PtrToStringUTF8(message));
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static void* Allocate(nuint count, nuint size) => NativeMemory.AllocZeroed(count, size);

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(System.Runtime.CompilerServices.CallConvCdecl) })]
        private static void Free(void* pointer) => NativeMemory.Free(pointer);
    }
}
