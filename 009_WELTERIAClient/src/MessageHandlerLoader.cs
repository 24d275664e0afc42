/*
 * Builds message handlers from a configured source definition. LoadHandlers reads the source
 * string from the config and hands it to LoadMessageHandlerFromSource, which splits it on '|' and
 * dispatches each piece. Registry references resolve to further definition strings, .imadef files
 * contribute one definition per line, and .dll or .exe files are loaded as assemblies whose
 * factory types create the handlers. The registry and .imadef paths feed back into the same
 * dispatcher, so definitions can nest. Every loader after LoadHandlers is a lazy iterator, so
 * files and assemblies are opened only while the result is enumerated, and each fresh enumeration
 * loads them again.
 */
namespace WELTERIA.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using WELTERIA.Core.Message;
    using WELTERIA.Core.Configuration;
    using WELTERIA.Core.Text;

    public class MessageHandlerLoader
    {
        /// <summary>
        /// Directory that relative paths from definitions are resolved against in ExpandFullPath.
        /// </summary>
        private readonly string _defaultBasePath;

        public MessageHandlerLoader(string defaultBasePath)
        {
            this._defaultBasePath = defaultBasePath;
        }

        public IEnumerable<IMessageHandler> LoadHandlers(
            Core.ILog log,
            AppConfig config,
            IRegistryReader registryReader = null)
        {
            // With no source configured the result is an empty array, not null; the config lookup
            // itself runs eagerly, before any enumeration.
            string messageHandlerSource = config.GetMessageHandlerSourceOrDefault(null);
            if (messageHandlerSource != null)
            {
                return this.LoadMessageHandlerFromSource(log.CreateSubLog<MessageHandlerLoader>(), config, messageHandlerSource, registryReader);
            }
            else
            {
                return new IMessageHandler[0];
            }
        }

        /// <param name="sourceDef">
        /// SourceDef should be:
        ///  DLL Filepath [> TypeName | > Ns.TypeName1, Ns.TypeName2]
        ///  EXE Filepath [> TypeName | > Ns.TypeName1, Ns.TypeName2]
        ///  IMADEF Filepath [registry_source] [| Same as sourceDef]
        /// </param>
        private IEnumerable<IMessageHandler> LoadMessageHandlerFromSource(
            Core.ILog log,
            AppConfig config,
            string sourceDef,
            IRegistryReader registryReader)
        {
            // Empty segments between separators are dropped, so "a.dll||b.dll" yields two sources;
            // a whitespace-only segment survives as an empty string, has no recognised extension
            // and is skipped.
            var sources = sourceDef.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim());

            foreach (string source in sources)
            {
                log.Debug($"Processing message handler source: {source}");

                // Registry references are honoured only when a reader was supplied; without one, a
                // "[HKLM:" or "[HKCU:" entry falls through to the file branch below.
                if (registryReader != null && source.StartsWith("[HKLM:", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var messageHandler in this.LoadMessageHandlerFromRegistry(
                        log.CreateSubLog("HKLM"),
                        config,
                        registryReader.RootLocalMachine,
                        source))
                    {
                        yield return messageHandler;
                    }
                }
                else if (registryReader != null && source.StartsWith("[HKCU:", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var messageHandler in this.LoadMessageHandlerFromRegistry(
                        log.CreateSubLog("HKCU"),
                        config,
                        registryReader.RootCurrentUser,
                        source))
                    {
                        yield return messageHandler;
                    }
                }
                else
                {
                    // Splits on '>' into path, optional type name and extra arguments, e.g.
                    // "Handlers.dll > Ns.Foo > a > b" gives ["Handlers.dll", "Ns.Foo", "a", "b"].
                    // The first part's extension, compared case-insensitively, picks the loader;
                    // any other extension is skipped with nothing beyond the debug line above.
                    string[] parts = source.Split(new[] { '>' }).Select(p => p.Trim()).ToArray();
                    string fileExt = Path.GetExtension(parts[0]);

                    if (fileExt.Equals(".dll", StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (var messageHandler in this.LoadMessageHandlerFromAssembly(log, config, parts))
                        {
                            yield return messageHandler;
                        }
                    }
                    else if (fileExt.Equals(".exe", StringComparison.OrdinalIgnoreCase))
                    {
                        // Executables are loaded as assemblies exactly like DLLs.
                        foreach (var messageHandler in this.LoadMessageHandlerFromAssembly(log, config, parts))
                        {
                            yield return messageHandler;
                        }
                    }
                    else if (fileExt.Equals(".imadef", StringComparison.OrdinalIgnoreCase))
                    {
                        // The reader is passed on so registry entries written inside the
                        // definition file can still be resolved.
                        foreach (var messageHandler in this.LoadMessageHandlerFromImadef(log, config, registryReader, parts))
                        {
                            yield return messageHandler;
                        }
                    }
                }
            }
        }

        private IEnumerable<IMessageHandler> LoadMessageHandlerFromRegistry(
            Core.ILog log,
            AppConfig config,
            IRegistryReader registryReader,
            string source)
        {
            // Drops the "[HKLM:" or "[HKCU:" prefix up to the first colon, since the chosen root
            // key is already in registryReader; "[HKCU:Software\App]" leaves "Software\App]".
            source = source.Substring(source.IndexOf(':') + 1);
            // A trailing ']' means the whole key is read; otherwise the text after ']' names one
            // value, as in "Software\App] IMA1".
            if (source.EndsWith("]", StringComparison.OrdinalIgnoreCase))
            {
                // full section
                var registryPath = source.TrimEnd(new []{']'}).Trim();

                log.Debug($"Opening sub-registry: {registryPath}");
                // When GetSubKey returns null, this key contributes no handlers.
                var subRegistry = registryReader.GetSubKey(registryPath);
                if (subRegistry != null)
                {
                    Core.ILog subLog = log.CreateSubLog(registryPath);
                    // Only values whose names start with "IMA" in any case are read. Each string
                    // of a value, which may hold several, is parsed as a full source definition,
                    // so it may itself contain '|' lists or further registry references.
                    foreach (string name in subRegistry.GetValueNames().Where(n => n.StartsWith("IMA", StringComparison.OrdinalIgnoreCase)))
                    {
                        foreach (string sourceDef in subRegistry.GetValues(name))
                        {
                            foreach (var messageHandler in this.LoadMessageHandlerFromSource(subLog, config, sourceDef, registryReader))
                            {
                                yield return messageHandler;
                            }
                        }
                    }
                }
            }
            else
            {
                // specific registry key
                if (source.TryGetIndexOf(']', out int closeAtIndex))
                {
                    // For "Software\App] IMA1" the name is "IMA1" and the path "Software\App";
                    // here the value name is used whether or not it starts with "IMA". Text with
                    // no ']' at all yields nothing.
                    string name = source.Substring(closeAtIndex + 1).Trim();
                    var registryPath = source.Substring(0, closeAtIndex).Trim();

                    log.Debug($"Opening sub-registry: {registryPath}");
                    var subRegistry = registryReader.GetSubKey(registryPath);
                    if (subRegistry != null)
                    {
                        Core.ILog subLog = log.CreateSubLog(registryPath);
                        foreach (string sourceDef in subRegistry.GetValues(name))
                        {
                            foreach (var messageHandler in this.LoadMessageHandlerFromSource(subLog, config, sourceDef, registryReader))
                            {
                                yield return messageHandler;
                            }
                        }
                    }
                }
            }
        }

        private IEnumerable<IMessageHandler> LoadMessageHandlerFromImadef(
            Core.ILog log,
            AppConfig config,
            IRegistryReader registryReader,
            string[] parts)
        {
            // Relative paths resolve against the default base path; File.ReadAllLines throws if
            // the file is missing, and that surfaces during enumeration.
            string defFilepath = this.ExpandFullPath(parts[0]);

            log.Debug($"Loading definition file: {defFilepath}");
            var defFileLog = log.CreateSubLog(defFilepath);
            // Each line is a complete source definition, so a line may list several sources with
            // '|' or point at another .imadef file or registry key; blank lines produce no
            // sources.
            foreach (string sourceDef in File.ReadAllLines(defFilepath))
            {
                foreach (var messageHandler in this.LoadMessageHandlerFromSource(
                    defFileLog, config, sourceDef, registryReader))
                {
                    yield return messageHandler;
                }
            }
        }

        private string ExpandFullPath(string path)
        {
            // Environment variables in %NAME% form are expanded first, then a relative result is
            // joined to the base path, so "plugins\a.dll" becomes the base directory plus
            // "plugins\a.dll"; rooted paths are kept as expanded.
            path = Environment.ExpandEnvironmentVariables(path);
            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(this._defaultBasePath, path);
            }

            return path;
        }

        private IEnumerable<IMessageHandler> LoadMessageHandlerFromAssembly(
            Core.ILog log,
            AppConfig config,
            string[] parts)
        {
            string asmFilepath = this.ExpandFullPath(parts[0]);

            log.Debug($"Loading assembly: {asmFilepath}");
            // Assembly.LoadFile requires an absolute path, which ExpandFullPath supplies for
            // relative entries.
            var asm = System.Reflection.Assembly.LoadFile(asmFilepath);
            if (parts.Length >= 2)
            {
                // Type name specified
                Type type = asm.GetType(parts[1], false, true);
                // GetType above matches case-insensitively and returns null rather than throwing
                // for an unknown name, in which case this source yields nothing. Parts after the
                // type name become the factory arguments.
                if (type != null && TryCreateMesssageHandler(
                    log, config, type, out IMessageHandler messageHandler, parts.Skip(2).ToArray()))
                {
                    yield return messageHandler;
                }
            }
            else
            {
                // Look for a type implemented IMessageHandlerFactory
                foreach (Type type in asm.GetTypes().Where(t => typeof(IMessageHandlerFactory).IsAssignableFrom(t)))
                {
                    // Every type in the assembly that implements IMessageHandlerFactory gives one
                    // handler; parts holds only the path here, so each factory receives an empty
                    // argument array.
                    if (TryCreateMesssageHandler(
                        log, config, type, out IMessageHandler messageHandler, parts.Skip(2).ToArray()))
                    {
                        yield return messageHandler;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a handler in one of two ways: the type is itself a factory, or a companion
        /// factory is found next to it. Factories are created through their parameterless
        /// constructor and given the root log, the config and the extra arguments. Returns false
        /// with a null handler when neither applies.
        /// </summary>
        private static bool TryCreateMesssageHandler(
            Core.ILog log,
            AppConfig config,
            Type type,
            out IMessageHandler messageHandler,
            params string[] args)
        {
            // Is the type a factory?
            if (typeof(IMessageHandlerFactory).IsAssignableFrom(type))
            {
                log = log.CreateSubLog(type.FullName);
                log.Debug("Activating factory...");
                var factory = (IMessageHandlerFactory)Activator.CreateInstance(type);
                // Create receives log.Root, not this per-factory sub-log, which only labels the
                // messages written here.
                messageHandler = factory.Create(log.Root, config, args);
                log.Info($"Created {messageHandler.GetType().FullName}");
                return true;
            }

            // Is there a factory type in the same API with the type?
            Type factoryType = type.Assembly.GetType(type.FullName + "+Factory", false, true)
                ?? SearchForType(type.Assembly, type.Name + "Factory");
            // The companion factory is looked up first as a nested class named Factory, as in
            // "Ns.Foo+Factory", then as any type whose full name ends with "FooFactory". It is
            // used only if it implements IMessageHandlerFactory.
            if (factoryType != null && typeof(IMessageHandlerFactory).IsAssignableFrom(factoryType))
            {
                log = log.CreateSubLog(factoryType.FullName);
                log.Debug("Activating factory...");
                var factory = (IMessageHandlerFactory)Activator.CreateInstance(factoryType);
                messageHandler = factory.Create(log.Root, config, args);
                log.Info($"Created {messageHandler.GetType().FullName}");
                return true;
            }

            messageHandler = null;
            return false;
        }

        /// <summary>
        /// Returns the first type in GetTypes order whose full name ends with the given name,
        /// case-insensitively, or null; for "FooFactory" both "Ns.FooFactory" and "Ns.MyFooFactory"
        /// match.
        /// </summary>
        private static Type SearchForType(System.Reflection.Assembly asm, string typeName)
        {
            foreach (Type type in asm.GetTypes())
            {
                if (type.FullName.EndsWith(typeName, StringComparison.OrdinalIgnoreCase))
                {
                    return type;
                }
            }
            return null;
        }
    }
}
