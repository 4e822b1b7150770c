// Part of the AiUnity NLog stand-in: finds the [Target] and [LayoutRenderer] classes of the loaded assemblies and registers
// them with NLog under their attribute names. Each gets an adapter type derived at run time from NLogTargetAdapter or
// NLogLayoutRendererAdapter, carrying the class's settable properties, so NLog's configuration can set them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.LayoutRenderers;
using AiUnity.NLog.Core.Layouts;
using AiUnity.NLog.Core.Targets;

namespace AiUnity.NLog.Core.Internal
{
    public static class NLogAdapterRegistry
    {
        private static readonly object sync = new object();
        private static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
        private static readonly Dictionary<Type, Type> adapterTypes = new Dictionary<Type, Type>();
        private static readonly ConcurrentDictionary<Type, Type> itemTypes = new ConcurrentDictionary<Type, Type>();
        private static readonly ConcurrentDictionary<(Type, string), PropertyInfo> properties = new ConcurrentDictionary<(Type, string), PropertyInfo>();
        private static ModuleBuilder module;
        private static bool listening;

        // Registers the loaded assemblies now and every assembly loaded later.
        public static void RegisterLoadedAssemblies()
        {
            lock (sync)
            {
                if (listening)
                {
                    return;
                }
                listening = true;
                AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    RegisterAssembly(assembly);
                }
            }
        }

        private static void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            try
            {
                RegisterAssembly(args.LoadedAssembly);
            }
            catch (Exception ex)
            {
                global::NLog.Common.InternalLogger.Error(ex, "Failed to register the AiUnity targets of {0}", args.LoadedAssembly.FullName);
            }
        }

        public static void RegisterAssembly(Assembly assembly)
        {
            lock (sync)
            {
                if (assembly.IsDynamic || !scanned.Add(assembly) || !UsesAiUnity(assembly))
                {
                    return;
                }
                foreach (Type type in LoadableTypes(assembly).Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters))
                {
                    if (typeof(Target).IsAssignableFrom(type) && type.GetCustomAttribute<TargetAttribute>() is TargetAttribute target && HasDefaultConstructor(type))
                    {
                        Type adapter = AdapterType(type);
                        Register(e => global::NLog.SetupExtensionsBuilderExtensions.RegisterTarget(e, target.Name, adapter));
                    }
                    if (typeof(LayoutRenderer).IsAssignableFrom(type) && type.GetCustomAttribute<LayoutRendererAttribute>() is LayoutRendererAttribute renderer && HasDefaultConstructor(type))
                    {
                        Type adapter = AdapterType(type);
                        Register(e => global::NLog.SetupExtensionsBuilderExtensions.RegisterLayoutRenderer(e, renderer.Name, adapter));
                    }
                }
            }
        }

        private static void Register(Action<global::NLog.Config.ISetupExtensionsBuilder> register)
        {
            global::NLog.SetupBuilderExtensions.SetupExtensions(global::NLog.LogManager.Setup(), register);
        }

        internal static NLogTargetAdapter CreateAdapter(Target target)
        {
            return (NLogTargetAdapter)Activator.CreateInstance(AdapterType(target.GetType()), target);
        }

        internal static object CreateItem(Type adapterType)
        {
            return Activator.CreateInstance(itemTypes[adapterType], true);
        }

        // Called by the generated adapter properties.
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static object GetProperty(object adapter, string name)
        {
            object item = ((IAiUnityAdapter)adapter).Item;
            object value = FindProperty(item.GetType(), name).GetValue(item);
            return value is Layout layout ? layout.NLogLayout : value;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void SetProperty(object adapter, string name, object value)
        {
            object item = ((IAiUnityAdapter)adapter).Item;
            PropertyInfo property = FindProperty(item.GetType(), name);
            property.SetValue(item, value is global::NLog.Layouts.Layout layout ? Layout.FromNLog(layout) : value);
        }

        private static bool UsesAiUnity(Assembly assembly)
        {
            string name = typeof(Target).Assembly.GetName().Name;
            return assembly == typeof(Target).Assembly || assembly.GetReferencedAssemblies().Any(a => a.Name == name);
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        private static bool HasDefaultConstructor(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            return properties.GetOrAdd((type, name), key => SettableProperties(key.Item1).First(p => p.Name == key.Item2));
        }

        // Public read/write properties, the most derived one for each name.
        private static IEnumerable<PropertyInfo> SettableProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name)
                .Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First());
        }

        private static int Depth(Type type)
        {
            int depth = 0;
            for (; type != null; type = type.BaseType)
            {
                depth++;
            }
            return depth;
        }

        // The type NLog sees for a property of the given type, or null when it is not passed on.
        private static Type ExposedType(Type type)
        {
            if (type == typeof(Layout))
            {
                return typeof(global::NLog.Layouts.Layout);
            }
            bool simple = type == typeof(string) || type.IsPrimitive || type == typeof(decimal) || type == typeof(TimeSpan)
                || type == typeof(Encoding) || type == typeof(CultureInfo) || (type.IsEnum && type.IsVisible);
            return simple ? type : null;
        }

        private static Type AdapterType(Type itemType)
        {
            lock (sync)
            {
                if (!adapterTypes.TryGetValue(itemType, out Type adapter))
                {
                    adapter = Emit(itemType, typeof(Target).IsAssignableFrom(itemType) ? typeof(NLogTargetAdapter) : typeof(NLogLayoutRendererAdapter));
                    adapterTypes[itemType] = adapter;
                    itemTypes[adapter] = itemType;
                }
                return adapter;
            }
        }

        private static Type Emit(Type itemType, Type baseType)
        {
            if (module == null)
            {
                var name = new AssemblyName("AiUnity.NLog.Adapters");
                module = AssemblyBuilder.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run).DefineDynamicModule(name.Name);
            }
            TypeBuilder type = module.DefineType($"AiUnity.NLog.Adapters.{itemType.Name}Adapter{adapterTypes.Count}", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.Class, baseType);
            if (itemType.IsDefined(typeof(ThreadAgnosticAttribute), true))
            {
                type.SetCustomAttribute(new CustomAttributeBuilder(typeof(global::NLog.Config.ThreadAgnosticAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
            }
            foreach (ConstructorInfo baseConstructor in baseType.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic).Where(c => c.IsFamily))
            {
                Type[] parameters = baseConstructor.GetParameters().Select(p => p.ParameterType).ToArray();
                ILGenerator il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, parameters).GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                for (short i = 1; i <= parameters.Length; i++)
                {
                    il.Emit(OpCodes.Ldarg, i);
                }
                il.Emit(OpCodes.Call, baseConstructor);
                il.Emit(OpCodes.Ret);
            }
            var taken = new HashSet<string>(baseType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select(p => p.Name), StringComparer.OrdinalIgnoreCase);
            const MethodAttributes accessor = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;
            foreach (PropertyInfo property in SettableProperties(itemType))
            {
                Type exposed = ExposedType(property.PropertyType);
                if (exposed == null || !taken.Add(property.Name))
                {
                    continue;
                }
                PropertyBuilder builder = type.DefineProperty(property.Name, PropertyAttributes.None, exposed, null);
                MethodBuilder getter = type.DefineMethod("get_" + property.Name, accessor, exposed, Type.EmptyTypes);
                ILGenerator il = getter.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldstr, property.Name);
                il.Emit(OpCodes.Call, typeof(NLogAdapterRegistry).GetMethod(nameof(GetProperty)));
                il.Emit(OpCodes.Unbox_Any, exposed);
                il.Emit(OpCodes.Ret);
                MethodBuilder setter = type.DefineMethod("set_" + property.Name, accessor, null, new[] { exposed });
                il = setter.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldstr, property.Name);
                il.Emit(OpCodes.Ldarg_1);
                if (exposed.IsValueType)
                {
                    il.Emit(OpCodes.Box, exposed);
                }
                il.Emit(OpCodes.Call, typeof(NLogAdapterRegistry).GetMethod(nameof(SetProperty)));
                il.Emit(OpCodes.Ret);
                builder.SetGetMethod(getter);
                builder.SetSetMethod(setter);
                if (property.IsDefined(typeof(DefaultParameterAttribute), true))
                {
                    builder.SetCustomAttribute(new CustomAttributeBuilder(typeof(global::NLog.Config.DefaultParameterAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
                }
            }
            return type.CreateType();
        }
    }
}
